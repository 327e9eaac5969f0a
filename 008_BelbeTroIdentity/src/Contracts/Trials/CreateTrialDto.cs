/*
 * Request and response records for starting a school trial, reading back its workspace and
 * resuming it by email and password, all immutable positional records.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Identity.Trials;

public sealed record CreateTrialRequest(
	string SchoolName,
	string ContactName,
	string Email,
	string Phone,
	string Password
);

public sealed record TrialPersonaCredentialResponse(
	string TrackKey,
	string RoleLabel,
	string Username
);

/// <summary>
/// Record equality compares Personas by list reference, not by contents, so two responses holding
/// equal personas in different lists are unequal.
/// </summary>
public sealed record CreateTrialResponse(
	long LeadId,
	string SchoolName,
	string ShortSchoolName,
	string Username,
	DateTime TrialStartsAt,
	DateTime TrialExpiresAt,
	IReadOnlyList<TrialPersonaCredentialResponse> Personas
);

public sealed record TrialWorkspacePersonaResponse(
	string TrackKey,
	string RoleLabel,
	string Username,
	int PercentComplete
);

public sealed record TrialWorkspaceResponse(
	long LeadId,
	string SchoolName,
	string ShortSchoolName,
	string OwnerUsername,
	DateTime TrialExpiresAt,
	IReadOnlyList<TrialWorkspacePersonaResponse> Personas
);

public sealed record ResumeTrialRequest(
	string Email,
	string Password
);
