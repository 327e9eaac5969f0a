/*
 * Saves and restores the student registration form in browser storage through JS interop calls.
 * Each save writes the same JSON twice: under a key for the user and student, and under one shared
 * pending key that holds the most recent save. LoadAsync reads the exact key first and falls back
 * to the pending copy only when it fits the same user and student. Storage and JSON failures are
 * swallowed, so a load then returns null and a save or clear does nothing.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client;

/// <summary>
/// Self-save draft for the admin student registration form, kept in browser
/// storage. Independent of the server.
/// </summary>
public sealed class StudentRegistrationDraftStore(IJSRuntime js)
{
    /// <summary>
    /// Keys are scoped by user and student, e.g. user 7 editing student 42 gives
    /// "belbetro.student-registration.draft.7.student.42".
    /// </summary>
    private const string Prefix = "belbetro.student-registration.draft";
    /// <summary>
    /// Shared across all users and students, so each save overwrites the previous pending draft.
    /// </summary>
    private const string PendingKey = $"{Prefix}.pending";
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching on read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public async Task SaveAsync(long? userId, StudentRegistrationDraft draft)
    {
        var json = JsonSerializer.Serialize(draft, JsonOptions);
        // The key uses draft.StudentId but the userId argument, not draft.UserId; a new student
        // with no user id goes to the key ending in anon.new.
        await SetAsync(Key(userId, draft.StudentId), json);
        await SetAsync(PendingKey, json);
    }

    public async Task<StudentRegistrationDraft?> LoadAsync(long? userId, long? studentId)
    {
        var draft = await GetAsync(Key(userId, studentId));
        if (draft is not null) return draft;
        // Reached only when the exact key is empty or unreadable; MatchPending decides whether the
        // shared copy fits this form.
        var pending = await GetAsync(PendingKey);
        return MatchPending(pending, userId, studentId);
    }

    public async Task ClearAsync(long? userId, long? studentId)
    {
        await RemoveAsync(Key(userId, studentId));
        var pending = await GetAsync(PendingKey);
        // Equality on nullable longs treats null and null as equal, so clearing a new-student
        // draft with a null id also removes a pending draft with no student id; zero and null
        // differ here.
        if (pending is not null && pending.StudentId == studentId) await RemoveAsync(PendingKey);
    }

    private static StudentRegistrationDraft? MatchPending(StudentRegistrationDraft? pending, long? userId, long? studentId)
    {
        if (pending is null) return null;
        // Users are compared only when both ids are positive, so a pending draft from a missing or
        // zero user fits any user. For example, pending user 5 against user 7 is rejected, while
        // pending user null against user 7 passes.
        if (pending.UserId.HasValue && pending.UserId.Value > 0 && userId.HasValue && userId.Value > 0
            && pending.UserId != userId) return null;

        if (studentId is > 0)
            return pending.StudentId == studentId ? pending : null;

        // With no positive studentId the caller is on a new form, so only a pending draft whose
        // student id is null, zero or negative is returned.
        return pending.StudentId is null or <= 0 ? pending : null;
    }

    /// <summary>
    /// Any studentId that is null, zero or negative maps to new, so all those cases share one key
    /// per user.
    /// </summary>
    private static string Key(long? userId, long? studentId)
        => $"{Prefix}.{userId?.ToString() ?? "anon"}.{(studentId is > 0 ? $"student.{studentId}" : "new")}";

    private async Task SetAsync(string key, string json)
    {
        try { await js.InvokeVoidAsync("belbeTroAuth.set", key, json); }
        catch (JSException) { }
    }

    private async Task<StudentRegistrationDraft?> GetAsync(string key)
    {
        try
        {
            var raw = await js.InvokeAsync<string?>("belbeTroAuth.get", key);
            return string.IsNullOrWhiteSpace(raw) ? null : JsonSerializer.Deserialize<StudentRegistrationDraft>(raw, JsonOptions);
        }
        catch (JSException) { return null; }
        catch (JsonException) { return null; }
    }

    private async Task RemoveAsync(string key)
    {
        try { await js.InvokeVoidAsync("belbeTroAuth.remove", key); }
        catch (JSException) { }
    }
}

/// <summary>
/// Flat record of the form's fields, serialized whole; non-nullable ids and dates read back as zero
/// or DateTime.MinValue when absent from the JSON.
/// </summary>
public sealed class StudentRegistrationDraft
{
    public DateTime SavedAt { get; set; }
    public long? UserId { get; set; }
    public long? StudentId { get; set; }
    public string? StudentCode { get; set; }
    public string? AdmissionNumber { get; set; }
    public DateTime AdmissionDate { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public long AcademicYearId { get; set; }
    public long CampusId { get; set; }
    public long GradeLevelId { get; set; }
    public long SectionId { get; set; }
    public string? RollNumber { get; set; }
    public decimal? FeeDiscountPercent { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string? NationalId { get; set; }
    public string? Gender { get; set; }
    public bool IsOrphan { get; set; }
    public string? Caste { get; set; }
    public string? OtherSpecialCategory { get; set; }
    public string? Religion { get; set; }
    public string? BloodGroup { get; set; }
    public string? IdentificationMark { get; set; }
    public string? PreviousSchool { get; set; }
    public string? PreviousBoardRollNumber { get; set; }
    public int? TotalSiblings { get; set; }
    public string? HealthNotes { get; set; }
    public string? Address { get; set; }
    // Father + Mother fields.
    public string? FatherFirstName { get; set; }
    public string? FatherLastName { get; set; }
    public string? FatherNationalId { get; set; }
    public string? FatherPhone { get; set; }
    public string? FatherOccupation { get; set; }
    public string? FatherProfession { get; set; }
    public string? FatherEducation { get; set; }
    public decimal? FatherIncome { get; set; }
    public string? MotherFirstName { get; set; }
    public string? MotherLastName { get; set; }
    public string? MotherNationalId { get; set; }
    public string? MotherPhone { get; set; }
    public string? MotherOccupation { get; set; }
    public string? MotherProfession { get; set; }
    public string? MotherEducation { get; set; }
    public decimal? MotherIncome { get; set; }
}
