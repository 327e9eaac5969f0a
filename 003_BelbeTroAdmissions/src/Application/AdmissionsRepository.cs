/*
 * Stores and reads admission requests in core.AdmissionRequest through Dapper, using connections
 * and query helpers from the DapperRepository base. Creating or updating a draft packs the student
 * name, parent name and parent phone into the Notes column, joined by " / ". The grid query in SQL
 * and ParseNotes in C# both split that same text apart again, so the separator must stay the same
 * in all of them. Both reads limit results by the user's campus access unless the caller is a
 * super admin.
 */
using System.Data;
using Dapper;
using BelbeTro.Admissions.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Admissions.Application;

/// <summary>
/// Has no fields of its own; the connection factory goes straight to the base class, and each call
/// opens or requests its own connection.
/// </summary>
public sealed class AdmissionsRepository : DapperRepository, IAdmissionsRepository
{
    public AdmissionsRepository(IBelbeTroDbConnectionFactory connectionFactory) : base(connectionFactory)
    {
    }

    /// <summary>
    /// Inserts one row with RequestDate set to the server's current UTC date, SourceType fixed to
    /// Web and status Draft, then reads back the generated id.
    /// </summary>
    public async Task<AdmissionSummaryResponse> CreateDraftAsync(SubmitAdmissionRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        const string sql = """
INSERT INTO core.AdmissionRequest (
    RequestDate,
    SourceType,
    DesiredCampusID,
    DesiredGradeLevelID,
    AdmissionStatus,
    PreviousSchool,
    MonthlyFeeOffered,
    Notes
)
OUTPUT INSERTED.AdmissionRequestID
VALUES (
    CONVERT(date, SYSUTCDATETIME()),
    N'Web',
    @CampusId,
    @GradeLevelId,
    N'Draft',
    @PreviousSchool,
    @MonthlyFeeOffer,
    CONCAT(@StudentName, N' / ', @ParentName, N' / ', @ParentPhone)
);
""";

        // OUTPUT INSERTED.AdmissionRequestID returns the new id as the single scalar, read here as
        // a long.
        var requestId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            CampusId = request.DesiredCampusId,
            GradeLevelId = request.DesiredGradeLevelId,
            PreviousSchool = request.PreviousSchool,
            MonthlyFeeOffer = request.MonthlyFeeOffer,
            StudentName = request.StudentName,
            ParentName = request.ParentName,
            ParentPhone = request.ParentPhone
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // D8 left-pads to eight digits, so id 42 gives ADM-00000042; the read queries build the
        // same text in SQL with RIGHT over a zero-padded string.
        var admissionNumber = $"ADM-{requestId:D8}";
        return new AdmissionSummaryResponse(
            requestId,
            admissionNumber,
            request.StudentName,
            "Draft",
            "Admission draft created and stored in BelbeTros365 database.");
    }

