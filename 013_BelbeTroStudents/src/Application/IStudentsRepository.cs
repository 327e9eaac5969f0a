/*
 * Declares the repository operations for students and their parents, onboarding, inquiries,
 * promotions, transfers and admission forms, plus one generic delete. Apart from FindByIdAsync,
 * every read takes the caller's userId and an isSuperAdmin flag, and all members except
 * FindByIdAsync use Contracts request and response types.
 */
using System.Collections.Generic;
using BelbeTro.Students.Contracts;
using BelbeTro.Students.Domain;

namespace BelbeTro.Students.Application;

public interface IStudentsRepository
{
    /// <summary>
    /// The only member that returns a Domain type, and the only read with no userId or isSuperAdmin
    /// argument; its result may be null.
    /// </summary>
    Task<StudentProfile?> FindByIdAsync(long studentId, CancellationToken cancellationToken);
    Task<StudentEntityCreatedResponse> CreateParentAsync(CreateParentRequest request, CancellationToken cancellationToken);
    Task<StudentOnboardingResponse> CreateStudentOnboardingAsync(StudentOnboardingRequest request, CancellationToken cancellationToken);
    Task<StudentEditResponse?> GetStudentForEditAsync(long studentId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Reuses StudentOnboardingRequest, the shape also used for creation, and reports the outcome
    /// only as a bool.
    /// </summary>
    Task<bool> UpdateStudentAsync(long studentId, StudentOnboardingRequest request, CancellationToken cancellationToken);
    Task<StudentEntityCreatedResponse> CreateStudentInquiryAsync(CreateStudentInquiryRequest request, CancellationToken cancellationToken);
    Task<bool> UpdateStudentInquiryAsync(long inquiryId, CreateStudentInquiryRequest request, CancellationToken cancellationToken);
    Task<StudentEntityCreatedResponse> CreateStudentPromotionAsync(CreateStudentPromotionRequest request, CancellationToken cancellationToken);
    Task<StudentEntityCreatedResponse> CreateStudentTransferAsync(CreateStudentTransferRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ParentRowResponse>> GetParentsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentOnboardingRowResponse>> GetStudentsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<StudentAdmissionFormResponse?> GetStudentAdmissionFormAsync(long studentId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentInquiryRowResponse>> GetStudentInquiriesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentPromotionRowResponse>> GetStudentPromotionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentTransferRowResponse>> GetStudentTransfersAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Deletion takes a string entityKey with the id instead of a typed request, and reports the
    /// outcome only as a bool.
    /// </summary>
    Task<bool> DeleteStudentAdminEntityAsync(string entityKey, long entityId, CancellationToken cancellationToken);
}
