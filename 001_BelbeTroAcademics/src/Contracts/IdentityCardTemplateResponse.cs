/*
 * Immutable positional record holding one card template's text, colour, optional expiry date and
 * display flags.
 */
using System;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Record value equality compares all seventeen members, including IsActive, which the save request
/// lacks.
/// </summary>
public sealed record IdentityCardTemplateResponse(
    long TemplateId,
    string TemplateName,
    string LayoutKey,
    string AccentColor,
    string CardTitle,
    string FooterText,
    string BackInstructions,
    DateTime? ValidUntil,
    bool ShowPhoto,
    bool ShowBloodGroup,
    bool ShowBarcode,
    bool ShowParentName,
    bool ShowEmergencyPhone,
    bool ShowValidity,
    bool ShowBack,
    bool IsDefault,
    bool IsActive);