    /// <summary>
    /// Overwrites campus, grade, previous school, fee and Notes, leaving RequestDate, SourceType
    /// and AdmissionStatus unchanged; returns null when no row has the given id.
    /// </summary>
    public async Task<AdmissionSummaryResponse?> UpdateDraftAsync(
        long admissionRequestId,
        SubmitAdmissionRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        const string sql = """
UPDATE core.AdmissionRequest
SET DesiredCampusID = @CampusId,
    DesiredGradeLevelID = @GradeLevelId,
    PreviousSchool = @PreviousSchool,
    MonthlyFeeOffered = @MonthlyFeeOffer,
    Notes = CONCAT(@StudentName, N' / ', @ParentName, N' / ', @ParentPhone)
WHERE AdmissionRequestID = @AdmissionRequestId;

SELECT @@ROWCOUNT;
""";

        // The batch runs the UPDATE and then SELECT @@ROWCOUNT, so the scalar is the number of
        // rows changed: 0 for an unknown id and 1 when the id matches.
        var affected = await connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new
        {
            AdmissionRequestId = admissionRequestId,
            CampusId = request.DesiredCampusId,
            GradeLevelId = request.DesiredGradeLevelId,
            PreviousSchool = request.PreviousSchool,
            MonthlyFeeOffer = request.MonthlyFeeOffer,
            StudentName = request.StudentName,
            ParentName = request.ParentName,
            ParentPhone = request.ParentPhone
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // A count of zero means the id did not match, and callers receive null instead of a
        // summary.
        if (affected <= 0)
        {
            return null;
        }

        var admissionNumber = $"ADM-{admissionRequestId:D8}";
        return new AdmissionSummaryResponse(
            admissionRequestId,
            admissionNumber,
            request.StudentName,
            "Draft",
            "Admission draft updated successfully.");
    }

    /// <summary>
    /// Writes the status string exactly as given and returns true only when a row with that id was
    /// updated.
    /// </summary>
    public async Task<bool> SetStatusAsync(long admissionRequestId, string status, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        const string sql = """
UPDATE core.AdmissionRequest
SET AdmissionStatus = @Status
WHERE AdmissionRequestID = @AdmissionRequestId;

SELECT @@ROWCOUNT;
""";

        var affected = await connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new
        {
            AdmissionRequestId = admissionRequestId,
            Status = status
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        return affected > 0;
    }

    /// <summary>
    /// Each filter argument is optional. A null or blank value turns that filter off, and rows are
    /// returned newest id first, one page at a time.
    /// </summary>
    public async Task<IReadOnlyCollection<AdmissionGridRowResponse>> GetRequestsAsync(
        long? campusId,
        string? campusName,
        string? status,
        string? search,
        int skip,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        // ApplicantName is the Notes text before the first " / ", or all of Notes when there is no
        // separator. GuardianName is the text between the first and second separators, or
        // everything after the first when there is only one. For "Ana / Luis / 555" that gives Ana
        // and Luis, and the phone is not returned. Search matches Notes as well as campus and
        // grade names, so it also finds phone numbers. Without super admin rights, a row needs an
        // active UserCampusAccess entry for its desired campus.
        const string sql = """
    SELECT
    ar.AdmissionRequestID AS AdmissionRequestId,
    CONCAT(N'ADM-', RIGHT(CONCAT(N'00000000', CONVERT(varchar(20), ar.AdmissionRequestID)), 8)) AS AdmissionNumber,
    CASE
        WHEN CHARINDEX(N' / ', ISNULL(ar.Notes, N'')) > 0
            THEN LEFT(ar.Notes, CHARINDEX(N' / ', ar.Notes) - 1)
        ELSE ISNULL(ar.Notes, N'')
    END AS ApplicantName,
    CASE
        WHEN CHARINDEX(N' / ', ISNULL(ar.Notes, N'')) > 0
             AND CHARINDEX(N' / ', ar.Notes, CHARINDEX(N' / ', ar.Notes) + 3) > 0
            THEN SUBSTRING(
                ar.Notes,
                CHARINDEX(N' / ', ar.Notes) + 3,
                CHARINDEX(N' / ', ar.Notes, CHARINDEX(N' / ', ar.Notes) + 3) - (CHARINDEX(N' / ', ar.Notes) + 3)
            )
        WHEN CHARINDEX(N' / ', ISNULL(ar.Notes, N'')) > 0
            THEN SUBSTRING(ar.Notes, CHARINDEX(N' / ', ar.Notes) + 3, LEN(ar.Notes))
        ELSE N''
    END AS GuardianName,
    ISNULL(c.CampusName, N'Unknown') AS CampusName,
    ISNULL(g.GradeName, N'Unknown') AS GradeName,
    ar.AdmissionStatus AS Status,
    ar.RequestDate,
    ar.MonthlyFeeOffered AS MonthlyFeeOffer
FROM core.AdmissionRequest ar
LEFT JOIN core.Campus c ON c.CampusID = ar.DesiredCampusID
LEFT JOIN core.GradeLevel g ON g.GradeLevelID = ar.DesiredGradeLevelID
WHERE (@CampusId IS NULL OR ar.DesiredCampusID = @CampusId)
    AND (@CampusName IS NULL OR c.CampusName = @CampusName)
  AND (@Status IS NULL OR ar.AdmissionStatus = @Status)
  AND (@Search IS NULL OR ar.Notes LIKE CONCAT(N'%', @Search, N'%') OR c.CampusName LIKE CONCAT(N'%', @Search, N'%') OR g.GradeName LIKE CONCAT(N'%', @Search, N'%'))
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = ar.DesiredCampusID AND access.IsActive = 1))
ORDER BY ar.AdmissionRequestID DESC
OFFSET @Skip ROWS
FETCH NEXT @Take ROWS ONLY;
""";

        // A negative skip becomes 0, and a take of zero or less becomes 200, so take -5 returns up
        // to 200 rows. A positive take is passed through unchanged.
        var rows = await QueryAsync<AdmissionGridRowRecord>(sql, new
        {
            CampusId = campusId,
            CampusName = string.IsNullOrWhiteSpace(campusName) ? null : campusName,
            Status = string.IsNullOrWhiteSpace(status) ? null : status,
            Search = string.IsNullOrWhiteSpace(search) ? null : search,
            Skip = skip < 0 ? 0 : skip,
            Take = take <= 0 ? 200 : take,
            UserId = userId,
            IsSuperAdmin = isSuperAdmin
        }, cancellationToken).ConfigureAwait(false);

        // The RequestDate time part is dropped when it is converted to DateOnly.
        return rows.Select(row => new AdmissionGridRowResponse(
                row.AdmissionRequestId,
                row.AdmissionNumber,
                row.ApplicantName,
                row.GuardianName,
                row.CampusName,
                row.GradeName,
                row.Status,
                DateOnly.FromDateTime(row.RequestDate),
                row.MonthlyFeeOffer))
            .ToArray();
    }

    /// <summary>
    /// Returns null both for an id that does not exist and for a request on a campus the user
    /// cannot access, so callers cannot tell the two apart.
    /// </summary>
    public async Task<AdmissionDetailResponse?> GetRequestByIdAsync(
        long admissionRequestId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        const string sql = """
SELECT
    ar.AdmissionRequestID AS AdmissionRequestId,
    CONCAT(N'ADM-', RIGHT(CONCAT(N'00000000', CONVERT(varchar(20), ar.AdmissionRequestID)), 8)) AS AdmissionNumber,
    ar.DesiredCampusID AS DesiredCampusId,
    ISNULL(c.CampusName, N'Unknown') AS CampusName,
    ar.DesiredGradeLevelID AS DesiredGradeLevelId,
    ISNULL(g.GradeName, N'Unknown') AS GradeName,
    ar.AdmissionStatus AS Status,
    ar.RequestDate,
    ISNULL(ar.SourceType, N'Unknown') AS SourceType,
    ar.PreviousSchool,
    ar.MonthlyFeeOffered AS MonthlyFeeOffer,
    ar.Notes
FROM core.AdmissionRequest ar
LEFT JOIN core.Campus c ON c.CampusID = ar.DesiredCampusID
LEFT JOIN core.GradeLevel g ON g.GradeLevelID = ar.DesiredGradeLevelID
WHERE ar.AdmissionRequestID = @AdmissionRequestId
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = ar.DesiredCampusID AND access.IsActive = 1));
""";

        // The filter on the primary key means at most one row can match.
        var row = await QuerySingleOrDefaultAsync<AdmissionDetailRow>(sql, new
        {
            AdmissionRequestId = admissionRequestId,
            UserId = userId,
            IsSuperAdmin = isSuperAdmin
        }, cancellationToken).ConfigureAwait(false);

        if (row is null)
        {
            return null;
        }

        // Here the Notes text is split in C# rather than SQL, and the raw Notes is still returned
        // alongside the three parsed values.
        var (studentName, parentName, parentPhone) = ParseNotes(row.Notes);
        return new AdmissionDetailResponse(
            row.AdmissionRequestId,
            row.AdmissionNumber,
            studentName,
            parentName,
            parentPhone,
            row.DesiredCampusId,
            row.CampusName,
            row.DesiredGradeLevelId,
            row.GradeName,
            row.Status,
            DateOnly.FromDateTime(row.RequestDate),
            row.SourceType,
            row.PreviousSchool,
            row.MonthlyFeeOffer,
            row.Notes);
    }

    /// <summary>
    /// Dapper builds these through the positional constructor, so parameter names and types have to
    /// line up with the column aliases in the query.
    /// </summary>
    private sealed record AdmissionGridRowRecord(
        long AdmissionRequestId,
        string AdmissionNumber,
        string ApplicantName,
        string GuardianName,
        string CampusName,
        string GradeName,
        string Status,
        DateTime RequestDate,
        decimal? MonthlyFeeOffer);

    /// <summary>
    /// Holds the single-row result of the detail query before its Notes text is split into the
    /// three contact fields.
    /// </summary>
    private sealed record AdmissionDetailRow(
        long AdmissionRequestId,
        string AdmissionNumber,
        long DesiredCampusId,
        string CampusName,
        long DesiredGradeLevelId,
        string GradeName,
        string Status,
        DateTime RequestDate,
        string SourceType,
        string? PreviousSchool,
        decimal? MonthlyFeeOffer,
        string? Notes);

    /// <summary>
    /// Null or blank notes give ("Unknown", "N/A", "N/A"). Otherwise the first three parts fill
    /// student, parent and phone, and any part after the third is ignored. For example, "Ana /
    /// Luis" gives ("Ana", "Luis", "N/A").
    /// </summary>
    internal static (string StudentName, string ParentName, string ParentPhone) ParseNotes(string? notes)
    {
        if (string.IsNullOrWhiteSpace(notes))
        {
            return ("Unknown", "N/A", "N/A");
        }

        // The split needs the exact " / " with spaces, so "Ana/Luis" stays one part and becomes
        // the student name. TrimEntries removes any extra surrounding whitespace from each part.
        var parts = notes.Split(" / ", StringSplitOptions.TrimEntries);
        // An empty or whitespace part falls back to its default, the same as a missing part.
        var studentName = parts.Length > 0 && !string.IsNullOrWhiteSpace(parts[0]) ? parts[0] : "Unknown";
        var parentName = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]) ? parts[1] : "N/A";
        var parentPhone = parts.Length > 2 && !string.IsNullOrWhiteSpace(parts[2]) ? parts[2] : "N/A";
        return (studentName, parentName, parentPhone);
    }
}
