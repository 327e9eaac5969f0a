/*
 * Provides student administration operations as a service over one injected repository: summary
 * lookup, creating and updating parents, students, inquiries, promotions and transfers, listing
 * them, and deleting entities. Only the summary lookup has logic of its own. It turns a missing
 * record into an exception and maps the record into a response. Every other method returns the
 * repository's task directly. The repository is the only state, so calls need no particular order.
 */
using BelbeTro.Students.Contracts;

namespace BelbeTro.Students.Application;

public sealed class StudentsService : IStudentsService
{
    /// <summary>
    /// This is the only dependency. It is set once in the constructor, and every method routes
    /// through it.
    /// </summary>
    private readonly IStudentsRepository _repository;

    public StudentsService(IStudentsRepository repository)
    {
        _repository = repository;
    }

    public async Task<StudentSummaryResponse> GetSummaryAsync(long studentId, CancellationToken cancellationToken)
    {
        // A null result becomes an InvalidOperationException that names the requested id, so
        // callers never receive a null summary.
        var student = await _repository.FindByIdAsync(studentId, cancellationToken).ConfigureAwait(false)
                      ?? throw new InvalidOperationException($"Student {studentId} was not found.");

        // The record's own StudentId is used when present, and the requested id fills in when it
        // is null. For example, a lookup for 42 that returns a record with no id still reports 42.
        // The last argument is the constant true in every response built here.
        return new StudentSummaryResponse(
            student.StudentId ?? studentId,
            student.StudentCode,
            student.FullName,
            student.CurrentCampus,
            student.CurrentGrade,
            student.CurrentSection,
            true);
    }

    /// <summary>
    /// Returns the repository's task as is instead of awaiting it, so no async state machine is
    /// added here. Every pass-through method below follows the same pattern.
    /// </summary>
    public Task<StudentEntityCreatedResponse> CreateParentAsync(
        CreateParentRequest request,
        CancellationToken cancellationToken)
    {
        return _repository.CreateParentAsync(request, cancellationToken);
    }

    public Task<StudentOnboardingResponse> CreateStudentOnboardingAsync(
        StudentOnboardingRequest request,
        CancellationToken cancellationToken)
    {
        return _repository.CreateStudentOnboardingAsync(request, cancellationToken);
    }

    /// <summary>
    /// The nullable result is forwarded unchanged. userId and isSuperAdmin reach the repository
    /// untouched, and this class does no filtering by user.
    /// </summary>
    public Task<StudentEditResponse?> GetStudentForEditAsync(
        long studentId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudentForEditAsync(studentId, userId, isSuperAdmin, cancellationToken);
    }

    /// <summary>
    /// The onboarding request type is reused for updates, with the target id passed separately. The
    /// boolean outcome comes straight from the repository.
    /// </summary>
    public Task<bool> UpdateStudentAsync(
        long studentId,
        StudentOnboardingRequest request,
        CancellationToken cancellationToken)
    {
        return _repository.UpdateStudentAsync(studentId, request, cancellationToken);
    }

    public Task<StudentEntityCreatedResponse> CreateStudentInquiryAsync(
        CreateStudentInquiryRequest request,
        CancellationToken cancellationToken)
    {
        return _repository.CreateStudentInquiryAsync(request, cancellationToken);
    }

    public Task<bool> UpdateStudentInquiryAsync(
        long inquiryId,
        CreateStudentInquiryRequest request,
        CancellationToken cancellationToken)
    {
        return _repository.UpdateStudentInquiryAsync(inquiryId, request, cancellationToken);
    }

    public Task<StudentEntityCreatedResponse> CreateStudentPromotionAsync(
        CreateStudentPromotionRequest request,
        CancellationToken cancellationToken)
    {
        return _repository.CreateStudentPromotionAsync(request, cancellationToken);
    }

    public Task<StudentEntityCreatedResponse> CreateStudentTransferAsync(
        CreateStudentTransferRequest request,
        CancellationToken cancellationToken)
    {
        return _repository.CreateStudentTransferAsync(request, cancellationToken);
    }

    /// <summary>
    /// The list methods return the repository's read-only collections. Any scoping by userId or
    /// isSuperAdmin is left to the repository.
    /// </summary>
    public Task<IReadOnlyCollection<ParentRowResponse>> GetParentsAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetParentsAsync(userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<StudentOnboardingRowResponse>> GetStudentsAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudentsAsync(userId, isSuperAdmin, cancellationToken);
    }

    public Task<StudentAdmissionFormResponse?> GetStudentAdmissionFormAsync(
        long studentId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudentAdmissionFormAsync(studentId, userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<StudentInquiryRowResponse>> GetStudentInquiriesAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudentInquiriesAsync(userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<StudentPromotionRowResponse>> GetStudentPromotionsAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudentPromotionsAsync(userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<StudentTransferRowResponse>> GetStudentTransfersAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return _repository.GetStudentTransfersAsync(userId, isSuperAdmin, cancellationToken);
    }

    /// <summary>
    /// entityKey is a free string that selects the kind of entity to delete. This class does not
    /// inspect it and passes it on with the id.
    /// </summary>
    public Task<bool> DeleteStudentAdminEntityAsync(
        string entityKey,
        long entityId,
        CancellationToken cancellationToken)
    {
        return _repository.DeleteStudentAdminEntityAsync(entityKey, entityId, cancellationToken);
    }
}
