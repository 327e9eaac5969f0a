/*
 * Checks academic requests and passes them to the injected repository. The requests cover
 * timetables, teacher allocation, exam terms and grading, study materials and issued school
 * documents. Most methods forward their arguments unchanged, so the caller id and the isSuperAdmin
 * or canViewAll flags are only carried through to the repository. Where a method does check input,
 * it throws ArgumentException before calling the repository, so a rejected request never reaches
 * storage. The only state is the repository reference and the static extension set, and neither is
 * modified after construction.
 */
using System.IO;
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;

namespace BelbeTro.Academics.Application;

public sealed class AcademicService : IAcademicService
{
    /// <summary>
    /// Assigned once in the constructor; every method except GetModuleStatusAsync calls through it.
    /// </summary>
    private readonly IAcademicRepository _repository;
    /// <summary>
    /// The set compares case-insensitively, so "Report.PDF" is accepted as ".pdf". Entries keep the
    /// leading dot because Path.GetExtension returns the extension with its dot. A file name
    /// without an extension is not in the set, so it is rejected.
    /// </summary>
    private static readonly HashSet<string> AllowedStudyMaterialExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".jpg", ".jpeg", ".png", ".gif", ".webp", ".zip", ".txt", ".csv"
    };

    public AcademicService(IAcademicRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Returns a fixed, already-completed task and never calls the repository, so it gives the same
    /// answer whatever state storage is in.
    /// </summary>
    public Task<string> GetModuleStatusAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult("Academics module ready for timetables, exams, marks, and study materials.");
    }

    /// <summary>
    /// The campus filter is optional here; a null campusId is passed through as is rather than
    /// rejected.
    /// </summary>
    public Task<IReadOnlyCollection<ExamTermResponse>> GetExamTermsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        return _repository.GetExamTermsAsync(campusId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<ExamOverviewResponse> GetExamOverviewAsync(
        long? campusId,
        long? gradeLevelId,
        long? examTermId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetExamOverviewAsync(campusId, gradeLevelId, examTermId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<ExamGradeSchemeResponse>> GetExamGradeSchemesAsync(CancellationToken cancellationToken)
    {
        return _repository.GetExamGradeSchemesAsync(cancellationToken);
    }

    public Task<IReadOnlyCollection<ExamGradeScaleResponse>> GetExamGradeScalesAsync(CancellationToken cancellationToken)
    {
        return _repository.GetExamGradeScalesAsync(cancellationToken);
    }

    /// <summary>
    /// Unlike the crosstab, crossover and free-period methods below, this method does no checks of
    /// its own, so a zero or negative id reaches the repository.
    /// </summary>
    public Task<TimetableResponse> GetTimetableAsync(long campusId, long gradeLevelId, long? sectionId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        return _repository.GetTimetableAsync(campusId, gradeLevelId, sectionId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<TimetableReportRowResponse>> GetTimetableReportRowsAsync(
        long? campusId,
        long? academicYearId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetTimetableReportRowsAsync(campusId, academicYearId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<TeacherSubjectCrosstabResponse> GetTeacherSubjectCrosstabAsync(
        long campusId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        // Zero and negative ids both count as missing. For example, campusId 0 throws here before
        // any query is made.
        if (campusId <= 0)
        {
            throw new ArgumentException("Campus is required.");
        }

        return _repository.GetTeacherSubjectCrosstabAsync(campusId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<TeacherPeriodCrossoverResponse> GetTeacherPeriodCrossoverAsync(long campusId, int? dayOfWeek, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        if (campusId <= 0) throw new ArgumentException("Campus is required.");
        // A day outside 1..7 is not an error; it is passed on as null, the same as when no day was
        // given. For example, 3 is passed through, while 0 or 9 becomes null.
        return _repository.GetTeacherPeriodCrossoverAsync(campusId, dayOfWeek is >= 1 and <= 7 ? dayOfWeek : null, userId, isSuperAdmin, cancellationToken);
    }

    public Task<FreePeriodMatchingResponse> GetFreePeriodMatchingAsync(
        long campusId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        if (campusId <= 0)
        {
            throw new ArgumentException("Campus is required.");
        }

        return _repository.GetFreePeriodMatchingAsync(campusId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<CampusWorkingDaysResponse> GetCampusWorkingDaysAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        if (campusId <= 0) throw new ArgumentException("Campus is required.");
        return _repository.GetCampusWorkingDaysAsync(campusId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<bool> SaveCampusWorkingDaysAsync(SaveCampusWorkingDaysRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // Only the campus id is checked; the rest of the request goes to the repository as given.
        if (request.CampusId <= 0) throw new ArgumentException("Campus is required.");
        return _repository.SaveCampusWorkingDaysAsync(request, userId, isSuperAdmin, cancellationToken);
    }

    public Task<int> ReplaceTeacherSubjectAllocationAsync(ReplaceTeacherSubjectAllocationRequest request, CancellationToken cancellationToken)
    {
        // All three ids must be positive. If any one of them is zero or less, the whole request is
        // rejected with a single message.
        if (request.CampusId <= 0 || request.SectionId <= 0 || request.StaffId <= 0)
        {
            throw new ArgumentException("Campus, section, and teacher are required.");
        }

        return _repository.ReplaceTeacherSubjectAllocationAsync(request, cancellationToken);
    }

    public Task<AutoGenerateTimetableResponse> AutoGenerateTimetableAsync(
        AutoGenerateTimetableRequest request,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        if (request.CampusId <= 0)
        {
            throw new ArgumentException("Campus is required.");
        }

        return _repository.AutoGenerateTimetableAsync(request, userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<StudyMaterialResponse>> GetStudyMaterialsAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long? subjectId,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudyMaterialsAsync(campusId, gradeLevelId, sectionId, subjectId, take, userId, isSuperAdmin, cancellationToken);
    }

    public Task<StudyMaterialDocumentResponse?> GetStudyMaterialDocumentAsync(
        long materialId,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudyMaterialDocumentAsync(materialId, userId, canViewAll, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateExamTermAsync(CreateExamTermRequest request, CancellationToken cancellationToken)
    {
        return _repository.CreateExamTermAsync(request, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateExamAsync(CreateExamRequest request, CancellationToken cancellationToken)
    {
        return _repository.CreateExamAsync(request, cancellationToken);
    }

    public Task<ExamMutationResponse> UpdateExamTermAsync(long examTermId, CreateExamTermRequest request, CancellationToken cancellationToken)
    {
        return _repository.UpdateExamTermAsync(examTermId, request, cancellationToken);
    }

    public Task<ExamMutationResponse> DeleteExamTermAsync(long examTermId, CancellationToken cancellationToken)
    {
        return _repository.DeleteExamTermAsync(examTermId, cancellationToken);
    }

    public Task<ExamMutationResponse> UpdateExamAsync(long examId, CreateExamRequest request, CancellationToken cancellationToken)
    {
        return _repository.UpdateExamAsync(examId, request, cancellationToken);
    }

    public Task<ExamMutationResponse> DeleteExamAsync(long examId, CancellationToken cancellationToken)
    {
        return _repository.DeleteExamAsync(examId, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateExamGradeSchemeAsync(CreateExamGradeSchemeRequest request, CancellationToken cancellationToken)
    {
        return _repository.CreateExamGradeSchemeAsync(request, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateExamGradeScaleAsync(CreateExamGradeScaleRequest request, CancellationToken cancellationToken)
    {
        return _repository.CreateExamGradeScaleAsync(request, cancellationToken);
    }

    public Task<ExamMutationResponse> ReplaceExamGradeScaleAsync(ReplaceExamGradeScaleRequest request, CancellationToken cancellationToken)
    {
        return _repository.ReplaceExamGradeScaleAsync(request, cancellationToken);
    }

    public Task<ExamMutationResponse> UpdateExamGradeScaleAsync(long gradeScaleId, CreateExamGradeScaleRequest request, CancellationToken cancellationToken)
    {
        return _repository.UpdateExamGradeScaleAsync(gradeScaleId, request, cancellationToken);
    }

    public Task<ExamMutationResponse> DeleteExamGradeScaleAsync(long gradeScaleId, CancellationToken cancellationToken)
    {
        return _repository.DeleteExamGradeScaleAsync(gradeScaleId, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateExamMarkAsync(CreateExamMarkRequest request, CancellationToken cancellationToken)
    {
        return _repository.CreateExamMarkAsync(request, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateTimetableAsync(CreateTimetableRequest request, CancellationToken cancellationToken)
    {
        return _repository.CreateTimetableAsync(request, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateTimetableSlotAsync(CreateTimetableSlotRequest request, CancellationToken cancellationToken)
    {
        return _repository.CreateTimetableSlotAsync(request, cancellationToken);
    }

    public Task<int> GenerateTimetableSlotsAsync(long timetableId, GenerateTimetableSlotsRequest request, CancellationToken cancellationToken)
    {
        return _repository.GenerateTimetableSlotsAsync(timetableId, request, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> UpdateTimetableSlotAsync(long slotId, UpdateTimetableSlotRequest request, CancellationToken cancellationToken)
    {
        return _repository.UpdateTimetableSlotAsync(slotId, request, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> AssignFreePeriodSlotAsync(AssignFreePeriodSlotRequest request, CancellationToken cancellationToken)
    {
        if (request.SlotId <= 0 || request.StaffId <= 0)
        {
            throw new ArgumentException("Slot and teacher are required.");
        }

        return _repository.AssignFreePeriodSlotAsync(request, cancellationToken);
    }

    public Task<AcademicEntityCreatedResponse> CreateStudyMaterialAsync(
        CreateStudyMaterialRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // The checks run in a fixed order: required fields, then a content source, then the
        // publishing rule, then the file details. The first check that fails decides the message.
        // A title that is only whitespace counts as missing.
        if (request.AcademicYearId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0 || string.IsNullOrWhiteSpace(request.Title))
        {
            throw new ArgumentException("Academic year, campus, grade, and title are required.");
        }

        // Either a file or a non-blank URL is enough. If both are given, the file checks below
        // still apply.
        if (request.File is null && string.IsNullOrWhiteSpace(request.ExternalUrl))
        {
            throw new ArgumentException("Upload a document or provide an external URL.");
        }

        // An unpublished material may have no recipients; only publishing needs at least one
        // recipient group.
        if (request.IsPublished && request.RecipientGroupIds.Count == 0)
        {
            throw new ArgumentException("Select at least one recipient group before publishing.");
        }

        if (request.File is not null)
        {
            // This property pattern requires Content to be non-null and between 1 byte and 10 ×
            // 1024 × 1024 = 10,485,760 bytes inclusive. Null or empty content also fails, with the
            // size message. For example, 10,485,761 bytes is rejected and 10,485,760 is accepted.
            if (request.File.Content is not { Length: > 0 and <= 10 * 1024 * 1024 })
            {
                throw new ArgumentException("The uploaded document must be no larger than 10 MB.");
            }
            if (string.IsNullOrWhiteSpace(request.File.FileName) || string.IsNullOrWhiteSpace(request.File.ContentType))
            {
                throw new ArgumentException("The uploaded document name and content type are required.");
            }
            // GetExtension takes the text from the last dot of the file name. For example,
            // "notes.final.PDF" gives ".PDF", which matches the set. Only the name is checked;
            // ContentType just has to be non-blank and is not compared with the extension.
            var extension = Path.GetExtension(request.File.FileName);
            if (!AllowedStudyMaterialExtensions.Contains(extension))
            {
                throw new ArgumentException("Upload a PDF, Office document, image, ZIP, text, or CSV file.");
            }
        }

        return _repository.CreateStudyMaterialAsync(request, userId, cancellationToken);
    }

    public Task<SchoolDocumentResponse> IssueSchoolDocumentAsync(IssueSchoolDocumentRequest request, long userId, CancellationToken cancellationToken)
    {
        // Only these two exact strings are accepted. String constant patterns compare ordinally
        // and case-sensitively, so "schoolleavingcertificate" is rejected.
        if (request.DocumentType is not ("SchoolLeavingCertificate" or "TeacherExperienceLetter"))
        {
            throw new ArgumentException("Select a supported school document type.");
        }

        // A student and a leaving date are required only for a leaving certificate. A teacher
        // letter may omit both.
        if (request.DocumentType == "SchoolLeavingCertificate" && request.StudentId is null)
        {
            throw new ArgumentException("Select a student.");
        }

        if (request.DocumentType == "SchoolLeavingCertificate" && request.LeavingDate is null)
        {
            throw new ArgumentException("Enter the student's leaving date.");
        }

        // This check runs for any document type whenever a leaving date is present. Only a date
        // strictly later than the issue date fails, so a leaving date equal to the issue date
        // passes.
        if (request.LeavingDate is not null && request.LeavingDate.Value > request.IssueDate)
        {
            throw new ArgumentException("Leaving date cannot be after the issue date.");
        }

        // A teacher letter must name a staff member. Its experience end date is optional, but if
        // given it is held to the same rule as the leaving date.
        if (request.DocumentType == "TeacherExperienceLetter" && request.StaffId is null)
        {
            throw new ArgumentException("Select a teacher.");
        }

        if (request.ExperienceEndDate is not null && request.ExperienceEndDate.Value > request.IssueDate)
        {
            throw new ArgumentException("Experience end date cannot be after the issue date.");
        }

        // This applies to both document types, and a value that is only whitespace counts as
        // missing.
        if (string.IsNullOrWhiteSpace(request.Purpose) || string.IsNullOrWhiteSpace(request.SignatoryName) || string.IsNullOrWhiteSpace(request.SignatoryTitle))
        {
            throw new ArgumentException("Purpose and signatory details are required.");
        }

        return _repository.IssueSchoolDocumentAsync(request, userId, cancellationToken);
    }
}
