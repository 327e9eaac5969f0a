/*
 * Immutable positional record carrying the template fields the response has, except IsActive.
 */
using System;

namespace BelbeTro.Academics.Contracts;

public sealed record SaveIdentityCardTemplateRequest(
    long? TemplateId,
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
    bool IsDefault);
