/*
 * Reads and writes staff and student leave data in SQL Server through Dapper: entitlement setup
 * with its ledger entries, request listings, current-year balances, a yearly balance report,
 * evidence documents, decision history and deletion of pending requests. Staff balances are never
 * stored as totals. Each read derives them from StaffLeaveLedger rows: Credit and Adjustment add
 * days, Reserve and Consume subtract them, and Release gives reserved days back. Each read method
 * takes a user ID and a canViewAll flag, and the SQL resolves that user's own person, staff or
 * student IDs to limit which rows come back. The evidence access rule is checked in
 * GetLeaveDocumentsAsync, which GetLeaveHistoryAsync calls as a guard, and the same rule is
 * written again inline for document content.
 */
using Dapper;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository : DapperRepository, ICommunicationRepository
{
    /// <summary>
    /// Upserts one staff member's entitlement for a leave type and year, writes the difference to
    /// the ledger, and returns the refreshed balance row in one round trip. userId is used only as
    /// the ledger entry's CreatedByUserID.
    /// </summary>
    public async Task<StaffLeaveEntitlementResponse> SaveStaffLeaveEntitlementAsync(SaveStaffLeaveEntitlementRequest request, long userId, CancellationToken cancellationToken)
    {
        // XACT_ABORT makes any runtime error roll back the whole transaction. UPDLOCK with
        // HOLDLOCK keeps the row, or its key range when absent, locked until commit, so two
        // concurrent saves for the same key cannot both read the same previous value. A missing
        // row counts as 0 previous days. Changing 10 to 12 writes Adjustment +2, 12 to 8 writes
        // Adjustment -4, no row to 15 writes Credit 15, and an unchanged value writes nothing. An
        // existing row holding 0 also produces a Credit.
        const string sql = """
            SET XACT_ABORT ON;
            BEGIN TRANSACTION;
            DECLARE @PreviousDays decimal(6,2)=ISNULL((SELECT EntitledDays FROM communication.StaffLeaveEntitlement WITH (UPDLOCK,HOLDLOCK) WHERE StaffID=@StaffId AND LeaveTypeID=@LeaveTypeId AND EntitlementYear=@EntitlementYear),0);
            IF EXISTS (SELECT 1 FROM communication.StaffLeaveEntitlement WHERE StaffID=@StaffId AND LeaveTypeID=@LeaveTypeId AND EntitlementYear=@EntitlementYear)
                UPDATE communication.StaffLeaveEntitlement SET EntitledDays=@EntitledDays WHERE StaffID=@StaffId AND LeaveTypeID=@LeaveTypeId AND EntitlementYear=@EntitlementYear;
            ELSE
                INSERT INTO communication.StaffLeaveEntitlement (StaffID,LeaveTypeID,EntitlementYear,EntitledDays) VALUES (@StaffId,@LeaveTypeId,@EntitlementYear,@EntitledDays);
            IF @EntitledDays<>@PreviousDays
                INSERT INTO communication.StaffLeaveLedger (StaffID,LeaveTypeID,EntitlementYear,EntryType,Days,Notes,CreatedByUserID)
                VALUES (@StaffId,@LeaveTypeId,@EntitlementYear,CASE WHEN @PreviousDays=0 THEN N'Credit' ELSE N'Adjustment' END,@EntitledDays-@PreviousDays,N'Entitlement setup',@UserId);
            COMMIT TRANSACTION;
            SELECT staff.StaffID AS StaffId,staff.StaffCode,CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')) AS StaffName,
                   campus.CampusName,leaveType.LeaveTypeID AS LeaveTypeId,leaveType.LeaveTypeName,@EntitlementYear AS EntitlementYear,
                   @EntitledDays AS EntitledDays,
                   ISNULL(SUM(CASE WHEN ledger.EntryType=N'Reserve' THEN ledger.Days WHEN ledger.EntryType=N'Release' THEN -ledger.Days ELSE 0 END),0) AS ReservedDays,
                   ISNULL(SUM(CASE WHEN ledger.EntryType=N'Consume' THEN ledger.Days ELSE 0 END),0) AS ConsumedDays,
                   ISNULL(SUM(CASE WHEN ledger.EntryType IN (N'Credit',N'Adjustment') THEN ledger.Days WHEN ledger.EntryType IN (N'Reserve',N'Consume') THEN -ledger.Days WHEN ledger.EntryType=N'Release' THEN ledger.Days ELSE 0 END),0) AS AvailableDays
            FROM core.Staff staff INNER JOIN core.Person person ON person.PersonID=staff.PersonID INNER JOIN core.Campus campus ON campus.CampusID=staff.CampusID
            INNER JOIN communication.LeaveType leaveType ON leaveType.LeaveTypeID=@LeaveTypeId
            LEFT JOIN communication.StaffLeaveLedger ledger ON ledger.StaffID=staff.StaffID AND ledger.LeaveTypeID=@LeaveTypeId AND ledger.EntitlementYear=@EntitlementYear
            WHERE staff.StaffID=@StaffId
            GROUP BY staff.StaffID,staff.StaffCode,person.FirstName,person.LastName,campus.CampusName,leaveType.LeaveTypeID,leaveType.LeaveTypeName;
            """;
        // The connection comes from the base class and is disposed when the method ends, because
        // QuerySingleAsync is called on it directly.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The summary reports Reserved = Reserve − Release, Consumed = Consume, and Available =
        // Credit + Adjustment − Reserve − Consume + Release. For example, Credit 15, Reserve 3,
        // Release 1 and Consume 2 give Reserved 2, Consumed 2 and Available 11. EntitledDays
        // echoes the parameter. If the inner joins to staff, person, campus or leave type find no
        // match, there is no group and QuerySingleAsync throws. Because COMMIT runs before the
        // SELECT, the saved values stay committed in that case.
        return await connection.QuerySingleAsync<StaffLeaveEntitlementResponse>(new CommandDefinition(sql, new { request.StaffId, request.LeaveTypeId, request.EntitlementYear, request.EntitledDays, UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }
    /// <summary>
    /// Without canViewAll, a request is listed only if the user's person made it, the user's staff
    /// or student record is its subject, or the user's staff record covers it as proxy. With a null
    /// userId every lookup subquery yields NULL, so only canViewAll returns rows.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveRequestResponse>> GetLeaveRequestsAsync(int take, long? userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // The LEFT JOIN to LeaveProxyCoverage yields one row per coverage row. A request with
        // several coverages therefore appears several times, and each of those rows counts toward
        // TOP. EvidenceCount is a correlated count and is 0 when a request has no documents.
        // Sorting by LeaveRequestID after FromDate keeps the order stable among requests that
        // share a start date.
        const string sql = """
            SELECT TOP (@Take)
                request.LeaveRequestID AS LeaveRequestId,
                request.RequestedByPersonID AS RequestedByPersonId,
                request.StudentID AS StudentId,
                request.StaffID AS StaffId,
                request.RequesterType,
                request.FromDate,
                request.ToDate,
                request.Reason,
                request.Status,
                request.LeaveTypeID AS LeaveTypeId,
                leaveType.LeaveTypeName,
                request.DurationDays,
                request.CurrentStage,
                proxy.ProxyStaffID AS ProxyStaffId,
                CONCAT(proxyPerson.FirstName, N' ', ISNULL(proxyPerson.LastName, N'')) AS ProxyStaffName,
                proxy.Status AS ProxyStatus,
                (SELECT COUNT(*) FROM communication.LeaveDocument document WHERE document.LeaveRequestID = request.LeaveRequestID) AS EvidenceCount,
                request.CreatedAt,
                request.SubmittedAt,
                CONCAT(requesterPerson.FirstName, N' ', ISNULL(requesterPerson.LastName, N'')) AS RequesterName,
                CONCAT(studentPerson.FirstName, N' ', ISNULL(studentPerson.LastName, N'')) AS StudentName,
                CONCAT(staffPerson.FirstName, N' ', ISNULL(staffPerson.LastName, N'')) AS StaffName,
                request.RowVersion
            FROM communication.LeaveRequest request
            INNER JOIN communication.LeaveType leaveType ON leaveType.LeaveTypeID = request.LeaveTypeID
            LEFT JOIN core.Person requesterPerson ON requesterPerson.PersonID = request.RequestedByPersonID
            LEFT JOIN core.Student student ON student.StudentID = request.StudentID
            LEFT JOIN core.Person studentPerson ON studentPerson.PersonID = student.PersonID
            LEFT JOIN core.Staff requestStaff ON requestStaff.StaffID = request.StaffID
            LEFT JOIN core.Person staffPerson ON staffPerson.PersonID = requestStaff.PersonID
            LEFT JOIN communication.LeaveProxyCoverage proxy ON proxy.LeaveRequestID = request.LeaveRequestID
            LEFT JOIN core.Staff proxyStaff ON proxyStaff.StaffID = proxy.ProxyStaffID
            LEFT JOIN core.Person proxyPerson ON proxyPerson.PersonID = proxyStaff.PersonID
            WHERE @CanViewAll = 1
               OR request.RequestedByPersonID = (SELECT PersonID FROM security.AppUser WHERE UserID = @UserId)
               OR request.StaffID = (SELECT staff.StaffID FROM security.AppUser appUser INNER JOIN core.Staff staff ON staff.PersonID = appUser.PersonID WHERE appUser.UserID = @UserId)
               OR request.StudentID = (SELECT student.StudentID FROM security.AppUser appUser INNER JOIN core.Student student ON student.PersonID = appUser.PersonID WHERE appUser.UserID = @UserId)
               OR proxy.ProxyStaffID = (SELECT staff.StaffID FROM security.AppUser appUser INNER JOIN core.Staff staff ON staff.PersonID = appUser.PersonID WHERE appUser.UserID = @UserId)
            ORDER BY request.FromDate DESC, request.LeaveRequestID DESC;
            """;

        // A take of zero or less becomes 100: take 0 gives TOP (100), take 25 gives TOP (25).
        // ToArray materializes the rows into the returned read-only collection.
        return (await QueryAsync<LeaveRequestResponse>(
            sql,
            new { Take = take <= 0 ? 100 : take, UserId = userId, CanViewAll = canViewAll },
            cancellationToken).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Returns one row per leave type for a single staff member, limited to the current UTC year.
    /// staffId is used only when canViewAll is set; otherwise it is ignored and the user's own
    /// staff record is used. A user with no staff record and no override gets no rows, because
    /// comparing with NULL never matches. Only leave types with an entitlement row for the year
    /// appear.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveBalanceResponse>> GetLeaveBalancesAsync(long userId, long? staffId, bool canViewAll, CancellationToken cancellationToken)
    {
        // ReservedDays and ConsumedDays are negated inside the sum and again outside it, which
        // gives the same positive figures as the save method. For example, Reserve 3 and Release 1
        // sum to −3 + 1 = −2, and −2 × −1 = 2. When there are no ledger rows, ISNULL makes all
        // three sums 0, AvailableDays included, whatever EntitledDays holds. Near the turn of the
        // year, the database's UTC clock decides which year is read.
        const string sql = """
            DECLARE @OwnStaffId bigint = (SELECT staff.StaffID FROM security.AppUser appUser INNER JOIN core.Staff staff ON staff.PersonID=appUser.PersonID WHERE appUser.UserID=@UserId);
            SELECT entitlement.StaffID AS StaffId, entitlement.LeaveTypeID AS LeaveTypeId, leaveType.LeaveTypeName,
                   entitlement.EntitlementYear, entitlement.EntitledDays,
                   ISNULL(SUM(CASE WHEN ledger.EntryType=N'Reserve' THEN -ledger.Days WHEN ledger.EntryType=N'Release' THEN ledger.Days ELSE 0 END),0) * -1 AS ReservedDays,
                   ISNULL(SUM(CASE WHEN ledger.EntryType=N'Consume' THEN -ledger.Days ELSE 0 END),0) * -1 AS ConsumedDays,
                   ISNULL(SUM(CASE WHEN ledger.EntryType IN (N'Credit',N'Adjustment') THEN ledger.Days WHEN ledger.EntryType IN (N'Reserve',N'Consume') THEN -ledger.Days WHEN ledger.EntryType=N'Release' THEN ledger.Days ELSE 0 END),0) AS AvailableDays
            FROM communication.StaffLeaveEntitlement entitlement
            INNER JOIN communication.LeaveType leaveType ON leaveType.LeaveTypeID=entitlement.LeaveTypeID
            LEFT JOIN communication.StaffLeaveLedger ledger ON ledger.StaffID=entitlement.StaffID AND ledger.LeaveTypeID=entitlement.LeaveTypeID AND ledger.EntitlementYear=entitlement.EntitlementYear
            WHERE entitlement.EntitlementYear=YEAR(SYSUTCDATETIME())
              AND entitlement.StaffID=CASE WHEN @CanViewAll=1 AND @StaffId IS NOT NULL THEN @StaffId ELSE @OwnStaffId END
            GROUP BY entitlement.StaffID,entitlement.LeaveTypeID,leaveType.LeaveTypeName,entitlement.EntitlementYear,entitlement.EntitledDays
            ORDER BY leaveType.LeaveTypeName;
            """;
        // The anonymous object's property names bind to @UserId, @StaffId and @CanViewAll in the
        // SQL.
        return (await QueryAsync<LeaveBalanceResponse>(
            sql,
            new { UserId = userId, StaffId = staffId, CanViewAll = canViewAll },
            cancellationToken).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Builds report rows per person and leave type for the given year, either for students or for
    /// staff. Staff rows come from entitlements for the year plus staff requests starting in it,
    /// and UNION removes duplicate pairs. SectionName carries the staff designation. AvailableDays
    /// is filled only for leave types with TracksBalance set: it uses the ledger total, or falls
    /// back to EntitledDays when no ledger rows exist. So 12 entitled days with no ledger rows
    /// reports 12, and a non-tracking type reports 0. Without canViewAll, staff see only their own
    /// rows.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveBalanceReportRowResponse>> GetLeaveBalanceReportAsync(
        string module,
        long userId,
        bool canViewAll,
        long? gradeLevelId,
        long? sectionId,
        string? search,
        long? targetId,
        int year,
        CancellationToken cancellationToken)
    {
        // Any module other than "student", in any casing, falls back to staff: "Student" selects
        // the student branch, "teacher" the staff branch.
        var normalizedModule = module.Equals("student", StringComparison.OrdinalIgnoreCase) ? "student" : "staff";
        // A blank or whitespace-only search becomes null, which the SQL treats as no filter.
        // Otherwise surrounding spaces are trimmed before the LIKE match. LIKE still reads % and _
        // typed by the user as wildcards.
        var normalizedSearch = string.IsNullOrWhiteSpace(search) ? null : search.Trim();

        // Requests are matched by FromDate, from 1 January of @Year up to but not including 1
        // January of the next year. A request is counted wholly in the year it starts, with its
        // full DurationDays, even if it runs past year end. Pending figures include ProxyPending.
        // The user's person, staff and student IDs are resolved once up front. For an unknown user
        // they are all NULL, so only canViewAll returns rows.
        const string sql = """
            DECLARE @OwnPersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
            DECLARE @OwnStaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@OwnPersonId);
            DECLARE @OwnStudentId bigint=(SELECT StudentID FROM core.Student WHERE PersonID=@OwnPersonId);
            DECLARE @YearStart date=DATEFROMPARTS(@Year,1,1);
            DECLARE @YearEnd date=DATEFROMPARTS(@Year+1,1,1);

            IF @Module=N'student'
            BEGIN
                ;WITH StudentTypes AS
                (
                    SELECT DISTINCT request.StudentID AS TargetId,request.LeaveTypeID
                    FROM communication.LeaveRequest request
                    WHERE request.StudentID IS NOT NULL AND request.FromDate>=@YearStart AND request.FromDate<@YearEnd
                ),RequestUsage AS
                (
                    SELECT request.StudentID AS TargetId,request.LeaveTypeID,
                           SUM(CASE WHEN request.Status=N'Approved' THEN request.DurationDays ELSE 0 END) AS ApprovedDays,
                           SUM(CASE WHEN request.Status IN (N'Pending',N'ProxyPending') THEN request.DurationDays ELSE 0 END) AS PendingDays,
                           SUM(CASE WHEN request.Status=N'Approved' THEN 1 ELSE 0 END) AS ApprovedRequests,
                           SUM(CASE WHEN request.Status IN (N'Pending',N'ProxyPending') THEN 1 ELSE 0 END) AS PendingRequests,
                           SUM(CASE WHEN request.Status=N'Rejected' THEN 1 ELSE 0 END) AS RejectedRequests,
                           SUM(CASE WHEN request.Status=N'Returned' THEN 1 ELSE 0 END) AS ReturnedRequests,
                           MAX(request.FromDate) AS LastLeaveDate
                    FROM communication.LeaveRequest request
                    WHERE request.StudentID IS NOT NULL AND request.FromDate>=@YearStart AND request.FromDate<@YearEnd
                    GROUP BY request.StudentID,request.LeaveTypeID
                )
                SELECT N'student' AS Module,student.StudentID AS TargetId,student.StudentCode AS TargetCode,
                       LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) AS TargetName,
                       student.CurrentGradeLevelID AS GradeLevelId,grade.GradeName,
                       student.CurrentSectionID AS SectionId,section.SectionName,
                       leaveType.LeaveTypeID AS LeaveTypeId,leaveType.LeaveTypeName,@Year AS EntitlementYear,
                       CAST(0 AS bit) AS TracksBalance,CAST(0 AS decimal(10,2)) AS EntitledDays,
                       ISNULL(usage.ApprovedDays,0) AS ApprovedDays,ISNULL(usage.PendingDays,0) AS PendingDays,
                       CAST(0 AS decimal(10,2)) AS ReservedDays,CAST(0 AS decimal(10,2)) AS AvailableDays,
                       ISNULL(usage.ApprovedRequests,0) AS ApprovedRequests,ISNULL(usage.PendingRequests,0) AS PendingRequests,
                       ISNULL(usage.RejectedRequests,0) AS RejectedRequests,ISNULL(usage.ReturnedRequests,0) AS ReturnedRequests,
                       usage.LastLeaveDate
                FROM StudentTypes scope
                INNER JOIN core.Student student ON student.StudentID=scope.TargetId
                INNER JOIN core.Person person ON person.PersonID=student.PersonID
                INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=student.CurrentGradeLevelID
                LEFT JOIN core.Section section ON section.SectionID=student.CurrentSectionID
                INNER JOIN communication.LeaveType leaveType ON leaveType.LeaveTypeID=scope.LeaveTypeID
                LEFT JOIN RequestUsage usage ON usage.TargetId=scope.TargetId AND usage.LeaveTypeID=scope.LeaveTypeID
                    WHERE (@CanViewAll=1 OR student.StudentID=@OwnStudentId OR person.PersonID=@OwnPersonId
                        OR EXISTS (SELECT 1 FROM communication.LeaveRequest ownRequest WHERE ownRequest.StudentID=student.StudentID AND ownRequest.RequestedByPersonID=@OwnPersonId AND ownRequest.FromDate>=@YearStart AND ownRequest.FromDate<@YearEnd))
                  AND (@GradeLevelId IS NULL OR student.CurrentGradeLevelID=@GradeLevelId)
                  AND (@SectionId IS NULL OR student.CurrentSectionID=@SectionId)
                  AND (@TargetId IS NULL OR student.StudentID=@TargetId)
                  AND (@Search IS NULL OR student.StudentCode LIKE N'%'+@Search+N'%' OR CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')) LIKE N'%'+@Search+N'%')
                ORDER BY grade.GradeName,section.SectionName,TargetName,leaveType.LeaveTypeName;
            END
            ELSE
            BEGIN
                ;WITH StaffTypes AS
                (
                    SELECT entitlement.StaffID AS TargetId,entitlement.LeaveTypeID
                    FROM communication.StaffLeaveEntitlement entitlement
                    WHERE entitlement.EntitlementYear=@Year
                    UNION
                    SELECT request.StaffID,request.LeaveTypeID
                    FROM communication.LeaveRequest request
                    WHERE request.StaffID IS NOT NULL AND request.FromDate>=@YearStart AND request.FromDate<@YearEnd
                ),RequestUsage AS
                (
                    SELECT request.StaffID AS TargetId,request.LeaveTypeID,
                           SUM(CASE WHEN request.Status=N'Approved' THEN request.DurationDays ELSE 0 END) AS ApprovedDays,
                           SUM(CASE WHEN request.Status IN (N'Pending',N'ProxyPending') THEN request.DurationDays ELSE 0 END) AS PendingDays,
                           SUM(CASE WHEN request.Status=N'Approved' THEN 1 ELSE 0 END) AS ApprovedRequests,
                           SUM(CASE WHEN request.Status IN (N'Pending',N'ProxyPending') THEN 1 ELSE 0 END) AS PendingRequests,
                           SUM(CASE WHEN request.Status=N'Rejected' THEN 1 ELSE 0 END) AS RejectedRequests,
                           SUM(CASE WHEN request.Status=N'Returned' THEN 1 ELSE 0 END) AS ReturnedRequests,
                           MAX(request.FromDate) AS LastLeaveDate
                    FROM communication.LeaveRequest request
                    WHERE request.StaffID IS NOT NULL AND request.FromDate>=@YearStart AND request.FromDate<@YearEnd
                    GROUP BY request.StaffID,request.LeaveTypeID
                ),LedgerUsage AS
                (
                    SELECT ledger.StaffID AS TargetId,ledger.LeaveTypeID,
                           SUM(CASE WHEN ledger.EntryType=N'Reserve' THEN ledger.Days WHEN ledger.EntryType=N'Release' THEN -ledger.Days ELSE 0 END) AS ReservedDays,
                           SUM(CASE WHEN ledger.EntryType IN (N'Credit',N'Adjustment') THEN ledger.Days WHEN ledger.EntryType IN (N'Reserve',N'Consume') THEN -ledger.Days WHEN ledger.EntryType=N'Release' THEN ledger.Days ELSE 0 END) AS AvailableDays
                    FROM communication.StaffLeaveLedger ledger
                    WHERE ledger.EntitlementYear=@Year
                    GROUP BY ledger.StaffID,ledger.LeaveTypeID
                )
                SELECT N'staff' AS Module,staff.StaffID AS TargetId,staff.StaffCode AS TargetCode,
                       LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) AS TargetName,
                       CAST(NULL AS bigint) AS GradeLevelId,CAST(NULL AS nvarchar(200)) AS GradeName,
                       CAST(NULL AS bigint) AS SectionId,designation.DesignationName AS SectionName,
                       leaveType.LeaveTypeID AS LeaveTypeId,leaveType.LeaveTypeName,@Year AS EntitlementYear,
                       leaveType.TracksBalance,ISNULL(entitlement.EntitledDays,0) AS EntitledDays,
                       ISNULL(usage.ApprovedDays,0) AS ApprovedDays,ISNULL(usage.PendingDays,0) AS PendingDays,
                       ISNULL(ledger.ReservedDays,0) AS ReservedDays,
                       CASE WHEN leaveType.TracksBalance=1 THEN ISNULL(ledger.AvailableDays,ISNULL(entitlement.EntitledDays,0)) ELSE 0 END AS AvailableDays,
                       ISNULL(usage.ApprovedRequests,0) AS ApprovedRequests,ISNULL(usage.PendingRequests,0) AS PendingRequests,
                       ISNULL(usage.RejectedRequests,0) AS RejectedRequests,ISNULL(usage.ReturnedRequests,0) AS ReturnedRequests,
                       usage.LastLeaveDate
                FROM StaffTypes scope
                INNER JOIN core.Staff staff ON staff.StaffID=scope.TargetId
                INNER JOIN core.Person person ON person.PersonID=staff.PersonID
                LEFT JOIN core.StaffDesignation designation ON designation.DesignationID=staff.DesignationID
                INNER JOIN communication.LeaveType leaveType ON leaveType.LeaveTypeID=scope.LeaveTypeID
                LEFT JOIN communication.StaffLeaveEntitlement entitlement ON entitlement.StaffID=scope.TargetId AND entitlement.LeaveTypeID=scope.LeaveTypeID AND entitlement.EntitlementYear=@Year
                LEFT JOIN RequestUsage usage ON usage.TargetId=scope.TargetId AND usage.LeaveTypeID=scope.LeaveTypeID
                LEFT JOIN LedgerUsage ledger ON ledger.TargetId=scope.TargetId AND ledger.LeaveTypeID=scope.LeaveTypeID
                WHERE (@CanViewAll=1 OR staff.StaffID=@OwnStaffId OR person.PersonID=@OwnPersonId)
                  AND (@TargetId IS NULL OR staff.StaffID=@TargetId)
                  AND (@Search IS NULL OR staff.StaffCode LIKE N'%'+@Search+N'%' OR CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')) LIKE N'%'+@Search+N'%')
                ORDER BY TargetName,leaveType.LeaveTypeName;
            END;
            """;

        // In the student branch, only student and leave type pairs with a request starting in the
        // year appear. TracksBalance, EntitledDays, ReservedDays and AvailableDays are fixed at 0.
        // The inner join to GradeLevel drops students with no current grade level, while a missing
        // section only yields a null SectionName. A student is visible to themselves, to their
        // person, or to anyone who requested leave for them that year. GradeLevelId and SectionId
        // filter only this branch; the staff branch ignores them.
        return (await QueryAsync<LeaveBalanceReportRowResponse>(sql, new
        {
            Module = normalizedModule,
            UserId = userId,
            CanViewAll = canViewAll,
            GradeLevelId = gradeLevelId,
            SectionId = sectionId,
            Search = normalizedSearch,
            TargetId = targetId,
            Year = year
        }, cancellationToken).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Lists evidence metadata for one request without loading file content. With canViewAll the
    /// access check is skipped, and a missing request simply returns no rows.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveDocumentResponse>> GetLeaveDocumentsAsync(long leaveRequestId, long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // Without canViewAll, the user must be the requester, the request's staff member or
        // student, a parent with an active link to that student, or the covering proxy. Otherwise
        // THROW raises error 51036 and the query call fails with that database error instead of
        // returning an empty list. A missing request or an unknown user ID fails the same way,
        // since the inner join to AppUser then finds nothing.
        const string sql = """
            IF @CanViewAll=0 AND NOT EXISTS
            (
                SELECT 1 FROM communication.LeaveRequest request
                INNER JOIN security.AppUser appUser ON appUser.UserID=@UserId
                LEFT JOIN core.Staff staff ON staff.PersonID=appUser.PersonID
                LEFT JOIN core.Student student ON student.PersonID=appUser.PersonID
                LEFT JOIN core.Parent parent ON parent.PersonID=appUser.PersonID
                LEFT JOIN core.ParentStudent link ON link.ParentID=parent.ParentID AND link.StudentID=request.StudentID AND link.IsActive=1
                LEFT JOIN communication.LeaveProxyCoverage proxy ON proxy.LeaveRequestID=request.LeaveRequestID AND proxy.ProxyStaffID=staff.StaffID
                WHERE request.LeaveRequestID=@LeaveRequestId AND (request.RequestedByPersonID=appUser.PersonID OR request.StaffID=staff.StaffID OR request.StudentID=student.StudentID OR link.ParentStudentID IS NOT NULL OR proxy.LeaveProxyCoverageID IS NOT NULL)
            ) THROW 51036, 'You cannot view evidence for this request.', 1;
            SELECT LeaveDocumentID AS LeaveDocumentId,LeaveRequestID AS LeaveRequestId,FileName,ContentType,FileSizeBytes,UploadedAt
            FROM communication.LeaveDocument WHERE LeaveRequestID=@LeaveRequestId ORDER BY UploadedAt DESC;
            """;
        // Rows come newest upload first, and ToArray fixes them into the returned collection.
        return (await QueryAsync<LeaveDocumentResponse>(sql, new { LeaveRequestId = leaveRequestId, UserId = userId, CanViewAll = canViewAll }, cancellationToken).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Returns the name, content type and bytes of one document, or null when the document does not
    /// exist or the user may not see it. Unlike the list method, which throws on denial, this
    /// method does not tell those two cases apart.
    /// </summary>
    public async Task<LeaveDocumentContentResponse?> GetLeaveDocumentContentAsync(long leaveDocumentId, long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // Applies the same access rule as GetLeaveDocumentsAsync, but inside the WHERE clause. The
        // join to AppUser is inner, so an unknown userId returns null even with canViewAll. The
        // LEFT JOINs to parent links and proxy rows can match several rows for one document. TOP
        // (1) keeps the result to a single row, which QuerySingleOrDefaultAsync needs.
        const string sql = """
            SELECT TOP (1) document.FileName,document.ContentType,document.Content
            FROM communication.LeaveDocument document
            INNER JOIN communication.LeaveRequest request ON request.LeaveRequestID=document.LeaveRequestID
            INNER JOIN security.AppUser appUser ON appUser.UserID=@UserId
            LEFT JOIN core.Staff staff ON staff.PersonID=appUser.PersonID
            LEFT JOIN core.Student student ON student.PersonID=appUser.PersonID
            LEFT JOIN core.Parent parent ON parent.PersonID=appUser.PersonID
            LEFT JOIN core.ParentStudent link ON link.ParentID=parent.ParentID AND link.StudentID=request.StudentID AND link.IsActive=1
            LEFT JOIN communication.LeaveProxyCoverage proxy ON proxy.LeaveRequestID=request.LeaveRequestID AND proxy.ProxyStaffID=staff.StaffID
            WHERE document.LeaveDocumentID=@LeaveDocumentId
              AND (@CanViewAll=1 OR request.RequestedByPersonID=appUser.PersonID OR request.StaffID=staff.StaffID OR request.StudentID=student.StudentID OR link.ParentStudentID IS NOT NULL OR proxy.LeaveProxyCoverageID IS NOT NULL);
            """;
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // QuerySingleOrDefaultAsync yields null when the WHERE clause filters every row out.
        return await connection.QuerySingleOrDefaultAsync<LeaveDocumentContentResponse>(new CommandDefinition(sql, new { LeaveDocumentId = leaveDocumentId, UserId = userId, CanViewAll = canViewAll }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the decision trail of one request, oldest first, after the same access check that
    /// guards its evidence.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveHistoryResponse>> GetLeaveHistoryAsync(long leaveRequestId, long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // Called only for its access check; the document list it returns is discarded. A denied or
        // missing request throws error 51036 here, before the history is read. The history SQL
        // below has no user condition of its own, so this call alone limits who can read it.
        await GetLeaveDocumentsAsync(leaveRequestId, userId, canViewAll, cancellationToken).ConfigureAwait(false);
        const string sql = """
            SELECT LeaveDecisionID AS LeaveDecisionId,Decision,FromStatus,ToStatus,StageKey,Comments,DecidedAt
            FROM communication.LeaveDecision WHERE LeaveRequestID=@LeaveRequestId ORDER BY DecidedAt,LeaveDecisionID;
            """;
        // Sorting by LeaveDecisionID after DecidedAt keeps decisions with the same timestamp in ID
        // order.
        return (await QueryAsync<LeaveHistoryResponse>(sql, new { LeaveRequestId = leaveRequestId }, cancellationToken).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Deletes one leave request only while it is still Pending, and reports whether anything was
    /// removed.
    /// </summary>
    public async Task<bool> DeleteLeaveRequestAsync(long leaveRequestId, CancellationToken cancellationToken)
    {
        // A zero or negative ID returns false without opening a connection.
        if (leaveRequestId <= 0)
        {
            return false;
        }

        // Because of the Status filter, a ProxyPending, Approved, Rejected or Returned request, or
        // an unknown ID, deletes nothing. No user or ownership condition appears here; only the ID
        // and the status decide.
        const string sql = "DELETE FROM communication.LeaveRequest WHERE LeaveRequestID = @LeaveRequestId AND Status = N'Pending';";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var affectedRows = await connection.ExecuteAsync(new CommandDefinition(
            sql,
            new { LeaveRequestId = leaveRequestId },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // ExecuteAsync returns the affected row count, so the result is true when at least one row
        // was deleted.
        return affectedRows > 0;
    }
}
