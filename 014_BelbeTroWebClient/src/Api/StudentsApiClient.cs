/*
 * Wraps the admission, parent, student, inquiry, promotion, transfer and delete calls of the
 * shared BelbeTroApiClient, which is stored at construction and is the class's only state. Reads
 * return nullable results, most creates and updates return only a bool, while admission creation
 * and the onboarding result call return richer responses.
 */
namespace BelbeTro.Web.Client.Api;

public sealed class StudentsApiClient
{
    private readonly BelbeTroApiClient api;

    public StudentsApiClient(BelbeTroApiClient api)
    {
        this.api = api;
    }

    public Task<AdmissionSummaryResponse?> CreateAdmissionApplicationAsync(SubmitAdmissionRequest request)
        => this.api.CreateAdmissionApplicationAsync(request);

    public Task<IReadOnlyCollection<ParentRowResponse>?> GetParentsAsync()
        => this.api.GetParentsAsync();

    public Task<bool> CreateParentAsync(CreateParentRequest request)
        => this.api.CreateParentAsync(request);

    public Task<IReadOnlyCollection<StudentOnboardingRowResponse>?> GetStudentsAsync()
        => this.api.GetStudentsAsync();

    public Task<StudentEditResponse?> GetStudentForEditAsync(long studentId)
        => this.api.GetStudentForEditAsync(studentId);

    public Task<StudentAdmissionFormResponse?> GetStudentAdmissionFormAsync(long studentId)
        => this.api.GetStudentAdmissionFormAsync(studentId);

    /// <summary>
    /// Sends the same request as the Result variant below but reports only a bool; callers that
    /// need the created record or failure text use that variant.
    /// </summary>
    public Task<bool> CreateStudentOnboardingAsync(StudentOnboardingRequest request)
        => this.api.CreateStudentOnboardingAsync(request);

    public Task<(StudentOnboardingResponse? Response, string? Error)> CreateStudentOnboardingResultAsync(StudentOnboardingRequest request)
        => this.api.CreateStudentOnboardingResultAsync(request);

    public Task<IReadOnlyCollection<StudentInquiryRowResponse>?> GetStudentInquiriesAsync()
        => this.api.GetStudentInquiriesAsync();

    public Task<bool> CreateStudentInquiryAsync(CreateStudentInquiryRequest request)
        => this.api.CreateStudentInquiryAsync(request);

    /// <summary>
    /// The inquiry id is a separate argument, and the create request type carries the new values.
    /// </summary>
    public Task<bool> UpdateStudentInquiryAsync(long inquiryId, CreateStudentInquiryRequest request)
        => this.api.UpdateStudentInquiryAsync(inquiryId, request);

    public Task<IReadOnlyCollection<StudentPromotionRowResponse>?> GetStudentPromotionsAsync()
        => this.api.GetStudentPromotionsAsync();

    public Task<bool> CreateStudentPromotionAsync(CreateStudentPromotionRequest request)
        => this.api.CreateStudentPromotionAsync(request);

    public Task<IReadOnlyCollection<StudentTransferRowResponse>?> GetStudentTransfersAsync()
        => this.api.GetStudentTransfersAsync();

    public Task<bool> CreateStudentTransferAsync(CreateStudentTransferRequest request)
        => this.api.CreateStudentTransferAsync(request);

    /// <summary>
    /// One delete serves several entity kinds, chosen by the entityKey string; the key passes
    /// unchanged, so which keys are accepted is decided beyond this class.
    /// </summary>
    public Task<bool> DeleteStudentAdminEntityAsync(string entityKey, long entityId)
        => this.api.DeleteStudentAdminEntityAsync(entityKey, entityId);
}
