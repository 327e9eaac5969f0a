/*
 * Declares the service-level student operations, matching IStudentsRepository member for member
 * except the single-student read. That read returns a StudentSummaryResponse rather than the
 * Domain StudentProfile, so the interface uses only Contracts types. The row lists, the edit view
 * and the admission form each take the caller's userId and isSuperAdmin flag.
 */
using System.Collections.Generic;
using BelbeTro.Students.Contracts;

namespace BelbeTro.Students.Application;

public interface IStudentsService
{
    /// <summary>
    /// Takes only a student id and no caller identity, and its nullable result type differs from
    /// the repository's FindByIdAsync.
    /// </summary>
    Task<StudentSummaryResponse?> GetSummaryAsync(long studentId, CancellationToken cancellationToken);
    Task<StudentEntityCreatedResponse> CreateParentAsync(CreateParentRequest request, CancellationToken cancellationToken);
    Task<StudentOnboardingResponse> CreateStudentOnboardingAsync(StudentOnboardingRequest request, CancellationToken cancellationToken);
    Task<StudentEditResponse?> GetStudentForEditAsync(long studentId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<bool> UpdateStudentAsync(long studentId, StudentOnboardingRequest request, CancellationToken cancellationToken);
    Task<StudentEntityCreatedResponse> CreateStudentInquiryAsync(CreateStudentInquiryRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Updating an inquiry reuses CreateStudentInquiryRequest, just as UpdateStudentAsync reuses
    /// the onboarding request.
    /// </summary>
    Task<bool> UpdateStudentInquiryAsync(long inquiryId, CreateStudentInquiryRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Promotions and transfers can only be created and listed here; no update method is declared
    /// for either of them.
    /// </summary>
    Task<StudentEntityCreatedResponse> CreateStudentPromotionAsync(CreateStudentPromotionRequest request, CancellationToken cancellationToken);
    Task<StudentEntityCreatedResponse> CreateStudentTransferAsync(CreateStudentTransferRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ParentRowResponse>> GetParentsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentOnboardingRowResponse>> GetStudentsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<StudentAdmissionFormResponse?> GetStudentAdmissionFormAsync(long studentId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentInquiryRowResponse>> GetStudentInquiriesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentPromotionRowResponse>> GetStudentPromotionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentTransferRowResponse>> GetStudentTransfersAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<bool> DeleteStudentAdminEntityAsync(string entityKey, long entityId, CancellationToken cancellationToken);
}
