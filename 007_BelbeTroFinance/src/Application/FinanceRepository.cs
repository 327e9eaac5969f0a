/*
 * Reads and writes fee invoices, monthly invoice batches, fee structures, receipts with their
 * allocations, due and collection summaries, and expenses, using Dapper over SQL Server. Campus
 * scoping happens inside the SQL through the Scope fragment, which reads @UserId and
 * @IsSuperAdmin; internal calls pass 0 and true to see every campus. Each money-moving write opens
 * one connection and transaction, runs its statements, hands that same connection and transaction
 * to AccountingPosting, and commits last, so an exception anywhere disposes the transaction
 * uncommitted. Receipts flow through InsertPaymentAsync, then ApplyAllocationAsync per invoice,
 * then posting. Monthly billing goes preview, generate, then print or delete.
 */
using System.Data;
using Dapper;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Finance.Application;

/// <summary>
/// Dapper-backed fee billing, payments, dues and expense records. Reads that take userId and
/// isSuperAdmin see only campuses the user actively has access to unless isSuperAdmin is true.
/// Writes run in one transaction with their accounting posting, so a posting failure leaves nothing.
/// Monthly batches stay unposted while Initial, so they can be deleted; printing posts them.
/// </summary>
public sealed class FinanceRepository(IBelbeTroDbConnectionFactory connectionFactory)
    : DapperRepository(connectionFactory), IFinanceRepository
{
    private static string Scope(string campusColumn) =>
        $"(@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = {campusColumn} AND access.IsActive = 1))";

    /// <summary>
    /// A display-name expression over the joined person alias. CONCAT treats NULL as empty, and the
    /// CASE adds the space only when a last name exists, so a first name with no last name comes
    /// out with no trailing space. The family query reuses it on the primary parent's person row.
    /// </summary>
    private const string StudentName = "CONCAT(person.FirstName, CASE WHEN person.LastName IS NULL THEN N'' ELSE N' ' + person.LastName END)";

    /// <summary>
    /// The base query for invoice grid rows. It ends on the scope predicate with no ORDER BY, so
    /// callers append text that starts with whitespace and AND, then their own ordering. ParentId
    /// is the student's first active guardian link, ordered by the primary-guardian flag, then
    /// GuardianPriority, then ParentID, and is null when no link is active. Its columns follow
    /// InvoiceGridRow's parameter order.
    /// </summary>
    private static readonly string GridSelect = $"""
SELECT invoice.InvoiceID, invoice.InvoiceNumber, invoice.StudentID, {StudentName} StudentName,
       invoice.FeeInvoiceBatchID BatchId, batch.BatchNumber, invoice.CampusID, campus.CampusName, invoice.GradeLevelID, grade.GradeName,
       invoice.SectionID, section.SectionName,
       (SELECT TOP(1) link.ParentID FROM core.ParentStudent link WHERE link.StudentID = invoice.StudentID AND link.IsActive = 1
        ORDER BY link.IsPrimaryGuardian DESC, link.GuardianPriority, link.ParentID) ParentId,
       invoice.TotalAmount, invoice.PaidAmount, invoice.BalanceAmount OutstandingAmount, invoice.Status, invoice.DueDate
FROM finance.FeeInvoice invoice
INNER JOIN core.Student student ON student.StudentID = invoice.StudentID INNER JOIN core.Person person ON person.PersonID = student.PersonID
INNER JOIN core.Campus campus ON campus.CampusID = invoice.CampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = invoice.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID = invoice.SectionID
LEFT JOIN finance.FeeInvoiceBatch batch ON batch.FeeInvoiceBatchID = invoice.FeeInvoiceBatchID
WHERE {Scope("invoice.CampusID")}
""";

    /// <summary>
    /// A user who is not a super admin sees a batch only when at least one of its invoices is on a
    /// campus they can access, so a batch without invoices is visible only to super admins. Campus,
    /// grade and section are left-joined because a batch may have none of them. Callers append AND
    /// conditions and ordering.
    /// </summary>
    private static readonly string BatchSelect = $"""
SELECT batch.FeeInvoiceBatchID BatchId, batch.BatchNumber, batch.Status, batch.TotalInvoices, batch.TotalAmount, batch.TotalStudents,
       batch.InvoiceMonth, campus.CampusName, grade.GradeName, section.SectionName, batch.InvoiceDate, batch.DueDate, batch.CreatedAt
FROM finance.FeeInvoiceBatch batch
LEFT JOIN core.Campus campus ON campus.CampusID = batch.CampusID LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = batch.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID = batch.SectionID
WHERE (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM finance.FeeInvoice scoped
    INNER JOIN security.UserCampusAccess access ON access.CampusID = scoped.CampusID AND access.UserID = @UserId AND access.IsActive = 1
    WHERE scoped.FeeInvoiceBatchID = batch.FeeInvoiceBatchID))
""";

    /// <summary>
    /// Fee structures with their head, year, campus and grade names plus the optional section and
    /// route names. Scoping uses the structure's own campus, and callers append filters or
    /// ordering.
    /// </summary>
    private static readonly string StructureSelect = $"""
SELECT structure.FeeStructureID, structure.AcademicYearID, academicYear.YearName AcademicYearName, structure.CampusID, campus.CampusName,
       structure.GradeLevelID, grade.GradeName, structure.SectionID, section.SectionName, structure.RouteID, route.RouteName,
       structure.FeeHeadID, head.FeeHeadCode, head.FeeHeadName, head.Category, structure.Amount, structure.Frequency,
       structure.EffectiveFrom, structure.EffectiveTo, structure.IsActive
FROM finance.FeeStructure structure
INNER JOIN finance.FeeHead head ON head.FeeHeadID = structure.FeeHeadID
INNER JOIN core.AcademicYear academicYear ON academicYear.AcademicYearID = structure.AcademicYearID
INNER JOIN core.Campus campus ON campus.CampusID = structure.CampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = structure.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID = structure.SectionID LEFT JOIN core.TransportationRoute route ON route.TransportationRouteID = structure.RouteID
WHERE {Scope("structure.CampusID")}
""";

    /// <summary>
    /// One row per active enrollment and Monthly fee structure that applies on @InvoiceDate, for
    /// students not yet billed for @InvoiceMonth in the year. Route structures are billed only with
    /// the transport switch on and their route selected.
    /// </summary>
    private static readonly string BillableSql = $"""
SELECT enrollment.StudentID, enrollment.CampusID, enrollment.GradeLevelID, enrollment.SectionID, structure.FeeHeadID,
       CONCAT(head.FeeHeadName, N' - ', @InvoiceMonth) Description, structure.Amount
FROM core.StudentEnrollment enrollment
INNER JOIN core.Student student ON student.StudentID = enrollment.StudentID AND student.IsDeactivated = 0
INNER JOIN finance.FeeStructure structure ON structure.AcademicYearID = enrollment.AcademicYearID AND structure.CampusID = enrollment.CampusID
    AND structure.GradeLevelID = enrollment.GradeLevelID AND (structure.SectionID IS NULL OR structure.SectionID = enrollment.SectionID)
    AND structure.IsActive = 1 AND structure.Frequency = N'Monthly' AND structure.EffectiveFrom <= @InvoiceDate
    AND (structure.EffectiveTo IS NULL OR structure.EffectiveTo >= @InvoiceDate)
    AND (structure.RouteID IS NULL OR (@IncludeTransport = 1 AND structure.RouteID = @RouteId))
INNER JOIN finance.FeeHead head ON head.FeeHeadID = structure.FeeHeadID
WHERE enrollment.AcademicYearID = @AcademicYearId AND enrollment.Status = N'Active'
  AND (@CampusId IS NULL OR enrollment.CampusID = @CampusId) AND (@GradeLevelId IS NULL OR enrollment.GradeLevelID = @GradeLevelId)
  AND (@SectionId IS NULL OR enrollment.SectionID = @SectionId) AND {Scope("enrollment.CampusID")}
  AND NOT EXISTS (SELECT 1 FROM finance.FeeInvoice billed INNER JOIN finance.FeeInvoiceBatch billedBatch ON billedBatch.FeeInvoiceBatchID = billed.FeeInvoiceBatchID
      WHERE billed.StudentID = enrollment.StudentID AND billedBatch.AcademicYearID = @AcademicYearId
        AND billedBatch.InvoiceMonth = @InvoiceMonth AND billed.Status <> N'Cancelled')
""";

    /// <summary>
    /// Sends eight SELECTs in one batch and reads them back in the same order, so adding, removing
    /// or reordering a statement means moving its ReadAsync to match. Invoices, lines, structures
    /// and batches filter on year and on the invoice's or batch's campus. Payments, concessions and
    /// ledger entries use the student's current campus for both scope and filter, and payments and
    /// ledger ignore the year. Families are scoped through any member student's current campus; the
    /// year limits only their invoice totals, and campusId does not filter them.
    /// </summary>
    public async Task<FeeReportSnapshotResponse> GetFeeReportSnapshotAsync(long? academicYearId, long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // A receipt with no allocations gets AllocatedAmount 0 through ISNULL, so a receipt of
        // 1000 with 700 allocated shows 300 unallocated. A family's TotalInvoiced is total minus
        // discount over its members' non-cancelled invoices. ApprovedBy falls back from the
        // approver's full name to the username, then to an empty string.
        var sql = $"""
SELECT invoice.InvoiceID, invoice.InvoiceNumber, invoice.StudentID, student.StudentCode, {StudentName} StudentName,
       invoice.AcademicYearID, academicYear.YearName AcademicYearName, invoice.CampusID, campus.CampusName, invoice.GradeLevelID, grade.GradeName,
       invoice.SectionID, ISNULL(section.SectionName, N'') SectionName, invoice.InvoiceDate, invoice.DueDate, invoice.Status,
       invoice.TotalAmount, invoice.DiscountAmount, invoice.PaidAmount, invoice.BalanceAmount,
       invoice.FeeInvoiceBatchID BatchId, batch.BatchNumber, batch.InvoiceMonth, invoice.CreatedAt
FROM finance.FeeInvoice invoice
INNER JOIN core.Student student ON student.StudentID = invoice.StudentID INNER JOIN core.Person person ON person.PersonID = student.PersonID
INNER JOIN core.AcademicYear academicYear ON academicYear.AcademicYearID = invoice.AcademicYearID
INNER JOIN core.Campus campus ON campus.CampusID = invoice.CampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = invoice.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID = invoice.SectionID LEFT JOIN finance.FeeInvoiceBatch batch ON batch.FeeInvoiceBatchID = invoice.FeeInvoiceBatchID
WHERE {Scope("invoice.CampusID")} AND (@AcademicYearId IS NULL OR invoice.AcademicYearID = @AcademicYearId) AND (@CampusId IS NULL OR invoice.CampusID = @CampusId);

SELECT line.InvoiceLineID, line.InvoiceID, invoice.InvoiceNumber, line.FeeHeadID, head.FeeHeadCode, head.FeeHeadName, head.Category,
       ISNULL(line.Description, head.FeeHeadName) Description, line.Quantity, line.UnitAmount, line.DiscountAmount, line.NetAmount,
       invoice.CampusID, campus.CampusName, invoice.GradeLevelID, grade.GradeName, invoice.SectionID, section.SectionName, invoice.InvoiceDate
FROM finance.FeeInvoiceLine line INNER JOIN finance.FeeInvoice invoice ON invoice.InvoiceID = line.InvoiceID
INNER JOIN finance.FeeHead head ON head.FeeHeadID = line.FeeHeadID
INNER JOIN core.Campus campus ON campus.CampusID = invoice.CampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = invoice.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID = invoice.SectionID
WHERE {Scope("invoice.CampusID")} AND (@AcademicYearId IS NULL OR invoice.AcademicYearID = @AcademicYearId) AND (@CampusId IS NULL OR invoice.CampusID = @CampusId);

SELECT payment.PaymentID, payment.ReceiptNumber, payment.StudentID, student.StudentCode, {StudentName} StudentName,
       student.CurrentCampusID CampusId, campus.CampusName, student.CurrentGradeLevelID GradeLevelId, grade.GradeName,
       student.CurrentSectionID SectionId, section.SectionName, payment.PaidOn, payment.PaymentMode, payment.ReferenceNumber, payment.TotalPaid,
       ISNULL(allocated.Amount, 0) AllocatedAmount, payment.TotalPaid - ISNULL(allocated.Amount, 0) UnallocatedAmount, payment.PaymentStatus,
       CAST(NULL AS NVARCHAR(200)) ReceivedBy, payment.ReversedOn, payment.ReversalReason
FROM finance.FeePayment payment
INNER JOIN core.Student student ON student.StudentID = payment.StudentID INNER JOIN core.Person person ON person.PersonID = student.PersonID
INNER JOIN core.Campus campus ON campus.CampusID = student.CurrentCampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = student.CurrentGradeLevelID
LEFT JOIN core.Section section ON section.SectionID = student.CurrentSectionID
LEFT JOIN (SELECT PaymentID, SUM(AmountApplied) Amount FROM finance.FeePaymentAllocation GROUP BY PaymentID) allocated ON allocated.PaymentID = payment.PaymentID
WHERE {Scope("student.CurrentCampusID")} AND (@CampusId IS NULL OR student.CurrentCampusID = @CampusId);

SELECT concession.FeeConcessionID, concession.StudentID, student.StudentCode, {StudentName} StudentName,
       concession.AcademicYearID, academicYear.YearName AcademicYearName, student.CurrentCampusID CampusId, campus.CampusName,
       student.CurrentGradeLevelID GradeLevelId, grade.GradeName, student.CurrentSectionID SectionId, section.SectionName,
       concession.FeeHeadID, head.FeeHeadName, concession.ConcessionType, concession.ValueType, concession.Value,
       COALESCE(NULLIF(CONCAT(approverPerson.FirstName, N' ', approverPerson.LastName), N' '), approver.Username, N'') ApprovedBy, concession.IsActive
FROM finance.FeeConcession concession
INNER JOIN core.Student student ON student.StudentID = concession.StudentID INNER JOIN core.Person person ON person.PersonID = student.PersonID
INNER JOIN core.AcademicYear academicYear ON academicYear.AcademicYearID = concession.AcademicYearID
INNER JOIN core.Campus campus ON campus.CampusID = student.CurrentCampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = student.CurrentGradeLevelID
LEFT JOIN core.Section section ON section.SectionID = student.CurrentSectionID LEFT JOIN finance.FeeHead head ON head.FeeHeadID = concession.FeeHeadID
LEFT JOIN security.AppUser approver ON approver.UserID = concession.ApprovedByUserID LEFT JOIN core.Person approverPerson ON approverPerson.PersonID = approver.PersonID
WHERE {Scope("student.CurrentCampusID")} AND (@AcademicYearId IS NULL OR concession.AcademicYearID = @AcademicYearId) AND (@CampusId IS NULL OR student.CurrentCampusID = @CampusId);

{StructureSelect} AND (@AcademicYearId IS NULL OR structure.AcademicYearID = @AcademicYearId) AND (@CampusId IS NULL OR structure.CampusID = @CampusId);

SELECT ledger.StudentLedgerEntryID, ledger.StudentID, student.StudentCode, {StudentName} StudentName,
       student.CurrentCampusID CampusId, campus.CampusName, student.CurrentGradeLevelID GradeLevelId, grade.GradeName,
       student.CurrentSectionID SectionId, section.SectionName, ledger.EntryDate, ledger.EntryType, ledger.ReferenceType, ledger.ReferenceID,
       ledger.ReferenceNumber, ledger.Description, ledger.DebitAmount, ledger.CreditAmount
FROM finance.StudentLedgerEntry ledger
INNER JOIN core.Student student ON student.StudentID = ledger.StudentID INNER JOIN core.Person person ON person.PersonID = student.PersonID
INNER JOIN core.Campus campus ON campus.CampusID = student.CurrentCampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = student.CurrentGradeLevelID
LEFT JOIN core.Section section ON section.SectionID = student.CurrentSectionID
WHERE {Scope("student.CurrentCampusID")} AND (@CampusId IS NULL OR student.CurrentCampusID = @CampusId);

SELECT family.FamilyAccountID, family.FamilyCode, {StudentName} PrimaryParentName, family.CreditLimit, family.OpeningBalance,
       family.CurrentBalance, family.IsActive, ISNULL(members.StudentCount, 0) StudentCount, ISNULL(billed.TotalInvoiced, 0) TotalInvoiced,
       ISNULL(billed.TotalPaid, 0) TotalPaid, ISNULL(billed.OutstandingAmount, 0) OutstandingAmount
FROM finance.FamilyAccount family
LEFT JOIN core.Parent parent ON parent.ParentID = family.PrimaryParentID LEFT JOIN core.Person person ON person.PersonID = parent.PersonID
LEFT JOIN (SELECT FamilyAccountID, COUNT(1) StudentCount FROM finance.FamilyAccountStudent GROUP BY FamilyAccountID) members ON members.FamilyAccountID = family.FamilyAccountID
LEFT JOIN (SELECT member.FamilyAccountID, SUM(invoice.TotalAmount - invoice.DiscountAmount) TotalInvoiced, SUM(invoice.PaidAmount) TotalPaid,
                  SUM(invoice.BalanceAmount) OutstandingAmount
           FROM finance.FamilyAccountStudent member INNER JOIN finance.FeeInvoice invoice ON invoice.StudentID = member.StudentID
           WHERE invoice.Status NOT IN (N'Cancelled') AND (@AcademicYearId IS NULL OR invoice.AcademicYearID = @AcademicYearId)
           GROUP BY member.FamilyAccountID) billed ON billed.FamilyAccountID = family.FamilyAccountID
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM finance.FamilyAccountStudent member INNER JOIN core.Student student ON student.StudentID = member.StudentID
    INNER JOIN security.UserCampusAccess access ON access.CampusID = student.CurrentCampusID AND access.UserID = @UserId AND access.IsActive = 1
    WHERE member.FamilyAccountID = family.FamilyAccountID);

{BatchSelect} AND (@AcademicYearId IS NULL OR batch.AcademicYearID = @AcademicYearId) AND (@CampusId IS NULL OR batch.CampusID = @CampusId)
ORDER BY batch.FeeInvoiceBatchID DESC;
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The four parameters are bound once for the whole batch. A null @AcademicYearId or
        // @CampusId switches off that filter in every statement that tests it.
        using var results = await connection.QueryMultipleAsync(new CommandDefinition(sql,
            new { AcademicYearId = academicYearId, CampusId = campusId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Each ReadAsync consumes the next result set. Every set is read before the grid reader is
        // disposed at the end of the method.
        var invoices = (await results.ReadAsync<FeeReportInvoiceRowResponse>().ConfigureAwait(false)).ToArray();
        var lines = (await results.ReadAsync<FeeReportLineRowResponse>().ConfigureAwait(false)).ToArray();
        var payments = (await results.ReadAsync<FeeReportPaymentRowResponse>().ConfigureAwait(false)).ToArray();
        var concessions = (await results.ReadAsync<FeeReportConcessionRowResponse>().ConfigureAwait(false)).ToArray();
        var structures = (await results.ReadAsync<FeeReportStructureRowResponse>().ConfigureAwait(false)).ToArray();
        var ledger = (await results.ReadAsync<FeeReportLedgerRowResponse>().ConfigureAwait(false)).ToArray();
        var families = (await results.ReadAsync<FeeReportFamilyRowResponse>().ConfigureAwait(false)).ToArray();
        // Batches come back as BatchRow so their date columns can become DateOnly in the response.
        var batches = (await results.ReadAsync<BatchRow>().ConfigureAwait(false)).Select(row => row.ToResponse()).ToArray();
        return new FeeReportSnapshotResponse(invoices, lines, payments, concessions, structures, ledger, families, batches);
    }

    /// <summary>
    /// Creates one manual invoice with a single line of quantity 1 and commits it together with its
    /// posting. The fee head is looked up only, never created. The due date equals the invoice
    /// date, which is today's UTC date. The invoice belongs to no batch, so BillableSql's
    /// already-billed check, which joins invoices to batches, does not count it.
    /// </summary>
    public async Task<FeeInvoiceResponse> CreateInvoiceAsync(CreateFeeInvoiceRequest request, CancellationToken cancellationToken)
    {
        // Both checks run before a connection is opened, so a bad request never touches the
        // database.
        if (request.TotalAmount <= 0) throw new InvalidOperationException("Invoice amount must be greater than zero.");
        if (string.IsNullOrWhiteSpace(request.FeeHead)) throw new InvalidOperationException("Fee head is required.");
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The fee head is matched by code or name. Campus and section default to the student's
        // current ones, and the academic year comes from the student's active enrollment.
        const string sql = """
DECLARE @FeeHeadId BIGINT = (SELECT TOP(1) FeeHeadID FROM finance.FeeHead WHERE FeeHeadCode = @FeeHead OR FeeHeadName = @FeeHead ORDER BY CASE WHEN FeeHeadCode = @FeeHead THEN 0 ELSE 1 END);
IF @FeeHeadId IS NULL THROW 51000, 'Fee head was not found.', 1;
DECLARE @Today DATE = CONVERT(date, SYSUTCDATETIME()), @InvoiceId BIGINT;
INSERT INTO finance.FeeInvoice (InvoiceNumber, StudentID, AcademicYearID, CampusID, GradeLevelID, SectionID, InvoiceDate, DueDate, Status, TotalAmount, DiscountAmount, PaidAmount)
SELECT CONCAT(N'INV-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), student.StudentID,
       (SELECT TOP(1) AcademicYearID FROM core.StudentEnrollment WHERE StudentID = student.StudentID AND Status = N'Active' ORDER BY EnrollmentID DESC),
       COALESCE(@CampusId, student.CurrentCampusID), student.CurrentGradeLevelID, COALESCE(@SectionId, student.CurrentSectionID),
       @Today, @Today, N'Open', @TotalAmount, 0, 0
FROM core.Student student WHERE student.StudentID = @StudentId;
IF @@ROWCOUNT = 0 THROW 51000, 'Student was not found.', 1;
SET @InvoiceId = SCOPE_IDENTITY();
UPDATE finance.FeeInvoice SET InvoiceNumber = CONCAT(N'INV-', @InvoiceId) WHERE InvoiceID = @InvoiceId;
INSERT INTO finance.FeeInvoiceLine (InvoiceID, FeeHeadID, Description, Quantity, UnitAmount, DiscountAmount, NetAmount)
SELECT @InvoiceId, @FeeHeadId, CONCAT(FeeHeadName, N' - ', @InvoiceMonth), 1, @TotalAmount, 0, @TotalAmount FROM finance.FeeHead WHERE FeeHeadID = @FeeHeadId;
SELECT @InvoiceId;
""";
        // The insert first stores a random INV-<guid> number, then rewrites it to INV-<id> once
        // SCOPE_IDENTITY is known; the response builds the same number from the id. An unknown fee
        // head or student raises error 51000, which surfaces as an exception before Commit. The
        // fee head text is trimmed before matching.
        var invoiceId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            request.StudentId,
            FeeHead = request.FeeHead.Trim(),
            request.InvoiceMonth,
            request.TotalAmount,
            request.CampusId,
            request.SectionId
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Posting runs on the same connection and transaction. If it throws, Commit is never
        // reached and disposing the transaction rolls back the invoice and its line.
        await AccountingPosting.PostInvoiceAsync(connection, transaction, invoiceId, cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        // The request amount fills both amount fields, because a new invoice starts with no
        // discount and nothing paid.
        return new FeeInvoiceResponse(invoiceId, $"INV-{invoiceId}", request.StudentId, request.TotalAmount, request.TotalAmount, "Open");
    }

    /// <summary>
    /// Pages through scoped invoices, newest InvoiceID first. Any mix of campus id, exact campus
    /// name, exact status and a substring search narrows the list.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetInvoicesAsync(long? campusId, string? campusName, string? status, string? search, int skip, int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // The appended text starts with whitespace and AND because GridSelect ends on the scope
        // predicate. Search matches the invoice number, the student code, or first and last name
        // joined by a space.
        var sql = GridSelect + """
  AND (@CampusId IS NULL OR invoice.CampusID = @CampusId) AND (@CampusName IS NULL OR campus.CampusName = @CampusName)
  AND (@Status IS NULL OR invoice.Status = @Status)
  AND (@Search IS NULL OR invoice.InvoiceNumber LIKE CONCAT(N'%', @Search, N'%') OR student.StudentCode LIKE CONCAT(N'%', @Search, N'%')
       OR CONCAT(person.FirstName, N' ', person.LastName) LIKE CONCAT(N'%', @Search, N'%'))
ORDER BY invoice.InvoiceID DESC OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""";
        // Clean turns blank filters into null, which switches on their "@X IS NULL" branch and so
        // disables them. Skip is raised to at least 0, and Take is clamped to 1..500, so take 0
        // returns one row and take 2000 returns 500.
        var rows = await QueryAsync<InvoiceGridRow>(sql, new
        {
            CampusId = campusId,
            CampusName = Clean(campusName),
            Status = Clean(status),
            Search = Clean(search),
            Skip = Math.Max(skip, 0),
            Take = Math.Clamp(take, 1, 500),
            UserId = userId,
            IsSuperAdmin = isSuperAdmin
        }, cancellationToken).ConfigureAwait(false);
        return rows.Select(row => row.ToResponse()).ToArray();
    }

    /// <summary>
    /// Settles or cancels one invoice while holding an update lock on it. It returns the paid and
    /// outstanding amounts as they stand after the change, plus the new receipt and journal entry
    /// ids when it settles.
    /// </summary>
    public async Task<FeeInvoiceStatusResponse> SetInvoiceStatusAsync(long invoiceId, SetFeeInvoiceStatusRequest request, CancellationToken cancellationToken)
    {
        // Paid settles the whole outstanding balance with one posted receipt; Cancelled is only
        // for an invoice with nothing paid and nothing posted (a posted one is reversed instead).
        var status = new[] { "Paid", "Cancelled" }.FirstOrDefault(value => value.Equals(request.Status?.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("Invoice status must be Paid or Cancelled.");
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // UPDLOCK with HOLDLOCK keeps the invoice row locked until the transaction ends, so a
        // concurrent settle, cancel or write-off of the same invoice waits, then reads the new
        // status.
        var invoice = await connection.QuerySingleOrDefaultAsync<InvoiceStateRow>(new CommandDefinition("""
SELECT InvoiceID, InvoiceNumber, StudentID, Status, PaidAmount, BalanceAmount, PostedJournalEntryID
FROM finance.FeeInvoice WITH (UPDLOCK, HOLDLOCK) WHERE InvoiceID = @InvoiceId;
""", new { InvoiceId = invoiceId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Fee invoice was not found.");
        long? paymentId = null, journalEntryId = null;
        if (status == "Paid")
        {
            // The status match is exact. Paid, Cancelled, Bad Debt or any other status text is
            // refused.
            if (invoice.Status is not ("Open" or "Partially Paid")) throw new InvalidOperationException("Only an open fee invoice can be settled.");
            if (string.IsNullOrWhiteSpace(request.PaymentMode)) throw new InvalidOperationException("Payment mode is required.");
            // The receipt is for exactly the current balance and is allocated whole to this
            // invoice. For example, total 1000 with 600 paid gives a 400 receipt, and
            // ApplyAllocationAsync then marks the invoice Paid. A zero balance fails there,
            // because that method refuses amounts that are not positive.
            paymentId = await InsertPaymentAsync(connection, transaction, invoice.StudentId, null, request.EffectiveOn, request.PaymentMode,
                request.ReferenceNumber, invoice.BalanceAmount, request.Notes, cancellationToken).ConfigureAwait(false);
            await ApplyAllocationAsync(connection, transaction, paymentId.Value, invoice.StudentId, new CreateFeePaymentAllocationRequest(invoiceId, null, invoice.BalanceAmount), cancellationToken).ConfigureAwait(false);
            // Only the new receipt is posted, and its journal entry id is returned to the caller.
            journalEntryId = await AccountingPosting.PostPaymentAsync(connection, transaction, paymentId.Value, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            if (invoice.PaidAmount > 0) throw new InvalidOperationException("A paid or partially paid invoice cannot be cancelled.");
            if (invoice.PostedJournalEntryId is not null) throw new InvalidOperationException("A posted invoice is cancelled by reversing its journal entry.");
            // Cancelling only changes the status. No posting is made and the amounts stay as
            // stored.
            await connection.ExecuteAsync(new CommandDefinition("UPDATE finance.FeeInvoice SET Status = N'Cancelled' WHERE InvoiceID = @InvoiceId;",
                new { InvoiceId = invoiceId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        // With 600 paid and 400 outstanding, settling reports 1000 paid and 0 outstanding.
        // Cancelling, which needs nothing paid, reports the stored paid amount and the balance
        // unchanged.
        var paid = invoice.PaidAmount + (paymentId is null ? 0 : invoice.BalanceAmount);
        transaction.Commit();
        return new FeeInvoiceStatusResponse(invoiceId, invoice.InvoiceNumber, status, paid, paymentId is null ? invoice.BalanceAmount : 0, paymentId, journalEntryId);
    }

    /// <summary>
    /// Writes off an invoice's balance as bad debt through one posting call, after the reason is
    /// trimmed and required. Only the exact status Open passes, so a Partially Paid invoice is
    /// refused. The response reports the balance as read under the lock before posting, with the
    /// status text Bad Debt.
    /// </summary>
    public async Task<FeeInvoiceBadDebtResponse> WriteOffInvoiceAsBadDebtAsync(long invoiceId, WriteOffFeeInvoiceRequest request, CancellationToken cancellationToken)
    {
        var reason = request.Reason?.Trim() ?? string.Empty;
        if (reason.Length == 0) throw new InvalidOperationException("A write-off reason is required.");
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        var invoice = await connection.QuerySingleOrDefaultAsync<InvoiceStateRow>(new CommandDefinition("""
SELECT InvoiceID, InvoiceNumber, StudentID, Status, PaidAmount, BalanceAmount, PostedJournalEntryID
FROM finance.FeeInvoice WITH (UPDLOCK, HOLDLOCK) WHERE InvoiceID = @InvoiceId;
""", new { InvoiceId = invoiceId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Fee invoice was not found.");
        if (invoice.Status != "Open") throw new InvalidOperationException("Only an open fee invoice can be written off.");
        var journalEntryId = await AccountingPosting.PostInvoiceBadDebtAsync(connection, transaction, invoiceId, reason, cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        return new FeeInvoiceBadDebtResponse(invoiceId, invoice.InvoiceNumber, invoice.BalanceAmount, "Bad Debt", journalEntryId);
    }

    /// <summary>
    /// The newline keeps ORDER BY apart from the scope predicate's closing parenthesis. Rows order
    /// by campus, grade, then fee head name.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeReportStructureRowResponse>> GetFeeStructuresAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<FeeReportStructureRowResponse>(StructureSelect + "\nORDER BY campus.CampusName, grade.GradeName, head.FeeHeadName;",
            new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false);
        return rows.ToArray();
    }

    public async Task<FinanceEntityCreatedResponse> CreateFeeStructureAsync(CreateFeeStructureRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        ValidateStructure(request);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The campus check runs inside the transaction, and a refusal throws before any statement
        // writes.
        await EnsureCampusAccessAsync(connection, transaction, userId, isSuperAdmin, request.CampusId, cancellationToken).ConfigureAwait(false);
        // StructureParameters keeps its defaults of user 0 and super admin because the insert has
        // no scope predicate; access was already settled by EnsureCampusAccessAsync.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(FeeHeadSql + """
INSERT INTO finance.FeeStructure (AcademicYearID, CampusID, GradeLevelID, SectionID, RouteID, FeeHeadID, Amount, Frequency, EffectiveFrom, EffectiveTo, IsActive)
OUTPUT INSERTED.FeeStructureID
VALUES (@AcademicYearId, @CampusId, @GradeLevelId, @SectionId, @RouteId, @FeeHeadId, @Amount, @Frequency, @EffectiveFrom, @EffectiveTo, @IsActive);
""", StructureParameters(0, request), transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        transaction.Commit();
        return new FinanceEntityCreatedResponse(id, "FeeStructure");
    }

    /// <summary>
    /// Validates like the create path and checks the new campus through EnsureCampusAccessAsync. It
    /// then runs one batch that upserts the fee head and overwrites every column of the structure,
    /// passing the caller's user and role for the Scope check on the stored campus.
    /// </summary>
    public async Task<bool> UpdateFeeStructureAsync(long feeStructureId, CreateFeeStructureRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        ValidateStructure(request);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        await EnsureCampusAccessAsync(connection, transaction, userId, isSuperAdmin, request.CampusId, cancellationToken).ConfigureAwait(false);
        // The row's stored campus must be in scope too, so a structure cannot be moved off a
        // campus the caller cannot see.
        var updated = await connection.ExecuteAsync(new CommandDefinition(FeeHeadSql + $"""
UPDATE structure SET AcademicYearID = @AcademicYearId, CampusID = @CampusId, GradeLevelID = @GradeLevelId, SectionID = @SectionId, RouteID = @RouteId,
    FeeHeadID = @FeeHeadId, Amount = @Amount, Frequency = @Frequency, EffectiveFrom = @EffectiveFrom, EffectiveTo = @EffectiveTo, IsActive = @IsActive
FROM finance.FeeStructure structure WHERE structure.FeeStructureID = @FeeStructureId AND {Scope("structure.CampusID")};
""", StructureParameters(feeStructureId, request, userId, isSuperAdmin), transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        transaction.Commit();
        return updated > 0;
    }

    public async Task<bool> DeleteFeeStructureAsync(long feeStructureId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // A structure that other rows still reference fails with a SqlException from its foreign key.
        var deleted = await ExecuteAsync($"""
DELETE structure FROM finance.FeeStructure structure WHERE structure.FeeStructureID = @FeeStructureId AND {Scope("structure.CampusID")};
""", new { FeeStructureId = feeStructureId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false);
        // False covers both an id that does not exist and a structure on a campus outside the
        // caller's scope; the two cases are not told apart.
        return deleted > 0;
    }

    /// <summary>
    /// Runs one insert with no field checks. OUTPUT returns the new account id as the single value
    /// read.
    /// </summary>
    public async Task<FinanceEntityCreatedResponse> CreateStudentFeeAccountAsync(CreateStudentFeeAccountRequest request, CancellationToken cancellationToken)
    {
        // The account opens with its current balance equal to the opening balance.
        var id = await QuerySingleOrDefaultAsync<long>("""
INSERT INTO finance.StudentFeeAccount (StudentID, AcademicYearID, OpeningBalance, CurrentBalance, IsActive)
OUTPUT INSERTED.StudentFeeAccountID
VALUES (@StudentId, @AcademicYearId, @OpeningBalance, @OpeningBalance, @IsActive);
""", new { request.StudentId, request.AcademicYearId, request.OpeningBalance, request.IsActive }, cancellationToken).ConfigureAwait(false);
        return new FinanceEntityCreatedResponse(id, "StudentFeeAccount");
    }

    /// <summary>
    /// Records a receipt with the allocations the caller chose, applies them in order and posts the
    /// receipt, all inside one transaction. Every amount check runs before a connection is opened.
    /// </summary>
    public async Task<FeePaymentResponse> CreateFeePaymentAsync(CreateFeePaymentRequest request, CancellationToken cancellationToken)
    {
        ValidatePayment(request.TotalPaid, request.PaymentMode);
        // A null list is treated as empty, which gives a receipt with nothing allocated.
        var allocations = request.Allocations ?? [];
        if (allocations.Any(allocation => allocation.AmountApplied <= 0)) throw new InvalidOperationException("Each allocation must be greater than zero.");
        var allocated = allocations.Sum(allocation => allocation.AmountApplied);
        // The allocations must not add up to more than the payment. For a payment of 1000,
        // allocations of 600 and 300 pass with 900 allocated, while 600 and 500 are refused.
        if (allocated > request.TotalPaid) throw new InvalidOperationException("Allocations cannot exceed the amount paid.");
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        var paymentId = await InsertPaymentAsync(connection, transaction, request.StudentId, request.PayerParentId, request.PaidOn, request.PaymentMode,
            request.ReferenceNumber, request.TotalPaid, request.Notes, cancellationToken).ConfigureAwait(false);
        // Each allocation is checked against the invoice's balance as it stands after the earlier
        // ones. Two allocations of 300 to an invoice with 500 outstanding fail on the second one,
        // and the whole receipt rolls back.
        foreach (var allocation in allocations)
        {
            await ApplyAllocationAsync(connection, transaction, paymentId, request.StudentId, allocation, cancellationToken).ConfigureAwait(false);
        }
        await AccountingPosting.PostPaymentAsync(connection, transaction, paymentId, cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        // The receipt number is rebuilt from the id in the RCPT-<id> form that InsertPaymentAsync
        // stores.
        return new FeePaymentResponse(paymentId, $"RCPT-{paymentId}", request.TotalPaid, allocated);
    }

    /// <summary>
    /// Records a receipt and spreads it over the student's open invoices with a positive balance,
    /// in due-date order, holding update locks on the invoices it read.
    /// </summary>
    public async Task<FeePaymentResponse> CreateAutoFeePaymentAsync(CreateAutoFeePaymentRequest request, CancellationToken cancellationToken)
    {
        ValidatePayment(request.TotalPaid, request.PaymentMode);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        var paymentId = await InsertPaymentAsync(connection, transaction, request.StudentId, request.PayerParentId, request.PaidOn, request.PaymentMode,
            request.ReferenceNumber, request.TotalPaid, request.Notes, cancellationToken).ConfigureAwait(false);
        // Open invoices by due date, oldest or newest first; a non-positive cap means no cap. What
        // the invoices cannot take stays unallocated and posts as a student advance.
        var open = await connection.QueryAsync<OpenInvoiceRow>(new CommandDefinition("""
SELECT TOP (@Take) InvoiceID, BalanceAmount FROM finance.FeeInvoice WITH (UPDLOCK)
WHERE StudentID = @StudentId AND Status IN (N'Open', N'Partially Paid') AND BalanceAmount > 0
ORDER BY CASE WHEN @OldestFirst = 1 THEN DueDate END, CASE WHEN @OldestFirst = 0 THEN DueDate END DESC, InvoiceID;
""", new { request.StudentId, Take = request.MaxInvoicesToAllocate > 0 ? request.MaxInvoicesToAllocate : int.MaxValue, OldestFirst = request.AllocateOldestFirst },
            transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // With @OldestFirst set to 1, the second CASE is null for every row, so only ascending
        // DueDate orders them. With 0, the first CASE is null and DueDate sorts descending.
        // InvoiceID breaks ties either way. Each invoice takes the smaller of what is left and its
        // balance: 1500 against balances of 1000 and 800 allocates 1000, then 500.
        var remaining = request.TotalPaid;
        foreach (var invoice in open)
        {
            // The loop stops once the money runs out, so later invoices get no zero-amount
            // allocation, which ApplyAllocationAsync would refuse. Paying 2000 against balances of
            // 1000 and 800 leaves 200.
            if (remaining <= 0) break;
            var amount = Math.Min(remaining, invoice.BalanceAmount);
            await ApplyAllocationAsync(connection, transaction, paymentId, request.StudentId, new CreateFeePaymentAllocationRequest(invoice.InvoiceId, null, amount), cancellationToken).ConfigureAwait(false);
            remaining -= amount;
        }
        // Posting runs once, after every allocation row has been written.
        await AccountingPosting.PostPaymentAsync(connection, transaction, paymentId, cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        // The allocated figure is what the invoices took: TotalPaid minus what was left.
        return new FeePaymentResponse(paymentId, $"RCPT-{paymentId}", request.TotalPaid, request.TotalPaid - remaining);
    }

    /// <summary>
    /// Builds one Initial batch, with an invoice and lines for every billable student in the
    /// selection, inside one transaction. Both input checks fail before a connection is opened.
    /// </summary>
    public async Task<BulkFeeInvoiceGenerationResponse> GenerateMonthlyInvoicesAsync(GenerateMonthlyFeeInvoicesRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.InvoiceMonth)) throw new InvalidOperationException("Invoice month is required.");
        if (request.DueDate < request.InvoiceDate) throw new InvalidOperationException("Due date cannot be earlier than the invoice date.");
        // In the SQL below, @Lines holds one row per student and applicable structure. Invoices
        // group those rows per student: amounts are summed, and MIN picks campus, grade and
        // section. Placeholder numbers BAT-<guid> and INV-<batch>-<student> are rewritten to
        // BAT-<batchId> and INV-<invoiceId>, and lines join back to their invoice by StudentID.
        // For example, one student with tuition 1000 and transport 300 plus another with tuition
        // 1000 gives 2 invoices, 3 lines and 2300 billed.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // One invoice per billable student, one line per applicable structure; the invoices stay
        // unposted until the batch is marked Printed.
        var sql = $"""
DECLARE @Lines TABLE (StudentID BIGINT, CampusID BIGINT, GradeLevelID BIGINT, SectionID BIGINT NULL, FeeHeadID BIGINT, Description NVARCHAR(300), Amount DECIMAL(18,2));
INSERT INTO @Lines {BillableSql};
DECLARE @BatchId BIGINT;
INSERT INTO finance.FeeInvoiceBatch (BatchNumber, AcademicYearID, InvoiceMonth, CampusID, GradeLevelID, SectionID, InvoiceDate, DueDate, Status,
    TotalInvoices, TotalAmount, TotalStudents, CreatedByStaffID)
VALUES (CONCAT(N'BAT-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @AcademicYearId, @InvoiceMonth, @CampusId, @GradeLevelId, @SectionId,
    @InvoiceDate, @DueDate, N'Initial', 0, 0, 0, @CreatedByStaffId);
SET @BatchId = SCOPE_IDENTITY();
UPDATE finance.FeeInvoiceBatch SET BatchNumber = CONCAT(N'BAT-', @BatchId) WHERE FeeInvoiceBatchID = @BatchId;
DECLARE @Invoices TABLE (InvoiceID BIGINT, StudentID BIGINT);
INSERT INTO finance.FeeInvoice (InvoiceNumber, StudentID, AcademicYearID, CampusID, GradeLevelID, SectionID, FeeInvoiceBatchID, InvoiceDate, DueDate, Status, TotalAmount, DiscountAmount, PaidAmount)
OUTPUT INSERTED.InvoiceID, INSERTED.StudentID INTO @Invoices
SELECT CONCAT(N'INV-', @BatchId, N'-', StudentID), StudentID, @AcademicYearId, MIN(CampusID), MIN(GradeLevelID), MIN(SectionID), @BatchId, @InvoiceDate, @DueDate, N'Open', SUM(Amount), 0, 0
FROM @Lines GROUP BY StudentID;
UPDATE invoice SET InvoiceNumber = CONCAT(N'INV-', invoice.InvoiceID) FROM finance.FeeInvoice invoice INNER JOIN @Invoices created ON created.InvoiceID = invoice.InvoiceID;
INSERT INTO finance.FeeInvoiceLine (InvoiceID, FeeHeadID, Description, Quantity, UnitAmount, DiscountAmount, NetAmount)
SELECT created.InvoiceID, line.FeeHeadID, line.Description, 1, line.Amount, 0, line.Amount FROM @Lines line INNER JOIN @Invoices created ON created.StudentID = line.StudentID;
UPDATE finance.FeeInvoiceBatch SET TotalInvoices = (SELECT COUNT(1) FROM @Invoices), TotalStudents = (SELECT COUNT(DISTINCT StudentID) FROM @Invoices),
    TotalAmount = (SELECT ISNULL(SUM(Amount), 0) FROM @Lines) WHERE FeeInvoiceBatchID = @BatchId;
SELECT @BatchId BatchId, CONCAT(N'BAT-', @BatchId) BatchNumber, N'Initial' Status, (SELECT COUNT(1) FROM @Invoices) InvoicesCreated,
       (SELECT COUNT(1) FROM @Lines) InvoiceLinesCreated, (SELECT ISNULL(SUM(Amount), 0) FROM @Lines) TotalAmountBilled;
""";
        // The batch binds UserId 0 and IsSuperAdmin true, so BillableSql's scope predicate passes
        // for every campus; only the request's campus, grade and section narrow the selection. The
        // dates become midnight DateTime values. The month is trimmed because the already-billed
        // check compares InvoiceMonth text exactly. The final SELECT's column names and order have
        // to match BulkFeeInvoiceGenerationResponse.
        var result = await connection.QuerySingleAsync<BulkFeeInvoiceGenerationResponse>(new CommandDefinition(sql, new
        {
            request.AcademicYearId,
            InvoiceMonth = request.InvoiceMonth.Trim(),
            InvoiceDate = request.InvoiceDate.ToDateTime(TimeOnly.MinValue),
            DueDate = request.DueDate.ToDateTime(TimeOnly.MinValue),
            request.CampusId,
            request.GradeLevelId,
            request.SectionId,
            request.RouteId,
            IncludeTransport = request.IncludeTransportFeeHeads,
            request.CreatedByStaffId,
            UserId = 0L,
            IsSuperAdmin = true
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Nothing billable leaves the transaction uncommitted, so the empty batch is not kept.
        if (result.InvoicesCreated == 0) throw new InvalidOperationException("No students are billable for this month and selection.");
        transaction.Commit();
        return result;
    }

    /// <summary>
    /// Lists each distinct campus, grade and section with an active enrollment in the year, within
    /// the caller's scope. A null section appears with an empty name, and ORDER BY SectionName
    /// sorts by that alias.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeBillingEnrollmentOptionResponse>> GetBillingEnrollmentOptionsAsync(long academicYearId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<FeeBillingEnrollmentOptionResponse>($"""
SELECT DISTINCT enrollment.CampusID, campus.CampusName, enrollment.GradeLevelID, grade.GradeName, enrollment.SectionID, ISNULL(section.SectionName, N'') SectionName
FROM core.StudentEnrollment enrollment
INNER JOIN core.Campus campus ON campus.CampusID = enrollment.CampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = enrollment.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID = enrollment.SectionID
WHERE enrollment.AcademicYearID = @AcademicYearId AND enrollment.Status = N'Active' AND {Scope("enrollment.CampusID")}
ORDER BY campus.CampusName, grade.GradeName, SectionName;
""", new { AcademicYearId = academicYearId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false);
        return rows.ToArray();
    }

    /// <summary>
    /// Counts what GenerateMonthlyInvoicesAsync would produce for the same inputs, without writing
    /// anything. EnrolledStudents counts active, non-deactivated students in the selection,
    /// whatever their structures or earlier billing. BillableStudents counts the distinct students
    /// BillableSql returns, and InvoicesToGenerate repeats that number because generation makes one
    /// invoice per student. Unlike generation, this query binds the caller's own scope.
    /// </summary>
    public async Task<FeeBillingPreviewResponse> GetBillingPreviewAsync(long academicYearId, string invoiceMonth, DateOnly invoiceDate, long? campusId, long? gradeLevelId, long? sectionId, long? routeId, bool includeTransportFeeHeads, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(invoiceMonth)) throw new InvalidOperationException("Invoice month is required.");
        var preview = await QuerySingleOrDefaultAsync<FeeBillingPreviewResponse>($"""
SELECT (SELECT COUNT(DISTINCT enrollment.StudentID) FROM core.StudentEnrollment enrollment
        INNER JOIN core.Student student ON student.StudentID = enrollment.StudentID AND student.IsDeactivated = 0
        WHERE enrollment.AcademicYearID = @AcademicYearId AND enrollment.Status = N'Active'
          AND (@CampusId IS NULL OR enrollment.CampusID = @CampusId) AND (@GradeLevelId IS NULL OR enrollment.GradeLevelID = @GradeLevelId)
          AND (@SectionId IS NULL OR enrollment.SectionID = @SectionId) AND {Scope("enrollment.CampusID")}) EnrolledStudents,
       billable.Students BillableStudents, billable.Students InvoicesToGenerate
FROM (SELECT COUNT(DISTINCT StudentID) Students FROM ({BillableSql}) line) billable;
""", new
        {
            AcademicYearId = academicYearId,
            InvoiceMonth = invoiceMonth.Trim(),
            InvoiceDate = invoiceDate.ToDateTime(TimeOnly.MinValue),
            CampusId = campusId,
            GradeLevelId = gradeLevelId,
            SectionId = sectionId,
            RouteId = routeId,
            IncludeTransport = includeTransportFeeHeads,
            UserId = userId,
            IsSuperAdmin = isSuperAdmin
        }, cancellationToken).ConfigureAwait(false);
        // The outer SELECT reads from an aggregate, which always yields one row, so the result is
        // never null.
        return preview!;
    }

    public async Task<IReadOnlyCollection<FeeInvoiceBatchResponse>> GetInvoiceBatchesAsync(int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<BatchRow>(BatchSelect.Replace("SELECT batch.", "SELECT TOP (@Take) batch.") + "\nORDER BY batch.FeeInvoiceBatchID DESC;",
            new { Take = Math.Clamp(take, 1, 500), UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false);
        return rows.Select(row => row.ToResponse()).ToArray();
    }

    /// <summary>
    /// The appended condition starts with whitespace because GridSelect ends on the scope
    /// predicate. Rows order by campus, grade, then invoice id.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetInvoiceBatchBreakupAsync(long batchId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<InvoiceGridRow>(GridSelect + "  AND invoice.FeeInvoiceBatchID = @BatchId\nORDER BY campus.CampusName, grade.GradeName, invoice.InvoiceID;",
            new { BatchId = batchId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false);
        return rows.Select(row => row.ToResponse()).ToArray();
    }

    /// <summary>
    /// Moves an Initial batch to Printed and posts its unposted, non-cancelled invoices in the same
    /// transaction. It then returns the batch as it reads after the change.
    /// </summary>
    public async Task<FeeInvoiceBatchResponse> MarkInvoiceBatchPrintedAsync(long batchId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // Because the status test sits in the UPDATE's WHERE, the transition happens at most once.
        // A second call, or a call for a missing batch, updates no row and throws.
        if (await connection.ExecuteAsync(new CommandDefinition("UPDATE finance.FeeInvoiceBatch SET Status = N'Printed' WHERE FeeInvoiceBatchID = @BatchId AND Status = N'Initial';",
                new { BatchId = batchId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) == 0)
            throw new InvalidOperationException("Only an Initial invoice batch can be marked as Printed.");
        // Printing finalises the batch, so its open invoices are posted now.
        var invoiceIds = await connection.QueryAsync<long>(new CommandDefinition(
            "SELECT InvoiceID FROM finance.FeeInvoice WHERE FeeInvoiceBatchID = @BatchId AND Status <> N'Cancelled' AND PostedJournalEntryID IS NULL;",
            new { BatchId = batchId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The ids are collected before any posting runs. If any posting throws, nothing commits
        // and the batch stays Initial.
        foreach (var invoiceId in invoiceIds.ToArray())
        {
            await AccountingPosting.PostInvoiceAsync(connection, transaction, invoiceId, cancellationToken).ConfigureAwait(false);
        }
        // The batch is read again with super-admin scope, so the predicate always passes. The
        // UPDATE above matched the row, so QuerySingleAsync finds exactly one.
        var batch = await connection.QuerySingleAsync<BatchRow>(new CommandDefinition(BatchSelect + " AND batch.FeeInvoiceBatchID = @BatchId;",
            new { BatchId = batchId, UserId = 0L, IsSuperAdmin = true }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        transaction.Commit();
        return batch.ToResponse();
    }

    /// <summary>
    /// Deletes an Initial batch with all its invoices and lines, but only while none of its
    /// invoices has a paid amount, a journal posting or an allocation row.
    /// </summary>
    public async Task DeleteInvoiceBatchAsync(long batchId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The batch row stays locked until the transaction ends, so a concurrent print or delete
        // of it waits until this one finishes.
        var state = await connection.QuerySingleOrDefaultAsync<BatchStateRow>(new CommandDefinition("""
SELECT batch.Status,
       (SELECT COUNT(1) FROM finance.FeeInvoice invoice WHERE invoice.FeeInvoiceBatchID = batch.FeeInvoiceBatchID
            AND (invoice.PaidAmount > 0 OR invoice.PostedJournalEntryID IS NOT NULL
                 OR EXISTS (SELECT 1 FROM finance.FeePaymentAllocation allocation WHERE allocation.InvoiceID = invoice.InvoiceID))) UsedInvoices
FROM finance.FeeInvoiceBatch batch WITH (UPDLOCK, HOLDLOCK) WHERE batch.FeeInvoiceBatchID = @BatchId;
""", new { BatchId = batchId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Invoice batch was not found.");
        if (state.Status != "Initial") throw new InvalidOperationException("Only an Initial invoice batch can be deleted.");
        if (state.UsedInvoices > 0) throw new InvalidOperationException("The batch has invoices with payments or postings and cannot be deleted.");
        // Lines go first, then invoices, then the batch, so each row is removed before the row it
        // points to.
        await connection.ExecuteAsync(new CommandDefinition("""
DELETE line FROM finance.FeeInvoiceLine line INNER JOIN finance.FeeInvoice invoice ON invoice.InvoiceID = line.InvoiceID WHERE invoice.FeeInvoiceBatchID = @BatchId;
DELETE FROM finance.FeeInvoice WHERE FeeInvoiceBatchID = @BatchId;
DELETE FROM finance.FeeInvoiceBatch WHERE FeeInvoiceBatchID = @BatchId;
""", new { BatchId = batchId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        transaction.Commit();
    }

    /// <summary>
    /// Returns one row per student who owes money, shown under the student's current campus, grade
    /// and section. The largest outstanding amount comes first, then the oldest due date. Cancelled
    /// and Bad Debt invoices are left out of every sum, and Take is clamped to 1..1000.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeStudentDueSummaryResponse>> GetDueSummariesAsync(long? campusId, long? gradeLevelId, long? sectionId, string? search, decimal minOutstanding, int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // HAVING also demands a positive total, so a minOutstanding of 0 or less still drops
        // students who owe nothing. OldestDueDate and OpenInvoiceCount look only at invoices with
        // a positive balance, so balances of 500 and 0 give one open invoice. TotalInvoiced is
        // total less discount.
        var rows = await QueryAsync<DueSummaryRow>($"""
SELECT TOP (@Take) student.StudentID, {StudentName} StudentName, campus.CampusName, grade.GradeName, section.SectionName,
       SUM(invoice.TotalAmount - invoice.DiscountAmount) TotalInvoiced, SUM(invoice.PaidAmount) TotalPaid, SUM(invoice.BalanceAmount) OutstandingAmount,
       MIN(CASE WHEN invoice.BalanceAmount > 0 THEN invoice.DueDate END) OldestDueDate,
       SUM(CASE WHEN invoice.BalanceAmount > 0 THEN 1 ELSE 0 END) OpenInvoiceCount
FROM finance.FeeInvoice invoice
INNER JOIN core.Student student ON student.StudentID = invoice.StudentID INNER JOIN core.Person person ON person.PersonID = student.PersonID
LEFT JOIN core.Campus campus ON campus.CampusID = student.CurrentCampusID LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = student.CurrentGradeLevelID
LEFT JOIN core.Section section ON section.SectionID = student.CurrentSectionID
WHERE invoice.Status NOT IN (N'Cancelled', N'Bad Debt') AND {Scope("student.CurrentCampusID")}
  AND (@CampusId IS NULL OR student.CurrentCampusID = @CampusId) AND (@GradeLevelId IS NULL OR student.CurrentGradeLevelID = @GradeLevelId)
  AND (@SectionId IS NULL OR student.CurrentSectionID = @SectionId)
  AND (@Search IS NULL OR student.StudentCode LIKE CONCAT(N'%', @Search, N'%') OR CONCAT(person.FirstName, N' ', person.LastName) LIKE CONCAT(N'%', @Search, N'%'))
GROUP BY student.StudentID, person.FirstName, person.LastName, campus.CampusName, grade.GradeName, section.SectionName
HAVING SUM(invoice.BalanceAmount) > 0 AND SUM(invoice.BalanceAmount) >= @MinOutstanding
ORDER BY OutstandingAmount DESC, OldestDueDate;
""", new
        {
            CampusId = campusId,
            GradeLevelId = gradeLevelId,
            SectionId = sectionId,
            Search = Clean(search),
            MinOutstanding = minOutstanding,
            Take = Math.Clamp(take, 1, 1000),
            UserId = userId,
            IsSuperAdmin = isSuperAdmin
        }, cancellationToken).ConfigureAwait(false);
        // The nullable DateTime becomes a DateOnly, and null stays null.
        return rows.Select(row => new FeeStudentDueSummaryResponse(row.StudentId, row.StudentName, row.CampusName, row.GradeName, row.SectionName,
            row.TotalInvoiced, row.TotalPaid, row.OutstandingAmount, row.OldestDueDate is null ? null : DateOnly.FromDateTime(row.OldestDueDate.Value), row.OpenInvoiceCount)).ToArray();
    }

    /// <summary>
    /// Totals Posted receipts by day and by payment mode over a date range, within the caller's
    /// scope. Campus comes from the student's current campus, not from the invoice.
    /// </summary>
    public async Task<FeeCollectionSummaryResponse> GetCollectionSummaryAsync(FeeCollectionSummaryRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // The end date is inclusive. The query reads PaidOn earlier than midnight after ToDate, so
        // a FromDate equal to ToDate covers that whole day.
        if (request.ToDate < request.FromDate) throw new InvalidOperationException("Collection end date cannot be earlier than its start date.");
        // Only receipts still Posted count, so a reversed receipt drops out of the totals.
        var rows = (await QueryAsync<CollectionDayRow>($"""
SELECT CAST(payment.PaidOn AS date) CollectionDate, UPPER(payment.PaymentMode) PaymentMode, SUM(payment.TotalPaid) TotalCollected, COUNT(1) ReceiptCount
FROM finance.FeePayment payment INNER JOIN core.Student student ON student.StudentID = payment.StudentID
WHERE payment.PaymentStatus = N'Posted' AND payment.PaidOn >= @FromDate AND payment.PaidOn < @ToDateExclusive
  AND (@CampusId IS NULL OR student.CurrentCampusID = @CampusId) AND (@PaymentMode IS NULL OR payment.PaymentMode = @PaymentMode)
  AND {Scope("student.CurrentCampusID")}
GROUP BY CAST(payment.PaidOn AS date), UPPER(payment.PaymentMode);
""", new
        {
            FromDate = request.FromDate.ToDateTime(TimeOnly.MinValue),
            ToDateExclusive = request.ToDate.AddDays(1).ToDateTime(TimeOnly.MinValue),
            request.CampusId,
            PaymentMode = Clean(request.PaymentMode),
            UserId = userId,
            IsSuperAdmin = isSuperAdmin
        }, cancellationToken).ConfigureAwait(false)).ToArray();
        // The SQL upper-cases PaymentMode, so "Cash" and "cash" both land under CASH. A mode other
        // than the four named ones counts in the overall totals but in no mode field.
        decimal Mode(string mode) => rows.Where(row => row.PaymentMode == mode).Sum(row => row.TotalCollected);
        // The SQL returns one row per date and mode; this regroups them by date alone, summing
        // amounts and receipt counts, earliest date first.
        var daily = rows.GroupBy(row => row.CollectionDate.Date).OrderBy(group => group.Key)
            .Select(group => new FeeCollectionDailyRowResponse(DateOnly.FromDateTime(group.Key), group.Sum(row => row.TotalCollected), group.Sum(row => row.ReceiptCount))).ToArray();
        return new FeeCollectionSummaryResponse(rows.Sum(row => row.TotalCollected), rows.Sum(row => row.ReceiptCount),
            Mode("CASH"), Mode("BANK TRANSFER"), Mode("CHEQUE"), Mode("ONLINE"), daily);
    }

    /// <summary>
    /// Only the name is checked. It is trimmed, and IsActive is stored as sent.
    /// </summary>
    public async Task<FinanceEntityCreatedResponse> CreateExpenseCategoryAsync(CreateExpenseCategoryRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.CategoryName)) throw new InvalidOperationException("Category name is required.");
        var id = await QuerySingleOrDefaultAsync<long>("""
INSERT INTO finance.ExpenseCategory (CategoryName, IsActive) OUTPUT INSERTED.ExpenseCategoryID VALUES (@CategoryName, @IsActive);
""", new { CategoryName = request.CategoryName.Trim(), request.IsActive }, cancellationToken).ConfigureAwait(false);
        return new FinanceEntityCreatedResponse(id, "ExpenseCategory");
    }

    /// <summary>
    /// No field checks run here. PaymentMode is trimmed when present, and ExpenseDate becomes a
    /// midnight DateTime.
    /// </summary>
    public async Task<FinanceEntityCreatedResponse> CreateExpenseTransactionAsync(CreateExpenseTransactionRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The expense and its posting commit together, as on final approval of an expense request.
        var expenseId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ExpenseTransaction (ExpenseDate, ExpenseCategoryID, CampusID, VendorName, Amount, PaymentMode, ReferenceNumber, Description, CreatedByStaffID)
OUTPUT INSERTED.ExpenseID
VALUES (@ExpenseDate, @ExpenseCategoryId, @CampusId, @VendorName, @Amount, @PaymentMode, @ReferenceNumber, @Description, @CreatedByStaffId);
""", new
        {
            ExpenseDate = request.ExpenseDate.ToDateTime(TimeOnly.MinValue),
            request.ExpenseCategoryId,
            request.CampusId,
            request.VendorName,
            request.Amount,
            PaymentMode = request.PaymentMode?.Trim(),
            request.ReferenceNumber,
            request.Description,
            request.CreatedByStaffId
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        await AccountingPosting.PostExpenseAsync(connection, transaction, expenseId, cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        return new FinanceEntityCreatedResponse(expenseId, "ExpenseTransaction");
    }

    /// <summary>
    /// Resolves @FeeHeadId by code, adding the head when the code is new and refreshing its name
    /// and category otherwise.
    /// </summary>
    private const string FeeHeadSql = """
DECLARE @FeeHeadId BIGINT = (SELECT FeeHeadID FROM finance.FeeHead WHERE FeeHeadCode = @FeeHeadCode);
IF @FeeHeadId IS NULL
BEGIN
    INSERT INTO finance.FeeHead (FeeHeadCode, FeeHeadName, Category) VALUES (@FeeHeadCode, @FeeHeadName, @Category);
    SET @FeeHeadId = SCOPE_IDENTITY();
END
ELSE UPDATE finance.FeeHead SET FeeHeadName = @FeeHeadName, Category = @Category WHERE FeeHeadID = @FeeHeadId;

""";

    /// <summary>
    /// Binds every column for the structure insert and update. Fee head code, name and Frequency
    /// are trimmed and, after ValidateStructure, never blank; a null Category stays null. The
    /// defaults of user 0 and super admin serve the create path, whose insert has no scope
    /// predicate, while the update passes the caller's values for its Scope check.
    /// </summary>
    private static object StructureParameters(long feeStructureId, CreateFeeStructureRequest request, long userId = 0, bool isSuperAdmin = true) => new
    {
        FeeStructureId = feeStructureId,
        request.AcademicYearId,
        request.CampusId,
        request.GradeLevelId,
        request.SectionId,
        request.RouteId,
        FeeHeadCode = request.FeeHeadCode.Trim(),
        FeeHeadName = request.FeeHeadName.Trim(),
        Category = request.Category?.Trim(),
        request.Amount,
        Frequency = request.Frequency.Trim(),
        EffectiveFrom = request.EffectiveFrom.ToDateTime(TimeOnly.MinValue),
        EffectiveTo = request.EffectiveTo?.ToDateTime(TimeOnly.MinValue),
        request.IsActive,
        UserId = userId,
        IsSuperAdmin = isSuperAdmin
    };

    /// <summary>
    /// A null EffectiveTo passes, because the lifted comparison with null is false, so open-ended
    /// structures are allowed. Equal from and to dates pass too.
    /// </summary>
    private static void ValidateStructure(CreateFeeStructureRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.FeeHeadCode) || string.IsNullOrWhiteSpace(request.FeeHeadName))
            throw new InvalidOperationException("Fee head code and name are required.");
        if (string.IsNullOrWhiteSpace(request.Frequency)) throw new InvalidOperationException("Frequency is required.");
        if (request.Amount <= 0) throw new InvalidOperationException("Fee amount must be greater than zero.");
        if (request.EffectiveTo < request.EffectiveFrom) throw new InvalidOperationException("Effective to cannot be earlier than effective from.");
    }

    /// <summary>
    /// Used by both receipt paths. SetInvoiceStatusAsync checks the mode itself, because its amount
    /// comes from the invoice.
    /// </summary>
    private static void ValidatePayment(decimal totalPaid, string? paymentMode)
    {
        if (totalPaid <= 0) throw new InvalidOperationException("Amount paid must be greater than zero.");
        if (string.IsNullOrWhiteSpace(paymentMode)) throw new InvalidOperationException("Payment mode is required.");
    }

    /// <summary>
    /// Super admins skip the query. Anyone else needs an active access row for exactly this campus,
    /// or the InvalidOperationException stops the write before its statement runs.
    /// </summary>
    private static async Task EnsureCampusAccessAsync(IDbConnection connection, IDbTransaction transaction, long userId, bool isSuperAdmin, long campusId, CancellationToken cancellationToken)
    {
        if (isSuperAdmin) return;
        if (await connection.ExecuteScalarAsync<int>(new CommandDefinition("SELECT COUNT(1) FROM security.UserCampusAccess WHERE UserID = @UserId AND CampusID = @CampusId AND IsActive = 1;",
                new { UserId = userId, CampusId = campusId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) == 0)
            throw new InvalidOperationException("You do not have access to this campus.");
    }

    /// <summary>
    /// Inserts a Recorded receipt numbered RCPT-&lt;id&gt;; posting later marks it Posted.
    /// </summary>
    private static async Task<long> InsertPaymentAsync(IDbConnection connection, IDbTransaction transaction, long studentId, long? payerParentId, DateTime paidOn,
        string paymentMode, string? referenceNumber, decimal totalPaid, string? notes, CancellationToken cancellationToken)
    {
        // The receipt first gets a random RCPT-<guid> number, replaced by RCPT-<id> in the same
        // batch once SCOPE_IDENTITY is known. Blank reference and notes are stored as null, and a
        // missing student raises error 51000.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
IF NOT EXISTS (SELECT 1 FROM core.Student WHERE StudentID = @StudentId) THROW 51000, 'Student was not found.', 1;
DECLARE @PaymentId BIGINT;
INSERT INTO finance.FeePayment (ReceiptNumber, StudentID, PayerParentID, PaidOn, PaymentMode, ReferenceNumber, TotalPaid, Notes, PaymentStatus)
VALUES (CONCAT(N'RCPT-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @StudentId, @PayerParentId, @PaidOn, @PaymentMode, @ReferenceNumber, @TotalPaid, @Notes, N'Recorded');
SET @PaymentId = SCOPE_IDENTITY();
UPDATE finance.FeePayment SET ReceiptNumber = CONCAT(N'RCPT-', @PaymentId) WHERE PaymentID = @PaymentId;
SELECT @PaymentId;
""", new
        {
            StudentId = studentId,
            PayerParentId = payerParentId,
            PaidOn = paidOn,
            PaymentMode = paymentMode.Trim(),
            ReferenceNumber = Clean(referenceNumber),
            TotalPaid = totalPaid,
            Notes = Clean(notes)
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Applies an amount to one open invoice of the student, no more than its balance, and moves
    /// the invoice to Partially Paid or Paid.
    /// </summary>
    private static async Task ApplyAllocationAsync(IDbConnection connection, IDbTransaction transaction, long paymentId, long studentId,
        CreateFeePaymentAllocationRequest allocation, CancellationToken cancellationToken)
    {
        // The CASE in SET reads PaidAmount as it was before the update, so adding @AmountApplied
        // there gives the new total. With total 1000, discount 100 and 500 paid, applying 400
        // reaches 900 and marks the invoice Paid, while applying 300 leaves it Partially Paid. The
        // WHERE refuses another student's invoice, a closed invoice, a non-positive amount and an
        // amount above the balance.
        var updated = await connection.ExecuteAsync(new CommandDefinition("""
UPDATE finance.FeeInvoice
SET PaidAmount = PaidAmount + @AmountApplied,
    Status = CASE WHEN PaidAmount + @AmountApplied >= TotalAmount - DiscountAmount THEN N'Paid' ELSE N'Partially Paid' END
WHERE InvoiceID = @InvoiceId AND StudentID = @StudentId AND Status IN (N'Open', N'Partially Paid') AND @AmountApplied > 0 AND @AmountApplied <= BalanceAmount;
IF @@ROWCOUNT = 1
    INSERT INTO finance.FeePaymentAllocation (PaymentID, InvoiceID, InvoiceLineID, AmountApplied) VALUES (@PaymentId, @InvoiceId, @InvoiceLineId, @AmountApplied);
""", new { PaymentId = paymentId, StudentId = studentId, allocation.InvoiceId, allocation.InvoiceLineId, allocation.AmountApplied },
            transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The count covers both statements, and the insert runs only after a matched update, so
        // zero means nothing was applied and no allocation row was written.
        if (updated == 0)
            throw new InvalidOperationException($"Invoice {allocation.InvoiceId} is not an open invoice of this student with at least {allocation.AmountApplied:N2} outstanding.");
    }

    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// The row shapes below are filled by Dapper by column position and name; dates come back as
    /// DateTime and become DateOnly in the responses.
    /// </summary>
    private sealed record InvoiceGridRow(long InvoiceId, string InvoiceNumber, long StudentId, string StudentName, long? BatchId, string? BatchNumber,
        long CampusId, string CampusName, long GradeLevelId, string GradeName, long? SectionId, string? SectionName, long? ParentId,
        decimal TotalAmount, decimal PaidAmount, decimal OutstandingAmount, string Status, DateTime DueDate)
    {
        /// <summary>
        /// DueDate loses its time part; every other field passes through in order.
        /// </summary>
        public FeeInvoiceGridRowResponse ToResponse() => new(InvoiceId, InvoiceNumber, StudentId, StudentName, BatchId, BatchNumber, CampusId, CampusName,
            GradeLevelId, GradeName, SectionId, SectionName, ParentId, TotalAmount, PaidAmount, OutstandingAmount, Status, DateOnly.FromDateTime(DueDate));
    }

    /// <summary>
    /// Matches BatchSelect's thirteen columns in order. InvoiceDate and DueDate become DateOnly,
    /// while CreatedAt keeps its time.
    /// </summary>
    private sealed record BatchRow(long BatchId, string BatchNumber, string Status, int TotalInvoices, decimal TotalAmount, int TotalStudents,
        string? InvoiceMonth, string? CampusName, string? GradeName, string? SectionName, DateTime InvoiceDate, DateTime DueDate, DateTime CreatedAt)
    {
        public FeeInvoiceBatchResponse ToResponse() => new(BatchId, BatchNumber, Status, TotalInvoices, TotalAmount, TotalStudents, InvoiceMonth,
            CampusName, GradeName, SectionName, DateOnly.FromDateTime(InvoiceDate), DateOnly.FromDateTime(DueDate), CreatedAt);
    }

    /// <summary>
    /// Filled by column name from the locked invoice reads in SetInvoiceStatusAsync and
    /// WriteOffInvoiceAsBadDebtAsync. A non-null PostedJournalEntryId is what blocks cancelling.
    /// </summary>
    private sealed class InvoiceStateRow
    {
        public long InvoiceId { get; init; }
        public string InvoiceNumber { get; init; } = string.Empty;
        public long StudentId { get; init; }
        public string Status { get; init; } = string.Empty;
        public decimal PaidAmount { get; init; }
        public decimal BalanceAmount { get; init; }
        public long? PostedJournalEntryId { get; init; }
    }

    /// <summary>
    /// An invoice id and balance, read under update lock for automatic allocation.
    /// </summary>
    private sealed record OpenInvoiceRow(long InvoiceId, decimal BalanceAmount);
    /// <summary>
    /// UsedInvoices counts the invoices whose payments, postings or allocations block deleting the
    /// batch.
    /// </summary>
    private sealed record BatchStateRow(string Status, int UsedInvoices);
    /// <summary>
    /// OldestDueDate is nullable because its MIN only covers invoices with a positive balance.
    /// </summary>
    private sealed record DueSummaryRow(long StudentId, string StudentName, string? CampusName, string? GradeName, string? SectionName,
        decimal TotalInvoiced, decimal TotalPaid, decimal OutstandingAmount, DateTime? OldestDueDate, int OpenInvoiceCount);
    /// <summary>
    /// One row per calendar date and upper-cased payment mode.
    /// </summary>
    private sealed record CollectionDayRow(DateTime CollectionDate, string PaymentMode, decimal TotalCollected, int ReceiptCount);
}
