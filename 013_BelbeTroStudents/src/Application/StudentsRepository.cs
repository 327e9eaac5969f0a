/*
 * Reads and writes a school's student-administration data through Dapper: students with their
 * person, enrollment, guardian links and documents, plus parents, inquiries, promotions and
 * transfers. Multi-table writes open one connection and one transaction, insert parent rows before
 * the rows that need their generated ids (read back with OUTPUT INSERTED), and commit as their
 * last step. Onboarding also issues the student code. It locks the code-generation setting,
 * reserves a number from a counter row in admin.SystemSetting, and formats it with the nested
 * StudentCodeGenerationConfiguration. Most reads take a user id and a super-admin flag, and they
 * return only rows tied to a campus the user has active access to, unless the flag is set.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Dapper;
using BelbeTro.Shared.Infrastructure.Persistence;
using BelbeTro.Students.Contracts;
using BelbeTro.Students.Domain;

namespace BelbeTro.Students.Application;

/// <summary>
/// The primary-constructor factory is handed to the DapperRepository base. Every method here opens
/// its connection through the inherited OpenConnectionAsync, QueryAsync or
/// QuerySingleOrDefaultAsync helpers, and none of them keeps a connection between calls. The nested
/// private records exist only as Dapper materialization targets. Their property names must match
/// the SQL column aliases exactly, or the columns stay unmapped.
/// </summary>
public sealed class StudentsRepository(IBelbeTroDbConnectionFactory connectionFactory)
    : DapperRepository(connectionFactory), IStudentsRepository
{
    /// <summary>
    /// Returns null when the id is unknown or the student is deactivated. The inner joins also drop
    /// a student whose current campus or grade row is missing. The section is optional and is
    /// rendered as an empty string. FullName always inserts a space after the first name, so a
    /// person with no last name comes back with a trailing space. The list queries further down
    /// avoid that with a CASE expression.
    /// </summary>
    public async Task<StudentProfile?> FindByIdAsync(long studentId, CancellationToken cancellationToken) =>
        await QuerySingleOrDefaultAsync<StudentProfile>(
            """
            SELECT
                s.StudentID,
                s.StudentCode,
                CONCAT(p.FirstName, N' ', ISNULL(p.LastName, N'')) AS FullName,
                c.CampusName AS CurrentCampus,
                g.GradeName AS CurrentGrade,
                ISNULL(sec.SectionName, N'') AS CurrentSection
            FROM core.Student s
            INNER JOIN core.Person p ON p.PersonID = s.PersonID
            INNER JOIN core.Campus c ON c.CampusID = s.CurrentCampusID
            INNER JOIN core.GradeLevel g ON g.GradeLevelID = s.CurrentGradeLevelID
            LEFT JOIN core.Section sec ON sec.SectionID = s.CurrentSectionID
            WHERE s.StudentID = @StudentId AND s.IsDeactivated = 0;
            """,
            new { StudentId = studentId },
            cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Creates the Person first and then the Parent that points to it. Both inserts run in one
    /// transaction, so a failure in the second insert leaves no Person row without its Parent after
    /// rollback. The response carries the new ParentID and the label "Parent".
    /// </summary>
    public async Task<StudentEntityCreatedResponse> CreateParentAsync(
        CreateParentRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The whole request is passed as the parameter object, and Dapper binds the @FirstName,
        // @LastName, @Email and @PrimaryPhone placeholders to the request properties with the same
        // names. OUTPUT INSERTED returns the generated key as the scalar result.
        var personId = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.Person (FirstName, LastName, Email, PrimaryPhone)
            OUTPUT INSERTED.PersonID
            VALUES (@FirstName, @LastName, @Email, @PrimaryPhone);
            """,
            request,
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // The PersonID just generated links the Parent row to its Person. ParentCode, Profession
        // and IsActive come straight from the request, with no generation or defaulting here.
        var parentId = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.Parent (PersonID, ParentCode, Profession, IsActive)
            OUTPUT INSERTED.ParentID
            VALUES (@PersonId, @ParentCode, @Profession, @IsActive);
            """,
            new { PersonId = personId, request.ParentCode, request.Profession, request.IsActive },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        return new StudentEntityCreatedResponse(parentId, "Parent");
    }

    /// <summary>
    /// Runs the complete admission in a single transaction, in this order: read the code settings,
    /// resolve the placement names, reserve a sequence number, build the code, then insert Person,
    /// Student, Enrollment, guardian links and documents. The code is reserved before any insert
    /// because core.Student needs it. Any exception skips the commit at the end, so neither the
    /// reserved number nor any row is kept. The response returns the new student and enrollment
    /// ids, the chosen guardian link and the generated code.
    /// </summary>
    public async Task<StudentOnboardingResponse> CreateStudentOnboardingAsync(
        StudentOnboardingRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();

        // UPDLOCK with HOLDLOCK keeps the lock on the global generation setting until the
        // transaction ends. Concurrent onboardings therefore queue at this point instead of
        // reading the same counters together. A missing setting row yields null, which Parse turns
        // into the default configuration.
        var configurationJson = await connection.QuerySingleOrDefaultAsync<string?>(
            """
            SELECT SettingValue
            FROM admin.SystemSetting WITH (UPDLOCK, HOLDLOCK)
            WHERE SettingKey = N'StudentCode.Generation' AND Scope = N'Global' AND CampusID IS NULL;
            """,
            transaction: transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // Parse never throws for bad JSON. It falls back to the built-in default, so onboarding
        // always has a usable format from here on.
        var configuration = StudentCodeGenerationConfiguration.Parse(configurationJson);

        // The CROSS JOINs filtered by id return exactly one row when the campus, grade and
        // academic year all exist, and no row when any of them is missing. The section is LEFT
        // JOINed on its id alone. SectionName is null when SectionId is null or matches no row,
        // and FormatCode then renders the section as NA.
        var codeContext = await connection.QuerySingleOrDefaultAsync<StudentCodeContext>(
            """
            SELECT c.CampusCode,
                   g.GradeName,
                   sec.SectionName,
                   ay.YearName
            FROM core.Campus c
            CROSS JOIN core.GradeLevel g
            CROSS JOIN core.AcademicYear ay
            LEFT JOIN core.Section sec ON sec.SectionID = @SectionId
            WHERE c.CampusID = @CampusId
              AND g.GradeLevelID = @GradeLevelId
              AND ay.AcademicYearID = @AcademicYearId;
            """,
            new { request.CampusId, request.GradeLevelId, request.SectionId, request.AcademicYearId },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // This is the only placement check before codes are reserved. The message is written for
        // the person filling in the form, because it reaches them as the operation's error.
        if (codeContext is null)
            throw new InvalidOperationException(
                "The selected academic year, campus, or grade was not found. Choose class placement from the lists and save again.");

        // The key chooses the counter row. For example, Grade scope with campus 3 and grade 7
        // gives StudentCode.SlotSequence.C3.G7, while Global scope gives
        // StudentCode.Sequence.GLOBAL. Section scope with no section id throws before anything is
        // locked or written.
        var sequenceKey = configuration.GetSequenceKey(request.CampusId, request.GradeLevelId, request.SectionId);
        // Finds or assigns the slot index for this scope. A stored index is reused. Otherwise the
        // new index equals the number of slot rows already saved under the same mode prefix, so
        // slots are numbered 0, 1, 2 in order of first use, and the new row is stored for the next
        // time. For example, two existing Grade slots give a new grade the index 2. The row is
        // written in every mode, but GetSlotStart ignores the index unless the mode uses slots.
        var slotIndex = await connection.QuerySingleAsync<long>(
            """
            DECLARE @SlotIndex BIGINT;

            SELECT @SlotIndex = TRY_CONVERT(BIGINT, SettingValue)
            FROM admin.SystemSetting WITH (UPDLOCK, HOLDLOCK)
            WHERE SettingKey = @SlotKey AND Scope = N'Global' AND CampusID IS NULL;

            IF @SlotIndex IS NULL
            BEGIN
                SELECT @SlotIndex = COUNT_BIG(*)
                FROM admin.SystemSetting WITH (UPDLOCK, HOLDLOCK)
                WHERE SettingKey LIKE @SlotKeyPrefix + N'%' AND Scope = N'Global' AND CampusID IS NULL;

                INSERT INTO admin.SystemSetting (SettingKey, SettingValue, ValueType, Scope, CampusID, IsEncrypted)
                VALUES (@SlotKey, CONVERT(NVARCHAR(30), @SlotIndex), N'Number', N'Global', NULL, 0);
            END;

            SELECT @SlotIndex;
            """,
            new
            {
                SlotKey = configuration.GetSlotKey(request.CampusId, request.GradeLevelId, request.SectionId),
                SlotKeyPrefix = configuration.GetSlotKeyPrefix(),
            },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // Turns the slot index into the first number of the slot. With StartingNumber 1000,
        // SlotSize 100 and index 2, the start is 1200. In Global scope the start is simply
        // StartingNumber.
        var slotStart = configuration.GetSlotStart(slotIndex);

        // Reserves one number atomically. When the counter row exists, the UPDATE stores value+1
        // and outputs the old value through DELETED, so the caller gets the number before the
        // increment. When no row matched, @@ROWCOUNT is 0, so the row is created holding start+1
        // and the start itself is reserved. For example, with start 1200 the first student gets
        // 1200 and the row then holds 1201, and the next student gets 1201.
        var sequence = await connection.QuerySingleAsync<long>(
            """
            DECLARE @Reserved TABLE (SequenceValue BIGINT NOT NULL);

            UPDATE admin.SystemSetting WITH (UPDLOCK, HOLDLOCK)
            SET SettingValue = CONVERT(NVARCHAR(30), TRY_CONVERT(BIGINT, SettingValue) + 1)
            OUTPUT TRY_CONVERT(BIGINT, DELETED.SettingValue) INTO @Reserved (SequenceValue)
            WHERE SettingKey = @SequenceKey AND Scope = N'Global' AND CampusID IS NULL;

            IF @@ROWCOUNT = 0
            BEGIN
                INSERT INTO admin.SystemSetting (SettingKey, SettingValue, ValueType, Scope, CampusID, IsEncrypted)
                VALUES (@SequenceKey, CONVERT(NVARCHAR(30), @StartingNumber + 1), N'Number', N'Global', NULL, 0);
                INSERT INTO @Reserved (SequenceValue) VALUES (@StartingNumber);
            END;

            SELECT SequenceValue FROM @Reserved;
            """,
            new { SequenceKey = sequenceKey, StartingNumber = slotStart },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // Each slot covers [slotStart, slotStart + SlotSize). With start 1200 and size 100, number
        // 1300 would belong to the next slot, so it is refused. The throw rolls back the increment
        // as well. Global scope has no upper bound.
        if (configuration.UsesSlots && sequence >= slotStart + configuration.SlotSize)
            throw new InvalidOperationException(
                "The configured student number slot is full. Increase the numbers reserved per " +
                $"{configuration.ScopeMode.ToLowerInvariant()} in Student Code Settings.");
        // The sequence number has already been reserved inside this transaction. If formatting
        // throws, for example because the code is over 50 characters, the rollback also releases
        // the reservation.
        var studentCode = configuration.FormatCode(codeContext, sequence);

        // The optional DateOnly is converted to a midnight DateTime for the SQL parameter. A null
        // date stays null. The request's Address maps to the AddressLine1 column.
        var personId = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.Person (
                FirstName, LastName, Gender, DateOfBirth, Religion, BloodGroup, NationalId,
                Email, PrimaryPhone, AddressLine1)
            OUTPUT INSERTED.PersonID
            VALUES (
                @FirstName, @LastName, @Gender, @DateOfBirth, @Religion, @BloodGroup, @NationalId,
                @Email, @PrimaryPhone, @Address);
            """,
            new
            {
                request.FirstName,
                request.LastName,
                request.Gender,
                DateOfBirth = request.DateOfBirth?.ToDateTime(TimeOnly.MinValue),
                request.Religion,
                request.BloodGroup,
                request.NationalId,
                request.Email,
                request.PrimaryPhone,
                request.Address,
            },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The Student row gets the generated code and the new PersonID. Its current placement
        // mirrors the enrollment inserted next. Status and IsDeactivated are fixed to an active
        // student, and these are the columns that FindByIdAsync and GetStudentsAsync filter or
        // display.
        var studentId = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.Student (
                PersonID, StudentCode, AdmissionNumber, AdmissionDate,
                CurrentCampusID, CurrentGradeLevelID, CurrentSectionID, RollNumberCurrent,
                IsOrphan, Caste, OtherSpecialCategory, IdentificationMark, PreviousSchool,
                PreviousBoardRollNumber, HealthNotes, TotalSiblings, FeeDiscountPercent,
                Status, IsDeactivated)
            OUTPUT INSERTED.StudentID
            VALUES (
                @PersonId, @StudentCode, @AdmissionNumber, @AdmissionDate,
                @CampusId, @GradeLevelId, @SectionId, @RollNumber,
                @IsOrphan, @Caste, @OtherSpecialCategory, @IdentificationMark, @PreviousSchool,
                @PreviousBoardRollNumber, @HealthNotes, @TotalSiblings, @FeeDiscountPercent,
                N'Active', 0);
            """,
            new
        {
            PersonId = personId,
            StudentCode = studentCode,
            request.AdmissionNumber,
            AdmissionDate = request.AdmissionDate.ToDateTime(TimeOnly.MinValue),
            request.CampusId,
            request.GradeLevelId,
            request.SectionId,
            request.RollNumber,
            request.IsOrphan,
            request.Caste,
            request.OtherSpecialCategory,
            request.IdentificationMark,
            request.PreviousSchool,
            request.PreviousBoardRollNumber,
            request.HealthNotes,
            request.TotalSiblings,
            request.FeeDiscountPercent,
        },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The first enrollment repeats the placement, roll number and admission date for the
        // requested academic year. It is marked Active, which is how the edit, update, transfer
        // and admission-form queries find it again.
        var enrollmentId = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.StudentEnrollment (
                StudentID, AcademicYearID, CampusID, GradeLevelID, SectionID,
                RollNumber, AdmissionDate, Status)
            OUTPUT INSERTED.EnrollmentID
            VALUES (
                @StudentId, @AcademicYearId, @CampusId, @GradeLevelId, @SectionId,
                @RollNumber, @AdmissionDate, N'Active');
            """,
            new
            {
                StudentId = studentId,
                request.AcademicYearId,
                request.CampusId,
                request.GradeLevelId,
                request.SectionId,
                request.RollNumber,
                AdmissionDate = request.AdmissionDate.ToDateTime(TimeOnly.MinValue),
            },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Stays null when no existing parent was picked. The fallback after the guardian inserts
        // may then fill it.
        long? parentStudentId = null;
        if (request.ParentId.HasValue)
        {
            // An existing parent chosen by id is always linked at GuardianPriority 1. A blank
            // relationship becomes Guardian, and any other value is trimmed. IsPrimaryGuardian is
            // taken from the request as given.
            parentStudentId = await connection.ExecuteScalarAsync<long>(
                """
                INSERT INTO core.ParentStudent (
                    ParentID, StudentID, RelationshipType, IsPrimaryGuardian, GuardianPriority, IsActive)
                OUTPUT INSERTED.ParentStudentID
                VALUES (
                    @ParentId, @StudentId, @RelationshipType, @IsPrimaryGuardian, 1, 1);
                """,
                new
                {
                    request.ParentId,
                    StudentId = studentId,
                    RelationshipType = string.IsNullOrWhiteSpace(request.RelationshipType)
                        ? "Guardian"
                        : request.RelationshipType.Trim(),
                    request.IsPrimaryGuardian,
                },
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        // Father and mother details each create a new Person, Parent and link only when a first
        // name is present. Their priorities, 1 and 2, are the order the edit queries later use to
        // pick a guardian.
        var fatherLinkId = await UpsertGuardianAsync(request.Father, "Father", 1).ConfigureAwait(false);
        var motherLinkId = await UpsertGuardianAsync(request.Mother, "Mother", 2).ConfigureAwait(false);
        // The returned link id prefers the explicitly chosen parent, then the father, then the
        // mother. It stays null when none of them was created.
        parentStudentId ??= fatherLinkId ?? motherLinkId;

        foreach (var document in request.Documents ?? [])
        {
            // Each document must hold 1 to 2,097,152 bytes. An empty or larger file aborts the
            // whole onboarding, including the documents inserted before it, because the commit is
            // never reached.
            if (document.Content.Length == 0 || document.Content.Length > 2 * 1024 * 1024)
                throw new InvalidOperationException(
                    $"Document {document.FileName} must be between 1 byte and 2 MB.");
            // A blank DocumentType is stored as Other. A document typed Photo is the one the edit
            // and admission-form queries pick as the student's picture, and the newest one wins.
            await connection.ExecuteAsync(
                """
                INSERT INTO core.StudentDocument (StudentID, DocumentType, FileName, ContentType, FileSizeBytes, FileContent)
                VALUES (@StudentId, @DocumentType, @FileName, @ContentType, @FileSizeBytes, @Content);
                """,
                new
                {
                    StudentId = studentId,
                    DocumentType = string.IsNullOrWhiteSpace(document.DocumentType)
                        ? "Other"
                        : document.DocumentType.Trim(),
                    FileName = document.FileName.Trim(),
                    document.ContentType,
                    FileSizeBytes = document.Content.LongLength,
                    document.Content,
                },
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        // The commit runs only after every insert and document check has passed. This includes the
        // counter changes in admin.SystemSetting, so the reserved code becomes permanent only
        // together with the student.
        transaction.Commit();
        return new StudentOnboardingResponse(studentId, enrollmentId, parentStudentId, studentCode);

        // This local function captures the open connection, the transaction, studentId and the
        // request, so it can only be called after the Student row exists. It returns the new
        // ParentStudentID, or null when the guardian was skipped.
        async Task<long?> UpsertGuardianAsync(
            StudentParentDetailsRequest? details, string relationshipType, int priority)
        {
            // A missing object and a blank first name are treated alike. No guardian rows are
            // written for that side.
            if (details is null || string.IsNullOrWhiteSpace(details.FirstName))
                return null;
            var guardianPersonId = await connection.ExecuteScalarAsync<long>(
                """
                INSERT INTO core.Person (FirstName, LastName, NationalId, PrimaryPhone)
                OUTPUT INSERTED.PersonID
                VALUES (@FirstName, @LastName, @NationalId, @PrimaryPhone);
                """,
                details,
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
            // Every guardian gets a new Parent row, even if the same person already exists
            // elsewhere. The code is "PAR-" followed by the first 12 hex digits of a fresh GUID,
            // uppercased, which gives 16 characters in all.
            var guardianId = await connection.ExecuteScalarAsync<long>(
                """
                INSERT INTO core.Parent (PersonID, ParentCode, Occupation, Profession, Education, MonthlyIncome, IsActive)
                OUTPUT INSERTED.ParentID
                VALUES (@PersonId, @ParentCode, @Occupation, @Profession, @Education, @MonthlyIncome, 1);
                """,
                new
                {
                    PersonId = guardianPersonId,
                    ParentCode = $"PAR-{Guid.NewGuid():N}".Substring(0, 16).ToUpperInvariant(),
                    details.Occupation,
                    details.Profession,
                    details.Education,
                    details.MonthlyIncome,
                },
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
            // The father becomes the primary guardian only when no existing parent was chosen by
            // id, because that explicit link already occupies priority 1. The mother's link is
            // never marked primary here.
            var linkId = await connection.ExecuteScalarAsync<long>(
                """
                INSERT INTO core.ParentStudent (ParentID, StudentID, RelationshipType, IsPrimaryGuardian, GuardianPriority, IsActive)
                OUTPUT INSERTED.ParentStudentID
                VALUES (@ParentId, @StudentId, @RelationshipType, @IsPrimaryGuardian, @Priority, 1);
                """,
                new
                {
                    ParentId = guardianId,
                    StudentId = studentId,
                    RelationshipType = relationshipType,
                    IsPrimaryGuardian = request.ParentId is null && priority == 1,
                    Priority = priority,
                },
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
            return linkId;
        }
    }

    /// <summary>
    /// Returns null both when the student does not exist and when the caller lacks access to the
    /// student's current campus, so callers cannot tell the two apart. The query picks the newest
    /// active enrollment, the active Father and Mother links with the lowest priority, and the
    /// newest Photo document. The continuation runs synchronously and converts the row through
    /// ToResponse, or passes null through.
    /// </summary>
    public Task<StudentEditResponse?> GetStudentForEditAsync(
        long studentId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken) =>
        QuerySingleOrDefaultAsync<StudentEditRow>(
            """
            SELECT s.StudentID AS StudentId, s.StudentCode, s.AdmissionNumber, s.AdmissionDate,
                   p.FirstName, p.LastName, p.Email, p.PrimaryPhone,
                e.AcademicYearID AS AcademicYearId, ay.YearName AS AcademicYearName,
                e.CampusID AS CampusId, c.CampusName, e.GradeLevelID AS GradeLevelId, g.GradeName,
                e.SectionID AS SectionId, sec.SectionName, e.RollNumber,
                   p.DateOfBirth, p.Gender, p.NationalId, p.Religion, p.BloodGroup, p.AddressLine1 AS Address,
                   s.IsOrphan, s.Caste, s.OtherSpecialCategory, s.IdentificationMark, s.PreviousSchool,
                   s.PreviousBoardRollNumber, s.HealthNotes, s.TotalSiblings, s.FeeDiscountPercent,
                   father.FirstName AS FatherFirstName, father.LastName AS FatherLastName,
                   father.NationalId AS FatherNationalId, father.PrimaryPhone AS FatherPrimaryPhone,
                   father.Occupation AS FatherOccupation, father.Profession AS FatherProfession,
                   father.Education AS FatherEducation, father.MonthlyIncome AS FatherMonthlyIncome,
                   mother.FirstName AS MotherFirstName, mother.LastName AS MotherLastName,
                   mother.NationalId AS MotherNationalId, mother.PrimaryPhone AS MotherPrimaryPhone,
                mother.Occupation AS MotherOccupation, mother.Profession AS MotherProfession,
                mother.Education AS MotherEducation, mother.MonthlyIncome AS MotherMonthlyIncome,
                photo.FileName AS PhotoFileName, photo.ContentType AS PhotoContentType, photo.FileContent AS PhotoContent
            FROM core.Student s
            INNER JOIN core.Person p ON p.PersonID = s.PersonID
            OUTER APPLY (
                SELECT TOP (1) se.AcademicYearID, se.CampusID, se.GradeLevelID, se.SectionID, se.RollNumber
                FROM core.StudentEnrollment se
                WHERE se.StudentID = s.StudentID AND se.Status = N'Active'
                ORDER BY se.EnrollmentID DESC
            ) e
            LEFT JOIN core.AcademicYear ay ON ay.AcademicYearID = e.AcademicYearID
            LEFT JOIN core.Campus c ON c.CampusID = e.CampusID
            LEFT JOIN core.GradeLevel g ON g.GradeLevelID = e.GradeLevelID
            LEFT JOIN core.Section sec ON sec.SectionID = e.SectionID
            OUTER APPLY (
                SELECT TOP (1) pp.FirstName, pp.LastName, pp.NationalId, pp.PrimaryPhone,
                       pr.Occupation, pr.Profession, pr.Education, pr.MonthlyIncome
                FROM core.ParentStudent ps
                INNER JOIN core.Parent pr ON pr.ParentID = ps.ParentID
                INNER JOIN core.Person pp ON pp.PersonID = pr.PersonID
                WHERE ps.StudentID = s.StudentID AND ps.RelationshipType = N'Father' AND ps.IsActive = 1
                ORDER BY ps.GuardianPriority, ps.ParentStudentID
            ) father
            OUTER APPLY (
                SELECT TOP (1) pp.FirstName, pp.LastName, pp.NationalId, pp.PrimaryPhone,
                       pr.Occupation, pr.Profession, pr.Education, pr.MonthlyIncome
                FROM core.ParentStudent ps
                INNER JOIN core.Parent pr ON pr.ParentID = ps.ParentID
                INNER JOIN core.Person pp ON pp.PersonID = pr.PersonID
                WHERE ps.StudentID = s.StudentID AND ps.RelationshipType = N'Mother' AND ps.IsActive = 1
                ORDER BY ps.GuardianPriority, ps.ParentStudentID
            ) mother
            OUTER APPLY (
                SELECT TOP (1) sd.FileName, sd.ContentType, sd.FileContent
                FROM core.StudentDocument sd
                WHERE sd.StudentID = s.StudentID AND sd.DocumentType = N'Photo'
                ORDER BY sd.StudentDocumentID DESC
            ) photo
            WHERE s.StudentID = @StudentId
              AND (@IsSuperAdmin = 1 OR EXISTS (
                    SELECT 1 FROM security.UserCampusAccess access
                    WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1));
            """,
            new { StudentId = studentId, UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken).ContinueWith(
                static task => task.Result?.ToResponse(),
                cancellationToken,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);

    /// <summary>
    /// Returns false only when no Student row has the id, and nothing has been written at that
    /// point. It updates the person, the student and the newest active enrollment, reconciles the
    /// father and mother links, and adds any new documents, all in one transaction. The student
    /// code is not recalculated, even when the placement changes.
    /// </summary>
    public async Task<bool> UpdateStudentAsync(
        long studentId,
        StudentOnboardingRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();

        // Locking the Student row until commit stops a concurrent update of the same student from
        // interleaving with this one. The lock is taken while the PersonID needed by the first
        // UPDATE is read.
        var personId = await connection.QuerySingleOrDefaultAsync<long?>(
            "SELECT PersonID FROM core.Student WITH (UPDLOCK, HOLDLOCK) WHERE StudentID = @StudentId;",
            new { StudentId = studentId }, transaction, cancellationToken: cancellationToken).ConfigureAwait(false);
        // The early return leaves the transaction uncommitted. The only statement run so far is
        // the locking SELECT.
        if (personId is null)
            return false;

        // Three statements run in one batch. Only the newest active enrollment is changed. If the
        // student has no active enrollment, the subquery is null and no enrollment row is touched.
        // IsDeactivated and Status are not changed here.
        await connection.ExecuteAsync(
            """
            UPDATE core.Person SET FirstName = @FirstName, LastName = @LastName, Gender = @Gender,
                DateOfBirth = @DateOfBirth, Religion = @Religion, BloodGroup = @BloodGroup,
                NationalId = @NationalId, Email = @Email, PrimaryPhone = @PrimaryPhone, AddressLine1 = @Address
            WHERE PersonID = @PersonId;

            UPDATE core.Student SET AdmissionNumber = @AdmissionNumber, AdmissionDate = @AdmissionDate,
                CurrentCampusID = @CampusId, CurrentGradeLevelID = @GradeLevelId, CurrentSectionID = @SectionId,
                RollNumberCurrent = @RollNumber, IsOrphan = @IsOrphan, Caste = @Caste,
                OtherSpecialCategory = @OtherSpecialCategory, IdentificationMark = @IdentificationMark,
                PreviousSchool = @PreviousSchool, PreviousBoardRollNumber = @PreviousBoardRollNumber,
                HealthNotes = @HealthNotes, TotalSiblings = @TotalSiblings, FeeDiscountPercent = @FeeDiscountPercent
            WHERE StudentID = @StudentId;

            UPDATE core.StudentEnrollment SET AcademicYearID = @AcademicYearId, CampusID = @CampusId,
                GradeLevelID = @GradeLevelId, SectionID = @SectionId, RollNumber = @RollNumber,
                AdmissionDate = @AdmissionDate
            WHERE EnrollmentID = (
                SELECT TOP (1) EnrollmentID FROM core.StudentEnrollment
                WHERE StudentID = @StudentId AND Status = N'Active' ORDER BY EnrollmentID DESC
            );
            """,
            new
            {
                StudentId = studentId,
                PersonId = personId.Value,
                request.FirstName,
                request.LastName,
                request.Gender,
                DateOfBirth = request.DateOfBirth?.ToDateTime(TimeOnly.MinValue),
                request.Religion,
                request.BloodGroup,
                request.NationalId,
                request.Email,
                request.PrimaryPhone,
                request.Address,
                request.AdmissionNumber,
                AdmissionDate = request.AdmissionDate.ToDateTime(TimeOnly.MinValue),
                request.CampusId,
                request.GradeLevelId,
                request.SectionId,
                request.RollNumber,
                request.IsOrphan,
                request.Caste,
                request.OtherSpecialCategory,
                request.IdentificationMark,
                request.PreviousSchool,
                request.PreviousBoardRollNumber,
                request.HealthNotes,
                request.TotalSiblings,
                request.FeeDiscountPercent,
                request.AcademicYearId,
            },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Unlike onboarding, these calls also deactivate a guardian whose details were cleared,
        // and they edit existing guardians in place instead of always inserting new rows.
        await UpsertGuardianAsync(request.Father, "Father", 1).ConfigureAwait(false);
        await UpsertGuardianAsync(request.Mother, "Mother", 2).ConfigureAwait(false);

        // Documents are only ever added during an update, never replaced or removed. A newly
        // uploaded Photo supersedes older ones only because the readers pick the newest
        // StudentDocumentID.
        foreach (var document in request.Documents ?? [])
        {
            if (document.Content.Length == 0 || document.Content.Length > 2 * 1024 * 1024)
                throw new InvalidOperationException(
                    $"Document {document.FileName} must be between 1 byte and 2 MB.");
            await connection.ExecuteAsync(
                """
                INSERT INTO core.StudentDocument (StudentID, DocumentType, FileName, ContentType, FileSizeBytes, FileContent)
                VALUES (@StudentId, @DocumentType, @FileName, @ContentType, @FileSizeBytes, @Content);
                """,
                new
                {
                    StudentId = studentId,
                    document.DocumentType,
                    document.FileName,
                    document.ContentType,
                    FileSizeBytes = document.Content.LongLength,
                    document.Content,
                },
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        async Task UpsertGuardianAsync(
            StudentParentDetailsRequest? details, string relationshipType, int priority)
        {
            // Finds the link to reuse for this relationship. Active links are preferred, then the
            // lowest priority, then the oldest link. This lets a previously deactivated father or
            // mother be reactivated instead of duplicated.
            var current = await connection.QuerySingleOrDefaultAsync<ParentLinkRow>(
                """
                SELECT TOP (1) ps.ParentStudentID AS ParentStudentId, pr.ParentID AS ParentId, pr.PersonID AS PersonId
                FROM core.ParentStudent ps
                INNER JOIN core.Parent pr ON pr.ParentID = ps.ParentID
                WHERE ps.StudentID = @StudentId AND ps.RelationshipType = @RelationshipType
                ORDER BY ps.IsActive DESC, ps.GuardianPriority, ps.ParentStudentID;
                """,
                new { StudentId = studentId, RelationshipType = relationshipType },
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
            // Clearing the details deactivates only the link. The Parent and Person rows remain.
            // The ParentLinkRow itself serves as the parameter object, and Dapper binds its
            // ParentStudentId.
            if (details is null || string.IsNullOrWhiteSpace(details.FirstName))
            {
                if (current is not null)
                    await connection.ExecuteAsync(
                        "UPDATE core.ParentStudent SET IsActive = 0 WHERE ParentStudentID = @ParentStudentId;",
                        current, transaction, cancellationToken: cancellationToken).ConfigureAwait(false);
                return;
            }
            // When no link exists yet, a new Person, Parent and link are created, as in
            // onboarding. Here the father's link is primary whenever priority is 1, whatever
            // parent was chosen at admission.
            if (current is null)
            {
                var guardianPersonId = await connection.ExecuteScalarAsync<long>(
                    """
                    INSERT INTO core.Person (FirstName, LastName, NationalId, PrimaryPhone) OUTPUT INSERTED.PersonID
                    VALUES (@FirstName, @LastName, @NationalId, @PrimaryPhone);
                    """,
                    details, transaction, cancellationToken: cancellationToken).ConfigureAwait(false);
                var guardianId = await connection.ExecuteScalarAsync<long>(
                    """
                    INSERT INTO core.Parent (PersonID, ParentCode, Occupation, Profession, Education, MonthlyIncome, IsActive) OUTPUT INSERTED.ParentID
                    VALUES (@PersonId, @ParentCode, @Occupation, @Profession, @Education, @MonthlyIncome, 1);
                    """,
                    new
                    {
                        PersonId = guardianPersonId,
                        ParentCode = $"PAR-{Guid.NewGuid():N}".Substring(0, 16).ToUpperInvariant(),
                        details.Occupation,
                        details.Profession,
                        details.Education,
                        details.MonthlyIncome,
                    },
                    transaction,
                    cancellationToken: cancellationToken).ConfigureAwait(false);
                await connection.ExecuteAsync(
                    """
                    INSERT INTO core.ParentStudent (ParentID, StudentID, RelationshipType, IsPrimaryGuardian, GuardianPriority, IsActive)
                    VALUES (@ParentId, @StudentId, @RelationshipType, @IsPrimaryGuardian, @Priority, 1);
                    """,
                    new
                    {
                        ParentId = guardianId,
                        StudentId = studentId,
                        RelationshipType = relationshipType,
                        IsPrimaryGuardian = priority == 1,
                        Priority = priority,
                    },
                    transaction,
                    cancellationToken: cancellationToken).ConfigureAwait(false);
                return;
            }
            // Overwrites the existing guardian's person and parent fields, and reactivates both
            // the Parent and the link. It also resets the priority, so a reused link follows the
            // fixed 1 for father and 2 for mother ordering.
            await connection.ExecuteAsync(
                """
                UPDATE core.Person SET FirstName = @FirstName, LastName = @LastName, NationalId = @NationalId, PrimaryPhone = @PrimaryPhone WHERE PersonID = @PersonId;
                UPDATE core.Parent SET Occupation = @Occupation, Profession = @Profession, Education = @Education, MonthlyIncome = @MonthlyIncome, IsActive = 1 WHERE ParentID = @ParentId;
                UPDATE core.ParentStudent SET IsActive = 1, GuardianPriority = @Priority WHERE ParentStudentID = @ParentStudentId;
                """,
                new
                {
                    current.PersonId,
                    current.ParentId,
                    current.ParentStudentId,
                    details.FirstName,
                    details.LastName,
                    details.NationalId,
                    details.PrimaryPhone,
                    details.Occupation,
                    details.Profession,
                    details.Education,
                    details.MonthlyIncome,
                    Priority = priority,
                },
                transaction,
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        // The commit is reached only when every update, guardian change and document insert has
        // succeeded. A document outside the size range aborts all the edits made before it.
        transaction.Commit();
        return true;
    }

    /// <summary>
    /// Holds the ids of the link chosen for one relationship type: the ParentStudent row to
    /// deactivate or reactivate, and the Parent and Person rows whose fields are overwritten.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    private sealed record ParentLinkRow(long ParentStudentId, long ParentId, long PersonId);

    /// <summary>
    /// Flat row for the edit query. The nullable name, year, campus and grade fields come from LEFT
    /// JOINs and OUTER APPLYs, and ToResponse asserts the ones the response requires.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    private sealed record StudentEditRow(
        long StudentId, string StudentCode, string AdmissionNumber, DateTime AdmissionDate,
        string? FirstName, string? LastName, string? Email, string? PrimaryPhone,
        long AcademicYearId, string? AcademicYearName,
        long CampusId, string? CampusName, long GradeLevelId, string? GradeName,
        long? SectionId, string? SectionName, string? RollNumber, DateTime? DateOfBirth, string? Gender,
        string? NationalId, string? Religion, string? BloodGroup, string? Address, bool IsOrphan,
        string? Caste, string? OtherSpecialCategory, string? IdentificationMark, string? PreviousSchool,
        string? PreviousBoardRollNumber, string? HealthNotes, int? TotalSiblings, decimal? FeeDiscountPercent,
        string? FatherFirstName, string? FatherLastName, string? FatherNationalId, string? FatherPrimaryPhone,
        string? FatherOccupation, string? FatherProfession, string? FatherEducation, decimal? FatherMonthlyIncome,
        string? MotherFirstName, string? MotherLastName, string? MotherNationalId, string? MotherPrimaryPhone,
        string? MotherOccupation, string? MotherProfession, string? MotherEducation, decimal? MotherMonthlyIncome,
        string? PhotoFileName, string? PhotoContentType, byte[]? PhotoContent)
    {
        /// <summary>
        /// The father and mother are rebuilt as request-shaped detail objects only when a first
        /// name is present. This is the same blank-first-name rule under which the writers skip or
        /// deactivate a guardian, so the edit form and the save agree.
        /// </summary>
        public StudentEditResponse ToResponse() => new(
            StudentId, StudentCode, AdmissionNumber, AdmissionDate,
            FirstName!, LastName, Email, PrimaryPhone,
            AcademicYearId, AcademicYearName!, CampusId, CampusName!,
            GradeLevelId, GradeName!, SectionId, SectionName, RollNumber,
            DateOfBirth,
            Gender, NationalId, Religion, BloodGroup, Address,
            IsOrphan, Caste, OtherSpecialCategory, IdentificationMark, PreviousSchool,
            PreviousBoardRollNumber, HealthNotes, TotalSiblings, FeeDiscountPercent,
            string.IsNullOrWhiteSpace(FatherFirstName) ? null : new StudentParentDetailsRequest(
                FatherFirstName, FatherLastName, FatherNationalId, FatherPrimaryPhone,
                FatherOccupation, FatherProfession, FatherEducation, FatherMonthlyIncome),
            string.IsNullOrWhiteSpace(MotherFirstName) ? null : new StudentParentDetailsRequest(
                MotherFirstName, MotherLastName, MotherNationalId, MotherPrimaryPhone,
                MotherOccupation, MotherProfession, MotherEducation, MotherMonthlyIncome),
            PhotoFileName, PhotoContentType, PhotoContent);
    }

    /// <summary>
    /// One row per parent and visible linked student. The student columns are null when the parent
    /// has no visible active student, and GetParentsAsync filters those rows out before building
    /// the scope list.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    private sealed record ParentScopeRow(
        long ParentId, string? ParentCode, string? ParentName, string? Email,
        string? PrimaryPhone, string? Profession, bool IsActive,
        long? StudentId, long? CampusId, long? GradeLevelId, long? SectionId);

    /// <summary>
    /// Names resolved for one placement and fed into FormatCode's tokens. SectionName is null when
    /// there is no section or when the section id matched no row.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    internal sealed record StudentCodeContext(
        string CampusCode, string GradeName, string? SectionName, string YearName);

    /// <summary>
    /// Code-generation settings deserialized from the JSON stored in admin.SystemSetting. Parse
    /// normalizes the fields, and the slot, key and format helpers all derive from ScopeMode, so
    /// the key layout and slot behavior change together when the mode changes.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by System.Text.Json deserialization.")]
    internal sealed record StudentCodeGenerationConfiguration(
        string ScopeMode,
        string Format,
        string Prefix,
        int SequencePadding,
        long StartingNumber,
        long SlotSize = 100)
    {
        /// <summary>
        /// Accepts the raw setting value, which may be null, and always returns a usable
        /// configuration.
        /// </summary>
        public static StudentCodeGenerationConfiguration Parse(string? json)
        {
            try
            {
                // Null or whitespace JSON skips deserialization and falls to Default.
                // Deserialization that returns null ends the same way.
                var configuration = string.IsNullOrWhiteSpace(json)
                    ? null
                    : JsonSerializer.Deserialize<StudentCodeGenerationConfiguration>(json, JsonOptions);
                // A configuration is used only if its Format contains {SEQ}, compared
                // case-insensitively. Without it every student would get the same code. The other
                // fields are then repaired: a blank ScopeMode becomes Global, a null Prefix
                // becomes empty, padding is clamped to 1–12, the start is at least 1, and a
                // non-positive SlotSize becomes 100.
                return configuration is not null &&
                       !string.IsNullOrWhiteSpace(configuration.Format) &&
                       configuration.Format.Contains("{SEQ}", StringComparison.OrdinalIgnoreCase)
                    ? configuration with
                    {
                        ScopeMode = string.IsNullOrWhiteSpace(configuration.ScopeMode) ? "Global" : configuration.ScopeMode,
                        Prefix = configuration.Prefix ?? string.Empty,
                        SequencePadding = Math.Clamp(configuration.SequencePadding, 1, 12),
                        StartingNumber = Math.Max(configuration.StartingNumber, 1),
                        SlotSize = configuration.SlotSize > 0 ? configuration.SlotSize : 100,
                    }
                    : Default;
            }
            catch (JsonException)
            {
                // Malformed JSON is absorbed here, so a broken setting falls back to the default
                // instead of blocking admissions.
                return Default;
            }
        }

        /// <summary>
        /// Only the Campus, Grade and Section modes reserve a numbered block per scope. Any other
        /// mode text, including Global or an unknown word, counts as one global sequence.
        /// </summary>
        public bool UsesSlots =>
            ScopeMode.Equals("Campus", StringComparison.OrdinalIgnoreCase) ||
            ScopeMode.Equals("Grade", StringComparison.OrdinalIgnoreCase) ||
            ScopeMode.Equals("Section", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Builds the counter row's key from the scope. Unknown modes fall to GLOBAL, and Section
        /// mode without a section id throws. The key prefix differs between slot and non-slot
        /// modes, so switching modes starts a new counter instead of continuing the old one.
        /// </summary>
        public string GetSequenceKey(long campusId, long gradeLevelId, long? sectionId)
        {
            var scope = ScopeMode.ToUpperInvariant() switch
            {
                "CAMPUS" => $"C{campusId}",
                "GRADE" => $"C{campusId}.G{gradeLevelId}",
                "SECTION" when sectionId.HasValue => $"C{campusId}.G{gradeLevelId}.S{sectionId}",
                "SECTION" => throw new InvalidOperationException(
                    "A section is required when student codes are section-wise."),
                _ => "GLOBAL",
            };
            // For example, Section mode for campus 3, grade 7 and section 4 yields
            // StudentCode.SlotSequence.C3.G7.S4.
            return $"{(UsesSlots ? "StudentCode.SlotSequence" : "StudentCode.Sequence")}.{scope}";
        }

        /// <summary>
        /// The slot key combines the mode prefix with the same scope text the sequence key uses,
        /// for example StudentCode.Slot.GRADE.C3.G7.
        /// </summary>
        public string GetSlotKey(long campusId, long gradeLevelId, long? sectionId) =>
            GetSlotKeyPrefix() + GetScopeKey(campusId, gradeLevelId, sectionId);

        /// <summary>
        /// The onboarding SQL counts rows that start with this prefix to assign the next slot
        /// index. Slots are therefore numbered separately for each mode.
        /// </summary>
        public string GetSlotKeyPrefix() => "StudentCode.Slot." + ScopeMode.ToUpperInvariant() + ".";

        /// <summary>
        /// The checked arithmetic throws OverflowException instead of wrapping when a large index
        /// times SlotSize exceeds the range of long. For example, StartingNumber 1 with SlotSize
        /// 100 puts index 5 at 501.
        /// </summary>
        public long GetSlotStart(long slotIndex) =>
            UsesSlots ? checked(StartingNumber + slotIndex * SlotSize) : StartingNumber;

        private string GetScopeKey(long campusId, long gradeLevelId, long? sectionId) =>
            ScopeMode.ToUpperInvariant() switch
            {
                "CAMPUS" => $"C{campusId}",
                "GRADE" => $"C{campusId}.G{gradeLevelId}",
                "SECTION" when sectionId.HasValue => $"C{campusId}.G{gradeLevelId}.S{sectionId}",
                "SECTION" => throw new InvalidOperationException(
                    "A section is required when student codes are section-wise."),
                _ => "GLOBAL",
            };

        /// <summary>
        /// Builds the final code from Format, the placement names and the reserved number, then
        /// normalizes the hyphens. The result must be 1 to 50 characters long, or it throws.
        /// </summary>
        public string FormatCode(StudentCodeContext context, long sequence)
        {
            // In slot modes, the campus, grade and section tokens are removed from the format. The
            // slot itself already tells the scopes apart. For example, "{PREFIX}-{CAMPUS}-{SEQ}"
            // becomes "{PREFIX}--{SEQ}", and the empty part is dropped further on.
            var format = UsesSlots
                ? Format
                    .Replace("{CAMPUS}", string.Empty, StringComparison.OrdinalIgnoreCase)
                    .Replace("{GRADE}", string.Empty, StringComparison.OrdinalIgnoreCase)
                    .Replace("{SECTION}", string.Empty, StringComparison.OrdinalIgnoreCase)
                : Format;
            // Tokens are replaced case-insensitively. Names pass through CleanToken, a missing
            // section becomes NA, and the number is zero-padded. With the default format, prefix
            // STU, padding 5, sequence 42 and a year name whose digits are 12345678, the text is
            // STU-34-78-00042 before it is split on hyphens.
            var tokens = format.Replace("{PREFIX}", CleanToken(Prefix), StringComparison.OrdinalIgnoreCase)
                .Replace("{CAMPUS}", CleanToken(context.CampusCode), StringComparison.OrdinalIgnoreCase)
                .Replace("{GRADE}", CleanToken(context.GradeName), StringComparison.OrdinalIgnoreCase)
                .Replace("{SECTION}", CleanToken(context.SectionName ?? "NA"), StringComparison.OrdinalIgnoreCase)
                .Replace("{YEAR}", CompactAcademicYear(context.YearName), StringComparison.OrdinalIgnoreCase)
                .Replace("{SEQ}", sequence.ToString($"D{Math.Clamp(SequencePadding, 1, 12)}"), StringComparison.OrdinalIgnoreCase)
                .Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Rejoining the split parts collapses the doubled hyphens and the leading or trailing
            // hyphens that empty tokens leave behind. For example, "STU--01200" becomes
            // "STU-01200".
            var code = string.Join("-", tokens);
            // Only the length of the assembled code is checked, not whether it is unique.
            if (string.IsNullOrWhiteSpace(code) || code.Length > 50)
                throw new InvalidOperationException("The configured student code format must produce between 1 and 50 characters.");
            return code;
        }

        /// <summary>
        /// Keeps only letters and digits and uppercases them, so spaces and punctuation in campus
        /// or grade names disappear. For example, a grade named "Grade 7" contributes GRADE7.
        /// </summary>
        private static string CleanToken(string value) =>
            new string(value.Where(char.IsLetterOrDigit).ToArray())
                .ToUpperInvariant();

        /// <summary>
        /// With at least eight digits in the year name, the result is digits 3–4 and 7–8 joined by
        /// a hyphen. For example, the digits 12345678 give 34-78. Shorter names are cleaned like
        /// any other token.
        /// </summary>
        private static string CompactAcademicYear(string value)
        {
            var digits = new string(value.Where(char.IsDigit).ToArray());
            return digits.Length >= 8 ? $"{digits.Substring(2, 2)}-{digits.Substring(6, 2)}" : CleanToken(value);
        }

        /// <summary>
        /// The web defaults match property names case-insensitively, so camelCase keys in the
        /// stored JSON bind to these PascalCase parameters.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
        /// <summary>
        /// Used whenever the setting is missing, unreadable or has no {SEQ}: one global sequence
        /// starting at 1, prefix STU, and five-digit numbers.
        /// </summary>
        private static StudentCodeGenerationConfiguration Default { get; } = new("Global", "{PREFIX}-{YEAR}-{SEQ}", "STU", 5, 1, 100);
    }

    /// <summary>
    /// Row shape for the transfer list. The campus and grade names arrive as '-' when their rows
    /// are missing, and the section stays null.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    private sealed record StudentTransferRowData(
        long TransferId,
        long StudentId,
        string StudentCode,
        string StudentName,
        string FromCampus,
        string ToCampus,
        string ToGrade,
        string? ToSection,
        DateTime TransferDate,
        string? Reason);

    /// <summary>
    /// Row shape for the student list. IsActive is computed in SQL from IsDeactivated, not read
    /// from Status.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    private sealed record StudentRowData(
        long StudentId,
        string StudentCode,
        string StudentName,
        long CampusId,
        string CampusName,
        long GradeLevelId,
        string GradeName,
        long? SectionId,
        string? SectionName,
        string? RollNumber,
        DateTime AdmissionDate,
        bool IsActive,
        string AdmissionNumber);
    /// <summary>
    /// Row shape for the inquiry list. Every desired placement id and name is nullable, because an
    /// inquiry may name no campus, grade or section.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    private sealed record StudentInquiryRowData(
        long InquiryId,
        DateTime InquiryDate,
        string ParentName,
        string ParentPhone,
        string? ParentEmail,
        string StudentName,
        long? DesiredCampusId,
        string? CampusName,
        long? DesiredGradeLevelId,
        string? GradeName,
        long? DesiredSectionId,
        string? SectionName,
        string? Message,
        string Status);

    /// <summary>
    /// Row shape for the promotion list. Missing target names arrive as '-', and a missing section
    /// stays null.
    /// </summary>
    [SuppressMessage(
        "Security", "CA1812:Avoid uninstantiated internal classes",
        Justification = "Instantiated by Dapper query materialization.")]
    private sealed record StudentPromotionRowData(
        long PromotionId,
        long StudentId,
        string StudentCode,
        string StudentName,
        string ToAcademicYear,
        string ToCampus,
        string ToGrade,
        string? ToSection,
        DateTime PromotedOn,
        string? Remarks);
    /// <summary>
    /// A single insert with no transaction. Status and the desired placement are stored as the
    /// request gives them, and the response carries the new InquiryID labelled StudentInquiry.
    /// </summary>
    public async Task<StudentEntityCreatedResponse> CreateStudentInquiryAsync(
        CreateStudentInquiryRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.StudentInquiry (
                InquiryDate, ParentName, ParentPhone, ParentEmail, StudentName,
                DesiredCampusID, DesiredGradeLevelID, DesiredSectionID, Message, Status)
            OUTPUT INSERTED.InquiryID
            VALUES (
                @InquiryDate, @ParentName, @ParentPhone, @ParentEmail, @StudentName,
                @DesiredCampusId, @DesiredGradeLevelId, @DesiredSectionId, @Message, @Status);
            """,
            new
            {
                InquiryDate = request.InquiryDate.ToDateTime(TimeOnly.MinValue),
                request.ParentName,
                request.ParentPhone,
                request.ParentEmail,
                request.StudentName,
                request.DesiredCampusId,
                request.DesiredGradeLevelId,
                request.DesiredSectionId,
                request.Message,
                request.Status,
            },
            cancellationToken: cancellationToken).ConfigureAwait(false);
        return new StudentEntityCreatedResponse(id, "StudentInquiry");
    }

    /// <summary>
    /// Overwrites every editable column. The result is true only when a row with that id existed
    /// and was updated.
    /// </summary>
    public async Task<bool> UpdateStudentInquiryAsync(
        long inquiryId,
        CreateStudentInquiryRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var updated = await connection.ExecuteAsync(
            """
            UPDATE core.StudentInquiry
            SET InquiryDate = @InquiryDate,
                ParentName = @ParentName,
                ParentPhone = @ParentPhone,
                ParentEmail = @ParentEmail,
                StudentName = @StudentName,
                DesiredCampusID = @DesiredCampusId,
                DesiredGradeLevelID = @DesiredGradeLevelId,
                DesiredSectionID = @DesiredSectionId,
                Message = @Message,
                Status = @Status
            WHERE InquiryID = @InquiryId;
            """,
            new
            {
                InquiryId = inquiryId,
                InquiryDate = request.InquiryDate.ToDateTime(TimeOnly.MinValue),
                request.ParentName,
                request.ParentPhone,
                request.ParentEmail,
                request.StudentName,
                request.DesiredCampusId,
                request.DesiredGradeLevelId,
                request.DesiredSectionId,
                request.Message,
                request.Status,
            },
            cancellationToken: cancellationToken).ConfigureAwait(false);
        return updated > 0;
    }

    /// <summary>
    /// Records the promotion and moves the student into the target year in one transaction, so the
    /// promotion row, the enrollment changes and the student's current placement commit together or
    /// not at all.
    /// </summary>
    public async Task<StudentEntityCreatedResponse> CreateStudentPromotionAsync(
        CreateStudentPromotionRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();

        // The promotion row keeps the source enrollment id, which may be null, together with the
        // target placement. It is written before the enrollments change.
        var promotionId = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.StudentPromotion (
                StudentID, FromEnrollmentID, ToAcademicYearID, ToCampusID,
                ToGradeLevelID, ToSectionID, PromotedOn, Remarks)
            OUTPUT INSERTED.PromotionID
            VALUES (
                @StudentId, @FromEnrollmentId, @ToAcademicYearId, @ToCampusId,
                @ToGradeLevelId, @ToSectionId, @PromotedOn, @Remarks);
            """,
            new
            {
                request.StudentId,
                request.FromEnrollmentId,
                request.ToAcademicYearId,
                request.ToCampusId,
                request.ToGradeLevelId,
                request.ToSectionId,
                PromotedOn = request.PromotedOn.ToDateTime(TimeOnly.MinValue),
                request.Remarks,
            },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // First, active enrollments in other years are closed as Completed. With FromEnrollmentId
        // null, all of them are closed; otherwise only that one. The target year is excluded so
        // that its enrollment is not closed just before it is reused. An existing enrollment in
        // the target year is then reactivated with the new placement. Otherwise a new one is
        // inserted, copying the student's current roll number and using the promotion date as its
        // admission date.
        await connection.ExecuteAsync(
            """
            UPDATE core.StudentEnrollment
            SET Status = N'Completed',
                ExitDate = @PromotedOn,
                ExitReason = N'Promoted to next academic session'
            WHERE StudentID = @StudentId
              AND Status = N'Active'
              AND AcademicYearID <> @ToAcademicYearId
              AND (@FromEnrollmentId IS NULL OR EnrollmentID = @FromEnrollmentId);

            IF EXISTS (
                SELECT 1 FROM core.StudentEnrollment
                WHERE StudentID = @StudentId AND AcademicYearID = @ToAcademicYearId
            )
            BEGIN
                UPDATE core.StudentEnrollment
                SET CampusID = @ToCampusId,
                    GradeLevelID = @ToGradeLevelId,
                    SectionID = @ToSectionId,
                    Status = N'Active',
                    ExitDate = NULL,
                    ExitReason = NULL
                WHERE StudentID = @StudentId AND AcademicYearID = @ToAcademicYearId;
            END
            ELSE
            BEGIN
                INSERT INTO core.StudentEnrollment (
                    StudentID, AcademicYearID, CampusID, GradeLevelID, SectionID,
                    RollNumber, AdmissionDate, Status)
                SELECT
                    @StudentId, @ToAcademicYearId, @ToCampusId, @ToGradeLevelId, @ToSectionId,
                    RollNumberCurrent, @PromotedOn, N'Active'
                FROM core.Student
                WHERE StudentID = @StudentId;
            END
            """,
            new
            {
                request.StudentId,
                request.FromEnrollmentId,
                request.ToAcademicYearId,
                request.ToCampusId,
                request.ToGradeLevelId,
                request.ToSectionId,
                PromotedOn = request.PromotedOn.ToDateTime(TimeOnly.MinValue),
            },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // The request is passed directly as the parameters, and Dapper binds its ToCampusId,
        // ToGradeLevelId, ToSectionId and StudentId properties by name.
        await connection.ExecuteAsync(
            """
            UPDATE core.Student
            SET CurrentCampusID = @ToCampusId,
                CurrentGradeLevelID = @ToGradeLevelId,
                CurrentSectionID = @ToSectionId
            WHERE StudentID = @StudentId;
            """,
            request,
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        return new StudentEntityCreatedResponse(promotionId, "StudentPromotion");
    }

    /// <summary>
    /// Records a transfer and moves the student's current placement in one transaction. The
    /// academic year is unchanged. FromCampusId is stored as the request gives it and is not
    /// checked against the student's current campus.
    /// </summary>
    public async Task<StudentEntityCreatedResponse> CreateStudentTransferAsync(
        CreateStudentTransferRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();

        var transferId = await connection.ExecuteScalarAsync<long>(
            """
            INSERT INTO core.StudentTransfer (
                StudentID, FromCampusID, ToCampusID, FromEnrollmentID,
                ToGradeLevelID, ToSectionID, TransferDate, Reason)
            OUTPUT INSERTED.TransferID
            VALUES (
                @StudentId, @FromCampusId, @ToCampusId, @FromEnrollmentId,
                @ToGradeLevelId, @ToSectionId, @TransferDate, @Reason);
            """,
            new
            {
                request.StudentId,
                request.FromCampusId,
                request.ToCampusId,
                request.FromEnrollmentId,
                request.ToGradeLevelId,
                request.ToSectionId,
                TransferDate = request.TransferDate.ToDateTime(TimeOnly.MinValue),
                request.Reason,
            },
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // Both the Student row and the newest active enrollment take the target campus, grade and
        // section. If there is no active enrollment, only the Student row changes.
        await connection.ExecuteAsync(
            """
            UPDATE core.Student
            SET CurrentCampusID = @ToCampusId,
                CurrentGradeLevelID = @ToGradeLevelId,
                CurrentSectionID = @ToSectionId
            WHERE StudentID = @StudentId;

            UPDATE core.StudentEnrollment
            SET CampusID = @ToCampusId,
                GradeLevelID = @ToGradeLevelId,
                SectionID = @ToSectionId
            WHERE EnrollmentID = (
                SELECT TOP (1) EnrollmentID FROM core.StudentEnrollment
                WHERE StudentID = @StudentId AND Status = N'Active' ORDER BY EnrollmentID DESC
            );
            """,
            request,
            transaction,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        return new StudentEntityCreatedResponse(transferId, "StudentTransfer");
    }

    /// <summary>
    /// Newest transfers come first. A non-super-admin sees a transfer when they have active access
    /// to its source campus, its target campus or the student's current campus.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentTransferRowResponse>> GetStudentTransfersAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<StudentTransferRowData>(
            """
            SELECT t.TransferID AS TransferId,
                   t.StudentID AS StudentId,
                   s.StudentCode,
                   CONCAT(ISNULL(p.FirstName, N''), CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS StudentName,
                   ISNULL(fc.CampusName, N'-') AS FromCampus,
                   ISNULL(tc.CampusName, N'-') AS ToCampus,
                   ISNULL(g.GradeName, N'-') AS ToGrade,
                   sec.SectionName AS ToSection,
                   t.TransferDate,
                   t.Reason
            FROM core.StudentTransfer t
            INNER JOIN core.Student s ON s.StudentID = t.StudentID
            INNER JOIN core.Person p ON p.PersonID = s.PersonID
            LEFT JOIN core.Campus fc ON fc.CampusID = t.FromCampusID
            LEFT JOIN core.Campus tc ON tc.CampusID = t.ToCampusID
            LEFT JOIN core.GradeLevel g ON g.GradeLevelID = t.ToGradeLevelID
            LEFT JOIN core.Section sec ON sec.SectionID = t.ToSectionID
            WHERE @IsSuperAdmin = 1 OR EXISTS (
                        SELECT 1 FROM security.UserCampusAccess access
                        WHERE access.UserID = @UserId AND access.IsActive = 1
                          AND access.CampusID IN (t.FromCampusID, t.ToCampusID, s.CurrentCampusID))
            ORDER BY t.TransferID DESC;
            """,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken).ConfigureAwait(false);

        // DateOnly.FromDateTime drops the time part, which the writers always set to midnight.
        return rows.Select(v => new StudentTransferRowResponse(
            v.TransferId,
            v.StudentId,
            v.StudentCode,
            v.StudentName,
            v.FromCampus,
            v.ToCampus,
            v.ToGrade,
            v.ToSection,
            DateOnly.FromDateTime(v.TransferDate),
            v.Reason)).ToArray();
    }

    /// <summary>
    /// Lists parents with the students they may see. A non-super-admin sees only parents that have
    /// at least one active, non-deactivated linked student on a campus the user can access, and
    /// only those students appear in the parent's scope list.
    /// </summary>
    public async Task<IReadOnlyCollection<ParentRowResponse>> GetParentsAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        // Turns one parent's rows into a response. Rows without a student are skipped, so a parent
        // with no visible student gets an empty array. Duplicate scope entries are removed with
        // Distinct.
        static ParentRowResponse ToResponse(IGrouping<(long ParentId, string? ParentCode, string? ParentName, string? Email, string? PrimaryPhone, string? Profession, bool IsActive), ParentScopeRow> group) =>
            new(
                group.Key.ParentId,
                group.Key.ParentCode!,
                group.Key.ParentName!,
                group.Key.Email,
                group.Key.PrimaryPhone,
                group.Key.Profession,
                group.Key.IsActive,
                group
                    .Where(row => row.StudentId.HasValue)
                    .Select(row => new ParentStudentScopeResponse(
                        row.StudentId!.Value,
                        row.CampusId!.Value,
                        row.GradeLevelId!.Value,
                        row.SectionId))
                    .Distinct()
                    .ToArray());

        // The student join repeats the access check inside its ON clause. A linked student on an
        // inaccessible campus therefore yields null student columns instead of removing the
        // parent's row, and the WHERE clause separately decides whether the parent is listed at
        // all.
        var rows = await QueryAsync<ParentScopeRow>(
            """
            SELECT pr.ParentID AS ParentId,
                   pr.ParentCode,
                   CONCAT(ISNULL(p.FirstName, N''), CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS ParentName,
                   p.Email,
                   p.PrimaryPhone,
                   pr.Profession,
                   pr.IsActive,
                   student.StudentID AS StudentId,
                   student.CurrentCampusID AS CampusId,
                   student.CurrentGradeLevelID AS GradeLevelId,
                   student.CurrentSectionID AS SectionId
            FROM core.Parent pr
            INNER JOIN core.Person p ON p.PersonID = pr.PersonID
            LEFT JOIN core.ParentStudent parentStudent ON parentStudent.ParentID=pr.ParentID AND parentStudent.IsActive=1
            LEFT JOIN core.Student student ON student.StudentID=parentStudent.StudentID AND student.Status=N'Active' AND student.IsDeactivated=0
              AND (@IsSuperAdmin = 1 OR EXISTS (
                    SELECT 1 FROM security.UserCampusAccess access
                    WHERE access.UserID = @UserId AND access.CampusID = student.CurrentCampusID AND access.IsActive = 1))
            WHERE @IsSuperAdmin = 1
               OR EXISTS (
                    SELECT 1 FROM security.UserCampusAccess access
                    INNER JOIN core.ParentStudent ps ON ps.ParentID = pr.ParentID AND ps.IsActive = 1
                    INNER JOIN core.Student st ON st.StudentID = ps.StudentID AND st.Status = N'Active' AND st.IsDeactivated = 0
                    WHERE access.UserID = @UserId AND access.CampusID = st.CurrentCampusID AND access.IsActive = 1)
            ORDER BY pr.ParentID DESC;
            """,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken).ConfigureAwait(false);

        // Grouping on every parent column merges the per-student rows into one entry per parent.
        // GroupBy keeps the order in which keys first appear, so the result stays newest parent
        // first.
        return rows.GroupBy(row =>
                (row.ParentId, row.ParentCode, row.ParentName, row.Email, row.PrimaryPhone, row.Profession, row.IsActive))
            .Select(ToResponse)
            .ToArray();
    }

    /// <summary>
    /// Deactivated students are included but flagged with IsActive false. Access is decided by each
    /// student's current campus, and the newest students are listed first.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentOnboardingRowResponse>> GetStudentsAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<StudentRowData>(
            """
            SELECT s.StudentID AS StudentId,
                   s.StudentCode,
                   CONCAT(ISNULL(p.FirstName, N''), CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS StudentName,
                s.CurrentCampusID AS CampusId,
                   ISNULL(c.CampusName, N'-') AS CampusName,
                s.CurrentGradeLevelID AS GradeLevelId,
                   ISNULL(g.GradeName, N'-') AS GradeName,
                s.CurrentSectionID AS SectionId,
                   sec.SectionName AS SectionName,
                   s.RollNumberCurrent AS RollNumber,
                   s.AdmissionDate,
                   CASE WHEN s.IsDeactivated = 0 THEN CAST(1 AS bit) ELSE CAST(0 AS bit) END AS IsActive,
                   s.AdmissionNumber
            FROM core.Student s
            INNER JOIN core.Person p ON p.PersonID = s.PersonID
            LEFT JOIN core.Campus c ON c.CampusID = s.CurrentCampusID
            LEFT JOIN core.GradeLevel g ON g.GradeLevelID = s.CurrentGradeLevelID
            LEFT JOIN core.Section sec ON sec.SectionID = s.CurrentSectionID
            WHERE @IsSuperAdmin = 1 OR EXISTS (
                        SELECT 1 FROM security.UserCampusAccess access
                        WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1)
            ORDER BY s.StudentID DESC;
            """,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken).ConfigureAwait(false);

        // AdmissionDate is reduced to a DateOnly. The other fields pass through unchanged.
        return rows.Select(v => new StudentOnboardingRowResponse(
            v.StudentId,
            v.StudentCode,
            v.StudentName,
            v.CampusId,
            v.CampusName,
            v.GradeLevelId,
            v.GradeName,
            v.SectionId,
            v.SectionName,
            v.RollNumber,
            DateOnly.FromDateTime(v.AdmissionDate),
            v.IsActive,
            v.AdmissionNumber)).ToArray();
    }

    /// <summary>
    /// The inner joins require an active enrollment with an existing academic year, campus and
    /// grade, so a student without one returns null, as does a student the caller may not access.
    /// The newest active enrollment is ordered first. The guardian names are built without a
    /// trailing space when the last name is blank.
    /// </summary>
    public Task<StudentAdmissionFormResponse?> GetStudentAdmissionFormAsync(
        long studentId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken) =>
        QuerySingleOrDefaultAsync<StudentAdmissionFormResponse>(
            """
            SELECT s.StudentID AS StudentId,
                   s.StudentCode,
                   s.AdmissionNumber,
                   s.AdmissionDate,
                   CONCAT(ISNULL(p.FirstName, N''), CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS StudentName,
                   p.DateOfBirth,
                   p.Gender,
                   p.NationalId,
                   p.PrimaryPhone,
                   p.Email,
                   p.AddressLine1 AS Address,
                   p.Religion,
                   p.BloodGroup,
                   c.CampusName,
                   g.GradeName,
                   sec.SectionName,
                   ay.YearName AS AcademicYear,
                   e.RollNumber,
                   s.FeeDiscountPercent,
                   s.IsOrphan,
                   father.ParentName AS FatherName,
                   father.PrimaryPhone AS FatherPhone,
                   father.NationalId AS FatherNationalId,
                   father.Occupation AS FatherOccupation,
                   mother.ParentName AS MotherName,
                   mother.PrimaryPhone AS MotherPhone,
                   mother.NationalId AS MotherNationalId,
                mother.Occupation AS MotherOccupation,
                photo.ContentType AS PhotoContentType,
                photo.FileContent AS PhotoContent
            FROM core.Student s
            INNER JOIN core.Person p ON p.PersonID = s.PersonID
            INNER JOIN core.StudentEnrollment e ON e.StudentID = s.StudentID AND e.Status = N'Active'
            INNER JOIN core.AcademicYear ay ON ay.AcademicYearID = e.AcademicYearID
            INNER JOIN core.Campus c ON c.CampusID = e.CampusID
            INNER JOIN core.GradeLevel g ON g.GradeLevelID = e.GradeLevelID
            LEFT JOIN core.Section sec ON sec.SectionID = e.SectionID
            OUTER APPLY (
                SELECT TOP (1)
                       CONCAT(ISNULL(pp.FirstName, N''), CASE WHEN ISNULL(pp.LastName, N'') = N'' THEN N'' ELSE N' ' + pp.LastName END) AS ParentName,
                       pp.PrimaryPhone, pp.NationalId, pr.Occupation
                FROM core.ParentStudent ps
                INNER JOIN core.Parent pr ON pr.ParentID = ps.ParentID
                INNER JOIN core.Person pp ON pp.PersonID = pr.PersonID
                WHERE ps.StudentID = s.StudentID AND ps.RelationshipType = N'Father' AND ps.IsActive = 1
                ORDER BY ps.GuardianPriority, ps.ParentStudentID
            ) father
            OUTER APPLY (
                SELECT TOP (1)
                       CONCAT(ISNULL(pp.FirstName, N''), CASE WHEN ISNULL(pp.LastName, N'') = N'' THEN N'' ELSE N' ' + pp.LastName END) AS ParentName,
                       pp.PrimaryPhone, pp.NationalId, pr.Occupation
                FROM core.ParentStudent ps
                INNER JOIN core.Parent pr ON pr.ParentID = ps.ParentID
                INNER JOIN core.Person pp ON pp.PersonID = pr.PersonID
                WHERE ps.StudentID = s.StudentID AND ps.RelationshipType = N'Mother' AND ps.IsActive = 1
                ORDER BY ps.GuardianPriority, ps.ParentStudentID
            ) mother
            OUTER APPLY (
                SELECT TOP (1) sd.ContentType, sd.FileContent
                FROM core.StudentDocument sd
                WHERE sd.StudentID = s.StudentID AND sd.DocumentType = N'Photo'
                ORDER BY sd.StudentDocumentID DESC
            ) photo
            WHERE s.StudentID = @StudentId
              AND (@IsSuperAdmin = 1 OR EXISTS (
                    SELECT 1 FROM security.UserCampusAccess access
                    WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1))
            ORDER BY e.EnrollmentID DESC;
            """,
            new { StudentId = studentId, UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken);

    /// <summary>
    /// Non-super-admins see only inquiries whose desired campus is set and accessible to them.
    /// Inquiries with no campus are visible to super-admins alone.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentInquiryRowResponse>> GetStudentInquiriesAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<StudentInquiryRowData>(
            """
            SELECT i.InquiryID AS InquiryId,
                   i.InquiryDate,
                   i.ParentName,
                   i.ParentPhone,
                i.ParentEmail,
                   i.StudentName,
                i.DesiredCampusID AS DesiredCampusId,
                   c.CampusName,
                i.DesiredGradeLevelID AS DesiredGradeLevelId,
                   g.GradeName,
                i.DesiredSectionID AS DesiredSectionId,
                sec.SectionName,
                i.Message,
                   i.Status
            FROM core.StudentInquiry i
            LEFT JOIN core.Campus c ON c.CampusID = i.DesiredCampusID
            LEFT JOIN core.GradeLevel g ON g.GradeLevelID = i.DesiredGradeLevelID
            LEFT JOIN core.Section sec ON sec.SectionID = i.DesiredSectionID
            WHERE @IsSuperAdmin = 1
               OR (i.DesiredCampusID IS NOT NULL AND EXISTS (
                        SELECT 1 FROM security.UserCampusAccess access
                        WHERE access.UserID = @UserId AND access.CampusID = i.DesiredCampusID AND access.IsActive = 1))
            ORDER BY i.InquiryID DESC;
            """,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken).ConfigureAwait(false);

        return rows.Select(v => new StudentInquiryRowResponse(
            v.InquiryId,
            DateOnly.FromDateTime(v.InquiryDate),
            v.ParentName,
            v.ParentPhone,
            v.ParentEmail,
            v.StudentName,
            v.DesiredCampusId,
            v.CampusName,
            v.DesiredGradeLevelId,
            v.GradeName,
            v.DesiredSectionId,
            v.SectionName,
            v.Message,
            v.Status)).ToArray();
    }

    /// <summary>
    /// A promotion is visible when the user can access either its target campus or the student's
    /// current campus. The newest promotions are listed first.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentPromotionRowResponse>> GetStudentPromotionsAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<StudentPromotionRowData>(
            """
            SELECT pm.PromotionID AS PromotionId,
                   pm.StudentID AS StudentId,
                   s.StudentCode,
                   CONCAT(ISNULL(p.FirstName, N''), CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS StudentName,
                   ISNULL(ay.YearName, N'-') AS ToAcademicYear,
                   ISNULL(c.CampusName, N'-') AS ToCampus,
                   ISNULL(g.GradeName, N'-') AS ToGrade,
                   sec.SectionName AS ToSection,
                   pm.PromotedOn,
                   pm.Remarks
            FROM core.StudentPromotion pm
            INNER JOIN core.Student s ON s.StudentID = pm.StudentID
            INNER JOIN core.Person p ON p.PersonID = s.PersonID
            LEFT JOIN core.AcademicYear ay ON ay.AcademicYearID = pm.ToAcademicYearID
            LEFT JOIN core.Campus c ON c.CampusID = pm.ToCampusID
            LEFT JOIN core.GradeLevel g ON g.GradeLevelID = pm.ToGradeLevelID
            LEFT JOIN core.Section sec ON sec.SectionID = pm.ToSectionID
            WHERE @IsSuperAdmin = 1 OR EXISTS (
                        SELECT 1 FROM security.UserCampusAccess access
                        WHERE access.UserID = @UserId AND access.IsActive = 1
                          AND access.CampusID IN (pm.ToCampusID, s.CurrentCampusID))
            ORDER BY pm.PromotionID DESC;
            """,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken).ConfigureAwait(false);

        return rows.Select(v => new StudentPromotionRowResponse(
            v.PromotionId,
            v.StudentId,
            v.StudentCode,
            v.StudentName,
            v.ToAcademicYear,
            v.ToCampus,
            v.ToGrade,
            v.ToSection,
            DateOnly.FromDateTime(v.PromotedOn),
            v.Remarks)).ToArray();
    }

    /// <summary>
    /// Deletes one record of a supported kind by id and reports whether the database reported any
    /// rows affected.
    /// </summary>
    public async Task<bool> DeleteStudentAdminEntityAsync(
        string entityKey,
        long entityId,
        CancellationToken cancellationToken)
    {
        // Ids of zero or below return false before a connection is opened.
        if (entityId <= 0)
            return false;
        // The key is trimmed and lowercased, so " Parent " selects the parent case. A null key
        // becomes empty and then fails the switch with the unsupported-entity exception.
        var normalized = (entityKey ?? string.Empty).Trim().ToLowerInvariant();
        // A parent's links are deleted before the parent itself in the same batch. The Person row
        // that the parent pointed to is left in place.
        var sql = normalized switch
        {
            "parent" => "DELETE FROM core.ParentStudent WHERE ParentID = @Id;DELETE FROM core.Parent WHERE ParentID = @Id;",
            "inquiry" => "DELETE FROM core.StudentInquiry WHERE InquiryID = @Id;",
            "promotion" => "DELETE FROM core.StudentPromotion WHERE PromotionID = @Id;",
            "transfer" => "DELETE FROM core.StudentTransfer WHERE TransferID = @Id;",
            _ => throw new InvalidOperationException($"Unsupported student-admin entity '{entityKey}'."),
        };
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // CommandDefinition carries the cancellation token into Dapper. The result is true when
        // the affected-row count reported for the batch is positive.
        return await connection.ExecuteAsync(
            new CommandDefinition(sql, new { Id = entityId }, cancellationToken: cancellationToken)).ConfigureAwait(false) > 0;
    }
}
