/*
 * Validates and normalizes identity card template input before passing it to the repository, and
 * caps the size of printable student lookups. Template listing and deletion pass straight through.
 * Saving checks the name, layout key and accent color, then sends a trimmed copy of the request
 * built with a record with-expression.
 */
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BelbeTro.Academics.Application;

public sealed class IdentityCardService : IIdentityCardService
{
    /// <summary>
    /// These are the allowed layout keys. SaveTemplateAsync trims and lowercases the key before the
    /// lookup, so "Modern" and " modern " both match.
    /// </summary>
    private static readonly HashSet<string> Layouts = new(StringComparer.OrdinalIgnoreCase) { "classic", "modern", "compact" };
    private readonly IIdentityCardRepository _repository;

    public IdentityCardService(IIdentityCardRepository repository) => _repository = repository;

    public Task<IReadOnlyCollection<IdentityCardTemplateResponse>> GetTemplatesAsync(CancellationToken token)
        => _repository.GetTemplatesAsync(token);

    public Task DeleteTemplateAsync(long templateId, CancellationToken token)
        => _repository.DeleteTemplateAsync(templateId, token);

    public Task<IReadOnlyCollection<IdentityCardStudentResponse>> GetPrintableStudentsAsync(long? campusId, long? gradeLevelId, long? sectionId, string? search, int take, CancellationToken token)
        => _repository.GetPrintableStudentsAsync(campusId, gradeLevelId, sectionId, Trim(search), take <= 0 ? 80 : Math.Min(take, 120), token);

    public Task<IdentityCardTemplateResponse> SaveTemplateAsync(SaveIdentityCardTemplateRequest request, long userId, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(request.TemplateName))
            throw new ArgumentException("Template name is required.");
        // Only a null layout defaults to classic. A blank but non-null key trims to an empty
        // string and fails the set check.
        var layout = (request.LayoutKey ?? "classic").Trim().ToLowerInvariant();
        if (!Layouts.Contains(layout))
            throw new ArgumentException("Choose the Classic, Modern, or Compact layout.");
        // Only a null color gets the default. A value of "  " trims to an empty string, fails the
        // length test and throws. "#ABCDEF" passes and is stored as "#abcdef".
        var accent = (request.AccentColor ?? "#147d64").Trim();
        if (accent.Length != 7 || accent[0] != '#' || accent[1..].Any(ch => "0123456789abcdefABCDEF".IndexOf(ch) < 0))
            throw new ArgumentException("Accent color must be a six-digit hex value such as #147d64.");
        return _repository.SaveTemplateAsync(request with
        {
            TemplateName = request.TemplateName.Trim(),
            LayoutKey = layout,
            AccentColor = accent.ToLowerInvariant(),
            CardTitle = string.IsNullOrWhiteSpace(request.CardTitle) ? "Student Identity Card" : request.CardTitle.Trim(),
            FooterText = Trim(request.FooterText),
            BackInstructions = Trim(request.BackInstructions)
        }, userId, token);
    }

    /// <summary>
    /// Collapses null, empty and whitespace-only text to null, and otherwise returns the text
    /// trimmed.
    /// </summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
