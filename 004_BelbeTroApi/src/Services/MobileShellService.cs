/*
 * Builds the mobile app's screen payloads for a signed-in user from SQL queries run through
 * Dapper, plus an unread notice count fetched from the engagement client. Every public method
 * first reads the numeric user id from the claims. Most then check roles, open their own
 * connection and run queries that join the user's person record to parent, staff or student rows,
 * then reshape those rows into response records. The parent fee and attendance screens share one
 * child-selection step: use a requested linked child, let admins fall back to any active student,
 * or default to the first linked child. Private helpers hold the role checks, claim parsing, month
 * bounds, persona choice and route mapping, and private records receive the raw query rows.
 */
using System.Data;
using System.Security.Claims;
using System.Text.Json;
using Dapper;
using BelbeTro.Communication.Application;
using BelbeTro.Shared.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Api.Services;

/// <summary>
/// Holds no state besides its two injected dependencies. Each query result is buffered into an
/// array before the method's connection is disposed at the end of its using scope.
/// </summary>
public sealed class MobileShellService : IMobileShellService
{
    /// <summary>
    /// Used only to open a fresh connection inside each database-reading method; no connection is
    /// kept between calls.
    /// </summary>
    private readonly IBelbeTroDbConnectionFactory connectionFactory;
    /// <summary>
    /// Supplies the unread notice count that the me, teacher-today and parent-home payloads carry.
    /// It is called before the connection is opened, so no connection is held during that call.
    /// </summary>
    private readonly IEngagementClient engagementClient;

    /// <summary>
    /// Only stores the dependencies; nothing is validated or called here.
    /// </summary>
    public MobileShellService(
        IBelbeTroDbConnectionFactory connectionFactory,
        IEngagementClient engagementClient)
    {
        this.connectionFactory = connectionFactory;
        this.engagementClient = engagementClient;
    }

