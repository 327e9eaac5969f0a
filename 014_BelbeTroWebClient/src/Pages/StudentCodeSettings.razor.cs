/*
 * Holds and edits the rules used to build student codes, loading the stored configuration from the
 * API client once after the first render. Computed properties turn the current fields into a
 * format template, a sample code and descriptions, all recomputed on each read. SaveAsync
 * validates the fields, rebuilds the template and posts everything back, then reports the result
 * in statusMessage.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/settings/student-code")]
public partial class StudentCodeSettings : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    private bool initialized;
    private bool isSaving;
    private bool saved;
    private string scopeMode = "Global";
    private string prefix = "STU";
    private int sequencePadding = 5;
    private long startingNumber = 1;
    private long slotSize = 100;
    private string? statusMessage;
    private bool includeAcademicYear = true;

    /// <summary>
    /// With no session, null roles are passed to the matrix check.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/settings/student-code", ApiClient.Session?.Roles);
    /// <summary>
    /// Only these three modes reserve number ranges; any other value counts as one shared sequence.
    /// </summary>
    private bool UsesSlots => scopeMode is "Campus" or "Grade" or "Section";
    private string ScopeName => scopeMode.ToLowerInvariant();
    private string ScopeDescription => scopeMode switch { "Campus" => "Each campus receives its own non-overlapping number slot.", "Grade" => "Each grade receives its own non-overlapping number slot.", "Section" => "Each section receives its own non-overlapping number slot.", _ => "One continuous number sequence is shared by all students." };
    private string GeneratedFormat
    {
        get
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(prefix)) parts.Add("{PREFIX}");
            if (includeAcademicYear) parts.Add("{YEAR}");
            parts.Add("{SEQ}");
            // Example: prefix "STU" with the year on gives "{PREFIX}-{YEAR}-{SEQ}"; a blank prefix
            // with the year off gives "{SEQ}".
            return string.Join("-", parts);
        }
    }
    private string FormatDescription => UsesSlots ? $"Short codes stay unique because every {ScopeName} has a different number range." : $"Numbers use at least {sequencePadding} digits.";
    /// <summary>
    /// Token keeps only letters and digits, in upper case. The padding is clamped to 1–12 so the
    /// "D" format string is always valid. Example: prefix "STU", padding 5 and starting number 1
    /// give "STU-26-27-00001".
    /// </summary>
    private string Preview => GeneratedFormat
        .Replace("{PREFIX}", Token(prefix), StringComparison.OrdinalIgnoreCase)
        .Replace("{CAMPUS}", "MAIN", StringComparison.OrdinalIgnoreCase)
        .Replace("{GRADE}", "GRADE10", StringComparison.OrdinalIgnoreCase)
        .Replace("{SECTION}", "A", StringComparison.OrdinalIgnoreCase)
        .Replace("{YEAR}", "26-27", StringComparison.OrdinalIgnoreCase)
        .Replace("{SEQ}", startingNumber.ToString($"D{Math.Clamp(sequencePadding, 1, 12)}"), StringComparison.OrdinalIgnoreCase);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The initialized flag makes the API load run only once.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        var configuration = await ApiClient.GetStudentCodeGenerationConfigurationAsync();
        scopeMode = configuration.ScopeMode;
        prefix = configuration.Prefix;
        sequencePadding = configuration.SequencePadding;
        startingNumber = configuration.StartingNumber;
        slotSize = configuration.SlotSize;
        // The year toggle is not stored, so it is inferred from whether the saved format contains
        // {YEAR}.
        includeAcademicYear = configuration.Format.Contains("{YEAR}", StringComparison.OrdinalIgnoreCase);
        StateHasChanged();
    }
    private async Task SaveAsync()
    {
        // Clearing saved first means a failed validation never leaves an earlier success shown.
        saved = false;
        statusMessage = Validate();
        if (statusMessage is not null) return;
        isSaving = true;
        // The format is rebuilt from the current toggles rather than reused from the load.
        var configuration = new StudentCodeGenerationConfiguration(scopeMode, GeneratedFormat, prefix.Trim(), sequencePadding, startingNumber, slotSize);
        saved = await ApiClient.SaveStudentCodeGenerationConfigurationAsync(configuration);
        isSaving = false;
        statusMessage = saved ? "Student code configuration saved." : "The configuration could not be saved.";
    }
    private string? Validate()
    {
        // The slot size is checked only when a slotted mode is selected.
        if (sequencePadding is < 3 or > 8 || startingNumber < 1 || UsesSlots && slotSize < 1) return "Starting number and reserved numbers must be positive; number length must be between 3 and 8 digits.";
        if (Preview.Length > 50) return "The generated student code cannot exceed 50 characters.";
        return null;
    }
    private string SlotRange(int slotIndex)
    {
        // Example: starting number 1, slot size 100 and index 2 give "201 - 300".
        var start = startingNumber + slotIndex * slotSize;
        var end = start + slotSize - 1;
        return $"{start} - {end}";
    }
    private static string Token(string value) => new string(value.Where(char.IsLetterOrDigit).ToArray())
        .ToUpperInvariant();
}