    public async Task<MobileMeResponse> GetMeAsync(ClaimsPrincipal user, CancellationToken cancellationToken)
    {
        // Runs before any other work, so a missing or non-numeric id fails with
        // UnauthorizedAccessException before the engagement client or the database is touched.
        var userId = RequireUserId(user);
        // Blank role values are dropped and duplicates are merged case-insensitively, keeping the
        // first spelling: claims "Teacher", "teacher" and " " give the single entry "Teacher".
        // ResolvePrimaryPersona and the response both use this array.
        var roles = user.FindAll(ClaimTypes.Role)
            .Select(claim => claim.Value)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Only SuperAdmin and Admin count here, although ResolvePrimaryPersona also treats
        // Principal as the Admin persona.
        var isAdmin = user.IsInRole("SuperAdmin") || user.IsInRole("Admin");
        var unread = await engagementClient.GetUnreadNoticeCountAsync(userId, isAdmin, cancellationToken).ConfigureAwait(false);

        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        const string profileSql = """
            SELECT u.UserID, u.Username,
                   LTRIM(RTRIM(CONCAT(COALESCE(p.FirstName, N''), N' ', COALESCE(p.LastName, N'')))) DisplayName,
                   p.PersonID
            FROM security.AppUser u
            LEFT JOIN core.Person p ON p.PersonID = u.PersonID
            WHERE u.UserID = @UserId;
            """;

        // A user id with no security.AppUser row throws instead of returning an empty profile.
        // Because CONCAT never yields NULL and the names are coalesced, DisplayName comes back as
        // an empty string rather than null when the person has no names or no person row exists.
        var profile = await connection.QuerySingleOrDefaultAsync<UserProfileRow>(
            new CommandDefinition(profileSql, new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The signed-in user profile was not found.");

        const string childrenSql = """
            SELECT child.StudentID, child.StudentCode,
                   LTRIM(RTRIM(CONCAT(COALESCE(person.FirstName, N''), N' ', COALESCE(person.LastName, N'')))) StudentName,
                   child.CurrentCampusID CampusId, campus.CampusName,
                   child.CurrentGradeLevelID GradeLevelId, grade.GradeName,
                   child.CurrentSectionID SectionId, section.SectionName,
                   CAST(CASE WHEN link.IsPrimaryGuardian = 1 THEN 1 ELSE 0 END AS bit) IsPrimaryGuardian
            FROM core.Parent parent
            JOIN core.ParentStudent link ON link.ParentID = parent.ParentID AND link.IsActive = 1
            JOIN core.Student child ON child.StudentID = link.StudentID AND child.IsDeactivated = 0
            JOIN core.Person person ON person.PersonID = child.PersonID
            LEFT JOIN core.Campus campus ON campus.CampusID = child.CurrentCampusID
            LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = child.CurrentGradeLevelID
            LEFT JOIN core.Section section ON section.SectionID = child.CurrentSectionID
            WHERE parent.PersonID = @PersonId AND parent.IsActive = 1
            ORDER BY link.IsPrimaryGuardian DESC, link.GuardianPriority, child.StudentID;
            """;

        // When profile.PersonId is null, the WHERE comparison with NULL matches no rows, so
        // children is empty; the teacher and student queries below behave the same way. Only
        // active parents, active links and non-deactivated students appear, with primary-guardian
        // links first, then by GuardianPriority, then by StudentID.
        var children = (await connection.QueryAsync<MobileChildSummaryResponse>(
            new CommandDefinition(childrenSql, new { PersonId = profile.PersonId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        const string teacherSql = """
            SELECT TOP (1) staff.StaffID, staff.CampusID CampusId, campus.CampusName,
                   (SELECT COUNT(DISTINCT CONCAT(assignment.GradeLevelID, N':', COALESCE(assignment.SectionID, 0)))
                    FROM academic.SubjectTeacherAssignment assignment
                    WHERE assignment.StaffID = staff.StaffID
                      AND (assignment.ToDate IS NULL OR assignment.ToDate >= CONVERT(date, SYSUTCDATETIME()))) AssignedClassCount
            FROM core.Staff staff
            LEFT JOIN core.Campus campus ON campus.CampusID = staff.CampusID
            WHERE staff.PersonID = @PersonId AND staff.IsActive = 1
            ORDER BY staff.StaffID;
            """;

        // TOP (1) with ORDER BY StaffID takes the lowest active staff row, so QuerySingleOrDefault
        // never sees two rows. AssignedClassCount counts distinct grade:section pairs with a
        // missing section read as 0. For example, two subjects in grade 5 section 12 plus one
        // assignment in grade 5 with no section give "5:12" and "5:0", which is 2. Assignments
        // whose ToDate is before today's UTC date are excluded.
        var teacher = await connection.QuerySingleOrDefaultAsync<TeacherContextRow>(
            new CommandDefinition(teacherSql, new { PersonId = profile.PersonId }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        const string studentSql = """
            SELECT TOP (1) student.StudentID, student.StudentCode,
                   student.CurrentCampusID CampusId, campus.CampusName,
                   student.CurrentGradeLevelID GradeLevelId, grade.GradeName,
                   student.CurrentSectionID SectionId, section.SectionName
            FROM core.Student student
            LEFT JOIN core.Campus campus ON campus.CampusID = student.CurrentCampusID
            LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = student.CurrentGradeLevelID
            LEFT JOIN core.Section section ON section.SectionID = student.CurrentSectionID
            WHERE student.PersonID = @PersonId AND student.IsDeactivated = 0
            ORDER BY student.StudentID;
            """;

        // Maps straight into the response record, so its column aliases must match that record.
        // TOP (1) picks the lowest StudentID when the person has several active student rows.
        var student = await connection.QuerySingleOrDefaultAsync<MobileStudentContextResponse>(
            new CommandDefinition(studentSql, new { PersonId = profile.PersonId }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The three flags let database links decide the persona when the role claims do not, for
        // example a user with no Teacher role who still has an active staff row.
        var persona = ResolvePrimaryPersona(roles, teacher is not null, children.Length > 0, student is not null);

        // Falls back to the username when the assembled name is empty. A user with no first or
        // last name therefore shows the username.
        return new MobileMeResponse(
            profile.UserId,
            profile.Username,
            string.IsNullOrWhiteSpace(profile.DisplayName) ? profile.Username : profile.DisplayName.Trim(),
            persona,
            HomeRouteFor(persona),
            roles,
            unread,
            children,
            teacher is null ? null : new MobileTeacherContextResponse(
                teacher.StaffId,
                teacher.CampusId,
                teacher.CampusName,
                teacher.AssignedClassCount),
            student);
    }

    public async Task<MobileTeacherTodayResponse> GetTeacherTodayAsync(
        ClaimsPrincipal user,
        CancellationToken cancellationToken)
    {
        // Admins pass this check too. They only get cards if they also have an active staff row,
        // because the classes query joins through core.Staff.
        var userId = RequireUserId(user);
        var isTeacher = user.IsInRole("Teacher") || user.IsInRole("Admin") || user.IsInRole("SuperAdmin");
        if (!isTeacher)
        {
            throw new UnauthorizedAccessException("Teacher today is only available to teachers and admins.");
        }

        // Today is the UTC calendar date. It is passed to SQL as a midnight DateTime for both the
        // assignment end-date filter and the attendance-session match.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // The admin flag sent with the user id uses the same SuperAdmin or Admin test as
        // GetMeAsync.
        var unread = await engagementClient.GetUnreadNoticeCountAsync(
            userId,
            user.IsInRole("SuperAdmin") || user.IsInRole("Admin"),
            cancellationToken).ConfigureAwait(false);

        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        const string classesSql = """
            SELECT campus.CampusID, campus.CampusName, grade.GradeLevelID, grade.GradeName,
                   section.SectionID, section.SectionName, MIN(subject.SubjectName) SubjectName,
                   (SELECT COUNT(1) FROM core.Student student
                    WHERE student.CurrentSectionID = section.SectionID AND student.IsDeactivated = 0) StudentCount,
                   CAST(CASE WHEN EXISTS (
                        SELECT 1 FROM attendance.AttendanceSession session
                        WHERE session.CampusID = campus.CampusID
                          AND session.AttendanceDate = @Today
                          AND session.AttendanceType = N'Section'
                          AND session.Remarks = CONCAT(N'SECTION:', section.SectionID)) THEN 1 ELSE 0 END AS bit) AttendanceMarkedToday
            FROM security.AppUser u
            JOIN core.Staff staff ON staff.PersonID = u.PersonID AND staff.IsActive = 1
            JOIN academic.SubjectTeacherAssignment assignment ON assignment.StaffID = staff.StaffID
              AND assignment.SectionID IS NOT NULL
              AND (assignment.ToDate IS NULL OR assignment.ToDate >= @Today)
            JOIN core.GradeLevel grade ON grade.GradeLevelID = assignment.GradeLevelID
            JOIN core.Section section ON section.SectionID = assignment.SectionID
            JOIN core.Campus campus ON campus.CampusID = COALESCE(assignment.CampusID, section.CampusID, staff.CampusID)
            LEFT JOIN academic.Subject subject ON subject.SubjectID = assignment.SubjectID
            WHERE u.UserID = @UserId
            GROUP BY campus.CampusID, campus.CampusName, grade.GradeLevelID, grade.GradeName,
                     section.SectionID, section.SectionName
            ORDER BY campus.CampusName, grade.GradeName, section.SectionName;
            """;

        // Rows are grouped per campus, grade and section, so several subject assignments in one
        // section become one card, and SubjectName is the alphabetically lowest subject. Only
        // assignments with a section are used. The campus comes from the assignment, else the
        // section, else the staff row. Attendance counts as marked when that campus has a
        // Section-type session today whose Remarks read SECTION: followed by the section id; for
        // section 42 that is SECTION:42.
        var classes = (await connection.QueryAsync<TeacherClassRow>(
            new CommandDefinition(classesSql, new { UserId = userId, Today = today.ToDateTime(TimeOnly.MinValue) }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        const string pendingExamsSql = """
            SELECT COUNT(1)
            FROM academic.Exam exam
            JOIN core.Staff staff ON staff.StaffID = exam.TeacherStaffID AND staff.IsActive = 1
            JOIN security.AppUser u ON u.PersonID = staff.PersonID
            WHERE u.UserID = @UserId
              AND exam.IsPublished = 1
              AND EXISTS (
                    SELECT 1 FROM academic.ExamMark mark
                    WHERE mark.ExamID = exam.ExamID AND mark.WorkflowStatus = N'Draft');
            """;

        // Counts published exams owned by the user's active staff rows that still have at least
        // one mark in Draft status. An exam with ten draft marks counts once.
        var pendingGradebook = await connection.ExecuteScalarAsync<int>(
            new CommandDefinition(pendingExamsSql, new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // A one-to-one reshape of each grouped row; no filtering happens here.
        var cards = classes.Select(row => new MobileTeacherClassCardResponse(
            row.CampusId,
            row.CampusName,
            row.GradeLevelId,
            row.GradeName,
            row.SectionId,
            row.SectionName,
            row.SubjectName,
            row.AttendanceMarkedToday,
            row.StudentCount)).ToArray();

        // The second value is the number of cards without attendance today: three cards with one
        // marked gives 2.
        return new MobileTeacherTodayResponse(
            today,
            cards.Count(card => !card.AttendanceMarkedToday),
            pendingGradebook,
            unread,
            cards);
    }

    public async Task<MobileParentHomeResponse> GetParentHomeAsync(
        ClaimsPrincipal user,
        CancellationToken cancellationToken)
    {
        var userId = RequireUserId(user);
        // Same roles as EnsureParentOrAdmin, but it throws its own message instead of calling that
        // helper.
        var isParent = user.IsInRole("Parent") || user.IsInRole("Admin") || user.IsInRole("SuperAdmin");
        if (!isParent)
        {
            throw new UnauthorizedAccessException("Parent home is only available to parents and admins.");
        }

        var unread = await engagementClient.GetUnreadNoticeCountAsync(
            userId,
            user.IsInRole("SuperAdmin") || user.IsInRole("Admin"),
            cancellationToken).ConfigureAwait(false);

        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        // Matched against session dates to pick today's attendance status for each child.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        const string childrenSql = """
            SELECT child.StudentID, child.StudentCode,
                   LTRIM(RTRIM(CONCAT(COALESCE(person.FirstName, N''), N' ', COALESCE(person.LastName, N'')))) StudentName,
                   campus.CampusName, grade.GradeName, section.SectionName,
                   (SELECT TOP (1) attendance.Status
                    FROM attendance.StudentAttendance attendance
                    JOIN attendance.AttendanceSession session ON session.AttendanceSessionID = attendance.AttendanceSessionID
                    WHERE attendance.StudentID = child.StudentID AND session.AttendanceDate = @Today
                    ORDER BY attendance.StudentAttendanceID DESC) AttendanceToday,
                   COALESCE((
                        SELECT SUM(invoice.BalanceAmount)
                        FROM finance.FeeInvoice invoice
                        WHERE invoice.StudentID = child.StudentID
                          AND invoice.BalanceAmount > 0
                          AND invoice.Status NOT IN (N'Cancelled', N'Bad Debt')), 0) OutstandingFees,
                   (SELECT COUNT(1)
                    FROM finance.FeeInvoice invoice
                    WHERE invoice.StudentID = child.StudentID
                      AND invoice.BalanceAmount > 0
                      AND invoice.Status NOT IN (N'Cancelled', N'Bad Debt')) OpenInvoiceCount
            FROM security.AppUser u
            JOIN core.Parent parent ON parent.PersonID = u.PersonID AND parent.IsActive = 1
            JOIN core.ParentStudent link ON link.ParentID = parent.ParentID AND link.IsActive = 1
            JOIN core.Student child ON child.StudentID = link.StudentID AND child.IsDeactivated = 0
            JOIN core.Person person ON person.PersonID = child.PersonID
            LEFT JOIN core.Campus campus ON campus.CampusID = child.CurrentCampusID
            LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = child.CurrentGradeLevelID
            LEFT JOIN core.Section section ON section.SectionID = child.CurrentSectionID
            WHERE u.UserID = @UserId
            ORDER BY link.IsPrimaryGuardian DESC, link.GuardianPriority, child.StudentID;
            """;

        // AttendanceToday is the status on the highest StudentAttendanceID among today's sessions,
        // or null when none exists. Fees skip zero balances and Cancelled or Bad Debt invoices:
        // balances 100, 0, 30 and a Bad Debt 50 give OutstandingFees 130 and OpenInvoiceCount 2.
        // COALESCE turns no matching invoices into 0 rather than NULL. Admins without a parent row
        // for their person get no children, because the query joins through core.Parent.
        var children = (await connection.QueryAsync<ParentChildRow>(
            new CommandDefinition(childrenSql, new { UserId = userId, Today = today.ToDateTime(TimeOnly.MinValue) }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        const string threadsSql = """
            SELECT COUNT(DISTINCT thread.ThreadID)
            FROM communication.ParentTeacherThread thread
            JOIN core.Parent parent ON parent.ParentID = thread.ParentID AND parent.IsActive = 1
            JOIN security.AppUser u ON u.PersonID = parent.PersonID
            WHERE u.UserID = @UserId
              AND EXISTS (SELECT 1 FROM communication.ParentTeacherMessage message WHERE message.ThreadID = thread.ThreadID);
            """;

        // Counts distinct threads of the user's active parent rows that have at least one message;
        // threads with no messages are left out.
        var teacherThreads = await connection.ExecuteScalarAsync<int>(
            new CommandDefinition(threadsSql, new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Carries each child row into a card field by field, keeping the guardian ordering from
        // SQL.
        var cards = children.Select(row => new MobileParentChildCardResponse(
            row.StudentId,
            row.StudentCode,
            row.StudentName,
            row.CampusName,
            row.GradeName,
            row.SectionName,
            row.AttendanceToday,
            row.OutstandingFees,
            row.OpenInvoiceCount)).ToArray();

        // The engagement client's unread count, the thread count and the child cards make up the
        // whole home payload.
        return new MobileParentHomeResponse(unread, teacherThreads, cards);
    }

    public async Task<MobileParentFeesResponse> GetParentFeesAsync(
        ClaimsPrincipal user,
        long? studentId,
        CancellationToken cancellationToken)
    {
        var userId = RequireUserId(user);
        // The role check runs after the id is parsed, so a missing id reports as a missing
        // identifier even for users without a parent or admin role.
        EnsureParentOrAdmin(user);

        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Decides whether a requested student outside the user's links may still be loaded.
        var isAdmin = user.IsInRole("SuperAdmin") || user.IsInRole("Admin");

        const string linkedChildrenSql = """
            SELECT child.StudentID, child.StudentCode,
                   LTRIM(RTRIM(CONCAT(COALESCE(person.FirstName, N''), N' ', COALESCE(person.LastName, N'')))) StudentName,
                   campus.CampusName, grade.GradeName, section.SectionName,
                   link.IsPrimaryGuardian, link.GuardianPriority
            FROM security.AppUser u
            JOIN core.Parent parent ON parent.PersonID = u.PersonID AND parent.IsActive = 1
            JOIN core.ParentStudent link ON link.ParentID = parent.ParentID AND link.IsActive = 1
            JOIN core.Student child ON child.StudentID = link.StudentID AND child.IsDeactivated = 0
            JOIN core.Person person ON person.PersonID = child.PersonID
            LEFT JOIN core.Campus campus ON campus.CampusID = child.CurrentCampusID
            LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = child.CurrentGradeLevelID
            LEFT JOIN core.Section section ON section.SectionID = child.CurrentSectionID
            WHERE u.UserID = @UserId
            ORDER BY link.IsPrimaryGuardian DESC, link.GuardianPriority, child.StudentID;
            """;

        // Loaded for every caller, admins included, so an admin who is also a linked parent gets
        // their own child before any admin lookup.
        var linkedChildren = (await connection.QueryAsync<LinkedChildRow>(
            new CommandDefinition(linkedChildrenSql, new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        LinkedChildRow? child;
        // The pattern is true only for a non-null positive id; null, 0 or a negative value fall
        // through to the default child.
        if (studentId is > 0)
        {
            child = linkedChildren.FirstOrDefault(row => row.StudentId == studentId.Value);
            // A non-admin asking for an unlinked student keeps child as null and gets the
            // not-linked exception below.
            if (child is null && isAdmin)
            {
                const string adminChildSql = """
                    SELECT child.StudentID, child.StudentCode,
                           LTRIM(RTRIM(CONCAT(COALESCE(person.FirstName, N''), N' ', COALESCE(person.LastName, N'')))) StudentName,
                           campus.CampusName, grade.GradeName, section.SectionName,
                           CAST(0 AS bit) IsPrimaryGuardian, 0 GuardianPriority
                    FROM core.Student child
                    JOIN core.Person person ON person.PersonID = child.PersonID
                    LEFT JOIN core.Campus campus ON campus.CampusID = child.CurrentCampusID
                    LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = child.CurrentGradeLevelID
                    LEFT JOIN core.Section section ON section.SectionID = child.CurrentSectionID
                    WHERE child.StudentID = @StudentId AND child.IsDeactivated = 0;
                    """;

                // The constant IsPrimaryGuardian and GuardianPriority columns exist only so this
                // row fits the same LinkedChildRow constructor as the linked-children query. The
                // student must still be active.
                child = await connection.QuerySingleOrDefaultAsync<LinkedChildRow>(
                    new CommandDefinition(adminChildSql, new { StudentId = studentId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
        }
        else
        {
            // The first row in guardian order: primary-guardian links first, then lowest
            // GuardianPriority, then lowest StudentID.
            child = linkedChildren.FirstOrDefault();
        }

        // The message depends on whether a specific student was requested or no linked child
        // exists at all.
        if (child is null)
        {
            throw new InvalidOperationException(studentId is > 0
                ? "That student is not linked to this parent account."
                : "No linked students were found for fee viewing.");
        }

        // Only Cancelled invoices are hidden, so Bad Debt ones appear in this list. The totals
        // at the end leave out any balance they carry, as the home screen's OutstandingFees
        // does. Open invoices come first, then the most recent due date;
        // invoices without a due date sort last within each group.
        const string invoicesSql = """
            SELECT invoice.InvoiceID, invoice.InvoiceNumber, invoice.InvoiceDate, invoice.DueDate, invoice.Status,
                   invoice.TotalAmount, invoice.PaidAmount, invoice.BalanceAmount OutstandingAmount,
                   batch.BatchNumber, batch.InvoiceMonth
            FROM finance.FeeInvoice invoice
            LEFT JOIN finance.FeeInvoiceBatch batch ON batch.FeeInvoiceBatchID = invoice.FeeInvoiceBatchID
            WHERE invoice.StudentID = @StudentId
              AND invoice.Status NOT IN (N'Cancelled')
            ORDER BY CASE WHEN invoice.BalanceAmount > 0 THEN 0 ELSE 1 END,
                     invoice.DueDate DESC, invoice.InvoiceDate DESC, invoice.InvoiceID DESC;
            """;

        // Queried by the selected child's StudentId, so an admin fallback child's invoices load
        // the same way as a linked child's.
        var invoices = (await connection.QueryAsync<ParentFeeInvoiceRow>(
            new CommandDefinition(invoicesSql, new { StudentId = child.StudentId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        // Only the date part of InvoiceDate and DueDate is kept; a null DueDate stays null.
        var invoiceCards = invoices.Select(row => new MobileParentFeeInvoiceCardResponse(
            row.InvoiceId,
            row.InvoiceNumber,
            DateOnly.FromDateTime(row.InvoiceDate),
            row.DueDate is null ? null : DateOnly.FromDateTime(row.DueDate.Value),
            row.Status,
            row.TotalAmount,
            row.PaidAmount,
            row.OutstandingAmount,
            row.BatchNumber,
            row.InvoiceMonth)).ToArray();

        // The outstanding total and count come from the same filtered list. Fully paid and Bad
        // Debt invoices stay in the full list but add nothing here.
        var outstandingCards = invoiceCards.Where(card => card.OutstandingAmount > 0 && card.Status != "Bad Debt").ToArray();

        // Sum of an empty array is 0, so a child with nothing outstanding gets a total of 0 and a
        // count of 0 while still listing paid invoices.
        return new MobileParentFeesResponse(
            child.StudentId,
            child.StudentCode,
            child.StudentName,
            child.CampusName,
            child.GradeName,
            child.SectionName,
            outstandingCards.Sum(card => card.OutstandingAmount),
            outstandingCards.Length,
            invoiceCards);
    }

    public async Task<MobileParentFeeInvoiceDetailResponse> GetParentFeeInvoiceAsync(
        ClaimsPrincipal user,
        long invoiceId,
        CancellationToken cancellationToken)
    {
        var userId = RequireUserId(user);
        EnsureParentOrAdmin(user);
        // Rejected after the role check and before a connection is opened.
        if (invoiceId <= 0)
        {
            throw new InvalidOperationException("Invoice id is required.");
        }

        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        // Access is enforced inside the query: the row comes back only if the user's active parent
        // row has an active link to the invoice's student, or @IsAdmin is 1. This query does not
        // filter on invoice status or student deactivation.
        const string invoiceSql = """
            SELECT invoice.InvoiceID, invoice.InvoiceNumber, invoice.StudentID, child.StudentCode,
                   LTRIM(RTRIM(CONCAT(COALESCE(person.FirstName, N''), N' ', COALESCE(person.LastName, N'')))) StudentName,
                   invoice.InvoiceDate, invoice.DueDate, invoice.Status,
                   invoice.TotalAmount, invoice.DiscountAmount, invoice.PaidAmount, invoice.BalanceAmount OutstandingAmount,
                   invoice.Notes
            FROM finance.FeeInvoice invoice
            JOIN core.Student child ON child.StudentID = invoice.StudentID
            JOIN core.Person person ON person.PersonID = child.PersonID
            WHERE invoice.InvoiceID = @InvoiceId
              AND (
                    EXISTS (
                        SELECT 1
                        FROM security.AppUser u
                        JOIN core.Parent parent ON parent.PersonID = u.PersonID AND parent.IsActive = 1
                        JOIN core.ParentStudent link ON link.ParentID = parent.ParentID AND link.IsActive = 1
                        WHERE u.UserID = @UserId AND link.StudentID = invoice.StudentID)
                    OR @IsAdmin = 1);
            """;

        // A missing invoice and an invoice the user may not see both produce the same exception,
        // so the caller cannot tell them apart.
        var header = await connection.QuerySingleOrDefaultAsync<ParentFeeDetailHeaderRow>(
            new CommandDefinition(
                invoiceSql,
                new
                {
                    InvoiceId = invoiceId,
                    UserId = userId,
                    IsAdmin = user.IsInRole("SuperAdmin") || user.IsInRole("Admin")
                },
                cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Invoice was not found for this parent account.");

        // Lines without a fee head show the name Fee. They are returned in InvoiceLineID order.
        const string linesSql = """
            SELECT line.InvoiceLineID InvoiceLineId,
                   COALESCE(feeHead.FeeHeadName, N'Fee') FeeHeadName,
                   line.Description, line.Quantity, line.UnitAmount, line.DiscountAmount, line.NetAmount
            FROM finance.FeeInvoiceLine line
            LEFT JOIN finance.FeeHead feeHead ON feeHead.FeeHeadID = line.FeeHeadID
            WHERE line.InvoiceID = @InvoiceId
            ORDER BY line.InvoiceLineID;
            """;

        // Runs only after the header query has returned a row, so the access check above also
        // covers the lines.
        var lines = (await connection.QueryAsync<MobileParentFeeLineResponse>(
            new CommandDefinition(linesSql, new { InvoiceId = invoiceId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        // Dates are cut to DateOnly as in the fee list, and the lines array is passed through
        // unchanged.
        return new MobileParentFeeInvoiceDetailResponse(
            header.InvoiceId,
            header.InvoiceNumber,
            header.StudentId,
            header.StudentCode,
            header.StudentName,
            DateOnly.FromDateTime(header.InvoiceDate),
            header.DueDate is null ? null : DateOnly.FromDateTime(header.DueDate.Value),
            header.Status,
            header.TotalAmount,
            header.DiscountAmount,
            header.PaidAmount,
            header.OutstandingAmount,
            header.Notes,
            lines);
    }

    public async Task<MobileParentAttendanceResponse> GetParentAttendanceAsync(
        ClaimsPrincipal user,
        long? studentId,
        int? year,
        int? month,
        CancellationToken cancellationToken)
    {
        var userId = RequireUserId(user);
        EnsureParentOrAdmin(user);

        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // Throws for an out-of-range year or month before any connection is opened.
        var monthStart = ResolveMonthStart(today, year, month);
        // The last day of the month is found by stepping to day 1 of the next month and back one
        // day. For month 2 of a leap year: day 1 of month 3, minus one, gives day 29.
        var monthEnd = monthStart.AddMonths(1).AddDays(-1);

        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var isAdmin = user.IsInRole("SuperAdmin") || user.IsInRole("Admin");

        const string linkedChildrenSql = """
            SELECT child.StudentID, child.StudentCode,
                   LTRIM(RTRIM(CONCAT(COALESCE(person.FirstName, N''), N' ', COALESCE(person.LastName, N'')))) StudentName,
                   campus.CampusName, grade.GradeName, section.SectionName,
                   link.IsPrimaryGuardian, link.GuardianPriority
            FROM security.AppUser u
            JOIN core.Parent parent ON parent.PersonID = u.PersonID AND parent.IsActive = 1
            JOIN core.ParentStudent link ON link.ParentID = parent.ParentID AND link.IsActive = 1
            JOIN core.Student child ON child.StudentID = link.StudentID AND child.IsDeactivated = 0
            JOIN core.Person person ON person.PersonID = child.PersonID
            LEFT JOIN core.Campus campus ON campus.CampusID = child.CurrentCampusID
            LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = child.CurrentGradeLevelID
            LEFT JOIN core.Section section ON section.SectionID = child.CurrentSectionID
            WHERE u.UserID = @UserId
            ORDER BY link.IsPrimaryGuardian DESC, link.GuardianPriority, child.StudentID;
            """;

        var linkedChildren = (await connection.QueryAsync<LinkedChildRow>(
            new CommandDefinition(linkedChildrenSql, new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        LinkedChildRow? child;
        if (studentId is > 0)
        {
            child = linkedChildren.FirstOrDefault(row => row.StudentId == studentId.Value);
            if (child is null && isAdmin)
            {
                const string adminChildSql = """
                    SELECT child.StudentID, child.StudentCode,
                           LTRIM(RTRIM(CONCAT(COALESCE(person.FirstName, N''), N' ', COALESCE(person.LastName, N'')))) StudentName,
                           campus.CampusName, grade.GradeName, section.SectionName,
                           CAST(0 AS bit) IsPrimaryGuardian, 0 GuardianPriority
                    FROM core.Student child
                    JOIN core.Person person ON person.PersonID = child.PersonID
                    LEFT JOIN core.Campus campus ON campus.CampusID = child.CurrentCampusID
                    LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID = child.CurrentGradeLevelID
                    LEFT JOIN core.Section section ON section.SectionID = child.CurrentSectionID
                    WHERE child.StudentID = @StudentId AND child.IsDeactivated = 0;
                    """;

                child = await connection.QuerySingleOrDefaultAsync<LinkedChildRow>(
                    new CommandDefinition(adminChildSql, new { StudentId = studentId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
        }
        else
        {
            child = linkedChildren.FirstOrDefault();
        }

        if (child is null)
        {
            throw new InvalidOperationException(studentId is > 0
                ? "That student is not linked to this parent account."
                : "No linked students were found for attendance viewing.");
        }

        // ROW_NUMBER keeps one row per date, the one with the highest StudentAttendanceID across
        // all of that day's sessions, so a student in two sessions on one day counts as one day.
        // Both bounds are inclusive and compare against midnight DateTime values.
        const string attendanceMonthSql = """
            WITH Ranked AS (
                SELECT session.AttendanceDate,
                       attendance.Status,
                       session.AttendanceType,
                       attendance.MarkedAt,
                       ROW_NUMBER() OVER (
                           PARTITION BY session.AttendanceDate
                           ORDER BY attendance.StudentAttendanceID DESC) AS rn
                FROM attendance.StudentAttendance attendance
                JOIN attendance.AttendanceSession session
                    ON session.AttendanceSessionID = attendance.AttendanceSessionID
                WHERE attendance.StudentID = @StudentId
                  AND session.AttendanceDate >= @MonthStart
                  AND session.AttendanceDate <= @MonthEnd
            )
            SELECT AttendanceDate, Status, AttendanceType, MarkedAt
            FROM Ranked
            WHERE rn = 1
            ORDER BY AttendanceDate DESC;
            """;

        var attendanceRows = (await connection.QueryAsync<ParentAttendanceDayRow>(
            new CommandDefinition(
                attendanceMonthSql,
                new
                {
                    StudentId = child.StudentId,
                    MonthStart = monthStart.ToDateTime(TimeOnly.MinValue),
                    MonthEnd = monthEnd.ToDateTime(TimeOnly.MinValue)
                },
                cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        var days = attendanceRows.Select(row => new MobileParentAttendanceDayResponse(
            DateOnly.FromDateTime(row.AttendanceDate),
            row.Status,
            row.AttendanceType,
            row.MarkedAt)).ToArray();

        // Present and absent are matched case-insensitively; every other status, such as Late,
        // falls into other.
        var present = days.Count(IsPresentStatus);
        var absent = days.Count(IsAbsentStatus);
        var other = days.Length - present - absent;
        // Percent is rounded to one decimal place, halves away from zero. Three days with two
        // present gives 66.666..., shown as 66.7; 20 days with 17 present gives 85.0. With no days
        // it is null rather than a division by zero.
        var percent = days.Length == 0 ? (decimal?)null : Math.Round(100m * present / days.Length, 1, MidpointRounding.AwayFromZero);

        // Reuses the month's rows when today lies in the requested month; for any other month,
        // today's date is not among the days.
        var todayStatus = days.FirstOrDefault(day => day.Date == today)?.Status;
        if (todayStatus is null)
        {
            const string todayStatusSql = """
                SELECT TOP (1) attendance.Status
                FROM attendance.StudentAttendance attendance
                JOIN attendance.AttendanceSession session
                    ON session.AttendanceSessionID = attendance.AttendanceSessionID
                WHERE attendance.StudentID = @StudentId
                  AND session.AttendanceDate = @Today
                ORDER BY attendance.StudentAttendanceID DESC;
                """;

            // Same rule as the month query: the newest StudentAttendanceID on today's date wins.
            // It stays null when nothing is recorded today.
            todayStatus = await connection.ExecuteScalarAsync<string?>(
                new CommandDefinition(
                    todayStatusSql,
                    new
                    {
                        StudentId = child.StudentId,
                        Today = today.ToDateTime(TimeOnly.MinValue)
                    },
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        return new MobileParentAttendanceResponse(
            child.StudentId,
            child.StudentCode,
            child.StudentName,
            child.CampusName,
            child.GradeName,
            child.SectionName,
            today,
            todayStatus,
            monthStart,
            present,
            absent,
            other,
            days.Length,
            percent,
            days);
    }

    public Task<MobileDeviceRegistrationResponse> RegisterDeviceAsync(
        ClaimsPrincipal user,
        RegisterMobileDeviceRequest request,
        CancellationToken cancellationToken)
    {
        RequireUserId(user);
        // Both values are trimmed before the checks, so whitespace-only input counts as missing
        // and length limits apply to the trimmed text.
        var platform = request.Platform?.Trim();
        var token = request.PushToken?.Trim();
        if (string.IsNullOrWhiteSpace(platform) || string.IsNullOrWhiteSpace(token))
        {
            throw new InvalidOperationException("Platform and push token are required.");
        }

        // Limits are 40 characters for the platform and 512 for the token; either one over the
        // limit rejects the whole request.
        if (platform.Length > 40 || token.Length > 512)
        {
            throw new InvalidOperationException("Device registration payload is too large.");
        }

        // Completes synchronously with the trimmed platform and an accepted flag; the token is not
        // written anywhere by this method.
        return Task.FromResult(new MobileDeviceRegistrationResponse(
            platform,
            true,
            "Device token accepted. Push delivery wiring will persist tokens in a follow-up."));
    }

    /// <summary>
    /// Year and month default to today's values independently: a request with only month 3 uses the
    /// current year, and one with only a year uses the current month.
    /// </summary>
    private static DateOnly ResolveMonthStart(DateOnly today, int? year, int? month)
    {
        var resolvedYear = year ?? today.Year;
        var resolvedMonth = month ?? today.Month;

        // Years outside the coded range and months outside 1 to 12 throw
        // InvalidOperationException, so the DateOnly constructor below never receives an invalid
        // month.
        if (resolvedYear < 2000 || resolvedYear > 2100 || resolvedMonth < 1 || resolvedMonth > 12)
        {
            throw new InvalidOperationException("Month must be a valid year and month.");
        }

        // Always day 1; callers derive the month's end from this value.
        return new DateOnly(resolvedYear, resolvedMonth, 1);
    }

    /// <summary>
    /// Counts toward the present total and the attendance percentage.
    /// </summary>
    private static bool IsPresentStatus(MobileParentAttendanceDayResponse day) =>
        day.Status.Equals("Present", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Counts toward the absent total; statuses matching neither helper make up the other total.
    /// </summary>
    private static bool IsAbsentStatus(MobileParentAttendanceDayResponse day) =>
        day.Status.Equals("Absent", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Shared by the fee, invoice and attendance methods. It throws UnauthorizedAccessException,
    /// which callers keep apart from the InvalidOperationException used for missing data.
    /// </summary>
    private static void EnsureParentOrAdmin(ClaimsPrincipal user)
    {
        var isParent = user.IsInRole("Parent") || user.IsInRole("Admin") || user.IsInRole("SuperAdmin");
        if (!isParent)
        {
            throw new UnauthorizedAccessException("Parent features are only available to parents and admins.");
        }
    }

    /// <summary>
    /// The sub claim takes priority; NameIdentifier is read only when sub is absent.
    /// </summary>
    private static long RequireUserId(ClaimsPrincipal user)
    {
        var sub = user.FindFirst("sub")?.Value
            ?? user.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        // TryParse also fails on a null value, so a missing claim, "abc" or an overflowing number
        // all throw. A claim of "42" yields 42.
        if (!long.TryParse(sub, out var userId))
        {
            throw new UnauthorizedAccessException("Authenticated user identifier is missing.");
        }

        return userId;
    }

    /// <summary>
    /// Checks run in a fixed order, so the first match wins. Admin-type roles beat everything, then
    /// Teacher, Parent, Student, then Accountant. A user with only the Parent role but an active
    /// staff row becomes Teacher.
    /// </summary>
    private static string ResolvePrimaryPersona(
        IReadOnlyCollection<string> roles,
        bool isTeacher,
        bool isParent,
        bool isStudent)
    {
        // Principal is grouped with the admin roles here, so it gets the Admin persona and the
        // admin route.
        if (roles.Any(role => role.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase)
            || role.Equals("Admin", StringComparison.OrdinalIgnoreCase)
            || role.Equals("Principal", StringComparison.OrdinalIgnoreCase)))
        {
            return "Admin";
        }

        // A role claim or a found staff row is enough; the same holds for the parent and student
        // checks below with linked children and a student row.
        if (roles.Any(role => role.Equals("Teacher", StringComparison.OrdinalIgnoreCase)) || isTeacher)
        {
            return "Teacher";
        }

        if (roles.Any(role => role.Equals("Parent", StringComparison.OrdinalIgnoreCase)) || isParent)
        {
            return "Parent";
        }

        if (roles.Any(role => role.Equals("Student", StringComparison.OrdinalIgnoreCase)) || isStudent)
        {
            return "Student";
        }

        if (roles.Any(role => role.Equals("Accountant", StringComparison.OrdinalIgnoreCase)))
        {
            return "Accountant";
        }

        // Any other role is returned as it stands, for example the first entry of the role array;
        // with no roles at all the persona is User. HomeRouteFor sends both of these to /home.
        return roles.FirstOrDefault() ?? "User";
    }

    /// <summary>
    /// Must stay in step with the persona strings returned by ResolvePrimaryPersona; any persona
    /// not listed here falls to /home.
    /// </summary>
    private static string HomeRouteFor(string persona) => persona switch
    {
        "Teacher" => "/teacher/today",
        "Parent" => "/parent/home",
        "Student" => "/student/today",
        "Admin" => "/admin/inbox",
        "Accountant" => "/web-erp",
        _ => "/home"
    };

    /// <summary>
    /// Dapper fills these records through their constructors, so each query's column names must
    /// line up with the parameters in the same order. DisplayName is trimmed again by the caller
    /// before use.
    /// </summary>
    private sealed record UserProfileRow(
        long UserId,
        string Username,
        string? DisplayName,
        long? PersonId);

    /// <summary>
    /// AssignedClassCount is the distinct grade:section count from the teacher query; it is copied
    /// into the teacher context response.
    /// </summary>
    private sealed record TeacherContextRow(
        long StaffId,
        long? CampusId,
        string? CampusName,
        int AssignedClassCount);

    /// <summary>
    /// Parameter order follows the classes query's SELECT list, StudentCount before
    /// AttendanceMarkedToday, which is the reverse of the order the card response takes them in.
    /// </summary>
    private sealed record TeacherClassRow(
        long CampusId,
        string CampusName,
        long GradeLevelId,
        string GradeName,
        long SectionId,
        string SectionName,
        string? SubjectName,
        int StudentCount,
        bool AttendanceMarkedToday);

    /// <summary>
    /// OutstandingFees is never null because the query coalesces an empty sum to 0.
    /// </summary>
    private sealed record ParentChildRow(
        long StudentId,
        string StudentCode,
        string StudentName,
        string? CampusName,
        string? GradeName,
        string? SectionName,
        string? AttendanceToday,
        decimal OutstandingFees,
        int OpenInvoiceCount);

    /// <summary>
    /// Shared by the linked-children queries and the admin single-student query, which supplies
    /// constant guardian columns to fit it.
    /// </summary>
    private sealed record LinkedChildRow(
        long StudentId,
        string StudentCode,
        string StudentName,
        string? CampusName,
        string? GradeName,
        string? SectionName,
        bool IsPrimaryGuardian,
        int GuardianPriority);

    /// <summary>
    /// OutstandingAmount receives the invoice's BalanceAmount through the query alias.
    /// </summary>
    private sealed record ParentFeeInvoiceRow(
        long InvoiceId,
        string InvoiceNumber,
        DateTime InvoiceDate,
        DateTime? DueDate,
        string Status,
        decimal TotalAmount,
        decimal PaidAmount,
        decimal OutstandingAmount,
        string? BatchNumber,
        string? InvoiceMonth);

    /// <summary>
    /// Carries DiscountAmount and Notes, which the list row does not, for the single-invoice
    /// detail.
    /// </summary>
    private sealed record ParentFeeDetailHeaderRow(
        long InvoiceId,
        string InvoiceNumber,
        long StudentId,
        string StudentCode,
        string StudentName,
        DateTime InvoiceDate,
        DateTime? DueDate,
        string Status,
        decimal TotalAmount,
        decimal DiscountAmount,
        decimal PaidAmount,
        decimal OutstandingAmount,
        string? Notes);

    /// <summary>
    /// One row per date after ranking; AttendanceDate is cut to DateOnly when the day responses are
    /// built.
    /// </summary>
    private sealed record ParentAttendanceDayRow(
        DateTime AttendanceDate,
        string Status,
        string? AttendanceType,
        DateTime? MarkedAt);
}
