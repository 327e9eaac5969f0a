/*
 * Declares the data shapes exchanged with the web API. These are the ApiEnvelope wrapper that the
 * client parses successful JSON responses into, authentication and profile records, paged results,
 * and master-data records for grades, designations, subjects, languages and admission settings.
 * They also cover the student admission, registration, status and promotion requests and
 * responses. Most are positional records, so System.Text.Json binds JSON properties to constructor
 * parameters by name. The two admission DTO classes carry the same fields through get-only
 * properties set in one constructor, and the code-generation configuration keeps a current and a
 * pending set of settings.
 */
using System.Text.Json.Serialization;

namespace BelbeTro.Web.Client;

/// <summary>
/// Wrapper parsed by ReadEnvelopeAsync and RequestRefreshedSessionAsync, which hand back only Data.
/// On those paths Success, Message, CorrelationId and Details are dropped, and a null Data gives
/// the caller's fallback or null. Failed responses are not bound to this record:
/// ReadErrorMessageAsync reads a top-level message, detail or title property from the raw body
/// instead.
/// </summary>
public sealed record ApiEnvelope<T>(
    bool Success,
    string Message,
    string? CorrelationId,
    T? Data,
    IReadOnlyList<ApiMessageDetail>? Details);

/// <summary>
/// One itemised message with an optional field and tag. All three parts are nullable, so a detail
/// may carry any subset of them. StudentAdmissionWorkflowDetailResponse reuses it for its
/// validation messages.
/// </summary>
public sealed record ApiMessageDetail(
    string? Field,
    string? Tag,
    string? Message);

/// <summary>
/// Tokens and expiry times returned for a session; RequestRefreshedSessionAsync takes this from the
/// envelope's Data. The stored session's fields of the same names are compared against
/// DateTime.UtcNow, so the expiry values are treated as UTC there. An access token within two
/// minutes of expiry prompts a refresh, and a refresh token at or past expiry clears the session.
/// </summary>
public sealed record AuthResponse(
    string AccessToken,
    DateTime AccessTokenExpiresAt,
    string RefreshToken,
    DateTime RefreshTokenExpiresAt,
    UserProfileResponse User);

/// <summary>
/// Account snapshot embedded in AuthResponse. Roles and Permissions are non-nullable lists. The
/// lock, block, last-login, student link and image fields are nullable, so code reading them must
/// handle their absence.
/// </summary>
public sealed record UserProfileResponse(
    Guid Id,
    string Username,
    string FirstName,
    string LastName,
    string Email,
    string? PhoneNumber,
    bool TwoFactorEnabled,
    bool IsTotpConfigured,
    bool IsEmailOtpConfigured,
    bool IsActive,
    bool IsBlocked,
    DateTime? LockedUntilUtc,
    bool TotalLogoutRequired,
    DateTime? BlockedAt,
    string? BlockedReason,
    Guid? BlockedByUserId,
    DateTime? LastSuccessfulLoginAt,
    Guid? StudentId,
    string? ProfileImageUrl,
    IReadOnlyList<string> Roles,
    IReadOnlyList<string> Permissions);

/// <summary>
/// Body posted to api/v1/auth/refresh by RequestRefreshedSessionAsync, carrying the stored
/// session's refresh token.
/// </summary>
public sealed record RefreshTokenRequest(string RefreshToken);

/// <summary>
/// RefreshToken is nullable, so a logout body can be built without a token.
/// </summary>
public sealed record LogoutRequest(string? RefreshToken);

public sealed record ForgotPasswordRequest(string UsernameOrEmail);

/// <summary>
/// The new password and its confirmation travel as separate fields. Nothing in this record compares
/// them, and Source is optional.
/// </summary>
public sealed record ResetPasswordViaEmailLinkRequest(
    string Token,
    string NewPassword,
    string ConfirmPassword,
    string? Source);

/// <summary>
/// Pairs an invitation token with the first password, carrying the confirmation separately like the
/// reset request.
/// </summary>
public sealed record AcceptInvitationRequest(
    string Token,
    string NewPassword,
    string ConfirmPassword);

/// <summary>
/// Names and email are required strings, while phone and image URL may be null.
/// </summary>
public sealed record UpdateProfileRequest(
    string FirstName,
    string LastName,
    string Email,
    string? PhoneNumber,
    string? ProfileImageUrl);

public sealed record ChangePasswordRequest(
    string CurrentPassword,
    string NewPassword,
    string ConfirmPassword);

/// <summary>
/// One page of results together with the paging figures as the server reports them. Nothing here
/// derives TotalPages or the has-page flags from TotalCount and PageSize, so they are taken as
/// sent.
/// </summary>
public sealed record PagedResponse<T>(
    IReadOnlyList<T> Items,
    int Page,
    int PageSize,
    int TotalCount,
    int TotalPages,
    bool HasPreviousPage,
    bool HasNextPage);

public sealed record GradeResponse(
    Guid Id,
    string Name,
    string? Description,
    int SortOrder,
    bool IsActive);

/// <summary>
/// Create and update grade requests have identical fields, so an update resends every value,
/// including SortOrder and IsActive, rather than only the changed ones.
/// </summary>
public sealed record CreateGradeRequest(
    string Name,
    string? Description,
    int SortOrder,
    bool IsActive);

public sealed record UpdateGradeRequest(
    string Name,
    string? Description,
    int SortOrder,
    bool IsActive);

/// <summary>
/// ShortName is a required string alongside the full Name.
/// </summary>
public sealed record DesignationResponse(
    Guid Id,
    string Name,
    string ShortName,
    string? Description,
    bool IsActive);

public sealed record CreateDesignationRequest(
    string Name,
    string ShortName,
    string? Description,
    bool IsActive);

public sealed record UpdateDesignationRequest(
    string Name,
    string ShortName,
    string? Description,
    bool IsActive);

public sealed record SubjectResponse(
    Guid Id,
    string Name,
    string Code,
    bool IsActive);

/// <summary>
/// Creating a subject sends no IsActive flag; only UpdateSubjectRequest carries it, so the active
/// state at creation is left to the server.
/// </summary>
public sealed record CreateSubjectRequest(
    string Name,
    string Code);

public sealed record UpdateSubjectRequest(
    string Name,
    string Code,
    bool IsActive);

public sealed record LanguageResponse(
    Guid Id,
    string Name,
    string Code,
    bool IsActive);

/// <summary>
/// As with subjects, creating a language omits IsActive, and the update request carries it.
/// </summary>
public sealed record CreateLanguageRequest(
    string Name,
    string Code);

public sealed record UpdateLanguageRequest(
    string Name,
    string Code,
    bool IsActive);

/// <summary>
/// File name, media type and bytes of a download. The template download methods in
/// BelbeTroApiClient return the same three values as a tuple rather than as this record.
/// </summary>
public sealed record ExcelTemplateDownload(
    string FileName,
    string ContentType,
    byte[] Content);

/// <summary>
/// Id and name of a newly created master-data item, read from the envelope by
/// PostMasterDataEntityAsync. That method gives null when the call fails or Data is missing.
/// </summary>
public sealed record CreatedEntityResponse(
    Guid Id,
    string Name);

/// <summary>
/// Admission sources, types and reasons share the same Id, Name, IsActive and SortOrder shape; only
/// the type response adds IsSystemDefined.
/// </summary>
public sealed record StudentAdmissionSourceResponse(
    Guid Id,
    string Name,
    bool IsActive,
    int SortOrder);

public sealed record StudentAdmissionTypeResponse(
    Guid Id,
    string Name,
    bool IsActive,
    int SortOrder,
    bool IsSystemDefined);

public sealed record StudentAdmissionReasonResponse(
    Guid Id,
    string Name,
    bool IsActive,
    int SortOrder);

/// <summary>
/// Generic create body that takes Name, SortOrder and IsActive in that order, as do the per-setting
/// admission create requests further down. The exit-reason, leaving-reason and relation requests
/// put IsActive before SortOrder instead, so positional construction must follow each record's own
/// order.
/// </summary>
public sealed record CreateStudentAdmissionSettingRequest(
    string Name,
    int SortOrder,
    bool IsActive);

/// <summary>
/// Update bodies for admission settings carry no Name, so these requests can change only the sort
/// order and active flag, not the label.
/// </summary>
public sealed record UpdateStudentAdmissionSettingRequest(
    int SortOrder,
    bool IsActive);

public sealed record StudentExitReasonResponse(
    Guid Id,
    string Name,
    bool IsActive,
    int SortOrder);

/// <summary>
/// Unlike the admission settings, exit reasons carry Name in both create and update, so an update
/// can rename one.
/// </summary>
public sealed record CreateStudentExitReasonRequest(
    string Name,
    bool IsActive,
    int SortOrder);

public sealed record UpdateStudentExitReasonRequest(
    string Name,
    bool IsActive,
    int SortOrder);

public sealed record TeacherLeavingReasonResponse(
    Guid Id,
    string Name,
    bool IsActive,
    int SortOrder);

/// <summary>
/// Same Name, IsActive, SortOrder order as the exit-reason requests.
/// </summary>
public sealed record CreateTeacherLeavingReasonRequest(
    string Name,
    bool IsActive,
    int SortOrder);

public sealed record UpdateTeacherLeavingReasonRequest(
    string Name,
    bool IsActive,
    int SortOrder);

public sealed record StudentRelationResponse(
    Guid Id,
    string Name,
    bool IsActive,
    int SortOrder);

/// <summary>
/// Relation requests follow the exit-reason layout: Name, then IsActive, then SortOrder.
/// </summary>
public sealed record CreateStudentRelationRequest(
    string Name,
    bool IsActive,
    int SortOrder);

public sealed record UpdateStudentRelationRequest(
    string Name,
    bool IsActive,
    int SortOrder);

/// <summary>
/// The order here is IsActive then SortOrder, the reverse of the other admission-setting update
/// requests. Named arguments keep a positional call from swapping the bool and the int.
/// </summary>
public sealed record UpdateStudentAdmissionSourceRequest(
    bool IsActive,
    int SortOrder);

public sealed record CreateStudentAdmissionSourceRequest(
    string Name,
    int SortOrder,
    bool IsActive);

/// <summary>
/// SortOrder first, as in the generic setting update.
/// </summary>
public sealed record UpdateStudentAdmissionTypeRequest(
    int SortOrder,
    bool IsActive);

public sealed record CreateStudentAdmissionTypeRequest(
    string Name,
    int SortOrder,
    bool IsActive);

public sealed record CreateStudentAdmissionReasonRequest(
    string Name,
    int SortOrder,
    bool IsActive);

public sealed record UpdateStudentAdmissionReasonRequest(
    int SortOrder,
    bool IsActive);

/// <summary>
/// Links one grade to one subject by id. The update form resends both ids along with IsActive.
/// </summary>
public sealed record CreateGradeSubjectMappingRequest(
    Guid GradeId,
    Guid SubjectId);

public sealed record UpdateGradeSubjectMappingRequest(
    Guid GradeId,
    Guid SubjectId,
    bool IsActive);

/// <summary>
/// Grade-to-language link with the same shape as the subject mapping.
/// </summary>
public sealed record CreateGradeLanguageMappingRequest(
    Guid GradeId,
    Guid LanguageId);

public sealed record UpdateGradeLanguageMappingRequest(
    Guid GradeId,
    Guid LanguageId,
    bool IsActive);

/// <summary>
/// Initial admission body. Names and most contact fields are nullable, while gender code, date of
/// birth, grade, admission type, reason and admission date are required values. SameAsPermanent
/// sits beside both address groups; nothing in this record copies one group into the other.
/// </summary>
public sealed record CreateStudentAdmissionRequest(
    string? GRDNumber,
    string? AdmissionYear,
    Guid? AdmissionSourceId,
    string? ExternalAdmissionCode,
    string? FirstName,
    string? LastName,
    string? OtherName,
    string SelectedGenderCode,
    string? BirthCertificateNumber,
    DateOnly DateOfBirth,
    string? Fathername,
    string? Mothername,
    string? Guardianname,
    string? GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    Guid GradeId,
    Guid AdmissionTypeId,
    bool IsAdmissionTypeProvisional,
    Guid AdmissionReasonId,
    DateOnly AdmissionDate,
    bool SameAsPermanent,
    string? PresentAddressLine1,
    string? PresentAddressLine2,
    string? PresentCity,
    string? PresentState,
    string? PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode);

/// <summary>
/// Same fields in the same order as the create record, except that SameAsPermanent is bool?, so an
/// update may leave that choice unset.
/// </summary>
public sealed record UpdateStudentAdmissionRequest(
    string? GRDNumber,
    string? AdmissionYear,
    Guid? AdmissionSourceId,
    string? ExternalAdmissionCode,
    string? FirstName,
    string? LastName,
    string? OtherName,
    string SelectedGenderCode,
    string? BirthCertificateNumber,
    DateOnly DateOfBirth,
    string? Fathername,
    string? Mothername,
    string? Guardianname,
    string? GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    Guid GradeId,
    Guid AdmissionTypeId,
    bool IsAdmissionTypeProvisional,
    Guid AdmissionReasonId,
    DateOnly AdmissionDate,
    bool? SameAsPermanent,
    string? PresentAddressLine1,
    string? PresentAddressLine2,
    string? PresentCity,
    string? PresentState,
    string? PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode);

/// <summary>
/// Class form of CreateStudentAdmissionRequest, field for field, including the non-nullable
/// SameAsPermanent. Being a class, it compares by reference and has no with-expression support.
/// </summary>
public sealed class StudentAdmissionRequestDto
{
    /// <summary>
    /// The parameter names match the property names exactly. This lets System.Text.Json bind a JSON
    /// body through this single public constructor, as it does for the records.
    /// </summary>
    public StudentAdmissionRequestDto(
        string? GRDNumber,
        string? AdmissionYear,
        Guid? AdmissionSourceId,
        string? ExternalAdmissionCode,
        string? FirstName,
        string? LastName,
        string? OtherName,
        string SelectedGenderCode,
        string? BirthCertificateNumber,
        DateOnly DateOfBirth,
        string? Fathername,
        string? Mothername,
        string? Guardianname,
        string? GuardianPhone,
        string? GuardianEmail,
        string? GuardianAddress,
        Guid GradeId,
        Guid AdmissionTypeId,
        bool IsAdmissionTypeProvisional,
        Guid AdmissionReasonId,
        DateOnly AdmissionDate,
        bool SameAsPermanent,
        string? PresentAddressLine1,
        string? PresentAddressLine2,
        string? PresentCity,
        string? PresentState,
        string? PresentPostalCode,
        string? PermanentAddressLine1,
        string? PermanentAddressLine2,
        string? PermanentCity,
        string? PermanentState,
        string? PermanentPostalCode)
    {
        this.GRDNumber = GRDNumber;
        this.AdmissionYear = AdmissionYear;
        this.AdmissionSourceId = AdmissionSourceId;
        this.ExternalAdmissionCode = ExternalAdmissionCode;
        this.FirstName = FirstName;
        this.LastName = LastName;
        this.OtherName = OtherName;
        this.SelectedGenderCode = SelectedGenderCode;
        this.BirthCertificateNumber = BirthCertificateNumber;
        this.DateOfBirth = DateOfBirth;
        this.Fathername = Fathername;
        this.Mothername = Mothername;
        this.Guardianname = Guardianname;
        this.GuardianPhone = GuardianPhone;
        this.GuardianEmail = GuardianEmail;
        this.GuardianAddress = GuardianAddress;
        this.GradeId = GradeId;
        this.AdmissionTypeId = AdmissionTypeId;
        this.IsAdmissionTypeProvisional = IsAdmissionTypeProvisional;
        this.AdmissionReasonId = AdmissionReasonId;
        this.AdmissionDate = AdmissionDate;
        this.SameAsPermanent = SameAsPermanent;
        this.PresentAddressLine1 = PresentAddressLine1;
        this.PresentAddressLine2 = PresentAddressLine2;
        this.PresentCity = PresentCity;
        this.PresentState = PresentState;
        this.PresentPostalCode = PresentPostalCode;
        this.PermanentAddressLine1 = PermanentAddressLine1;
        this.PermanentAddressLine2 = PermanentAddressLine2;
        this.PermanentCity = PermanentCity;
        this.PermanentState = PermanentState;
        this.PermanentPostalCode = PermanentPostalCode;
    }

    public string? GRDNumber { get; }
    public string? AdmissionYear { get; }
    public Guid? AdmissionSourceId { get; }
    public string? ExternalAdmissionCode { get; }
    public string? FirstName { get; }
    public string? LastName { get; }
    public string? OtherName { get; }
    public string SelectedGenderCode { get; }
    public string? BirthCertificateNumber { get; }
    public DateOnly DateOfBirth { get; }
    public string? Fathername { get; }
    public string? Mothername { get; }
    public string? Guardianname { get; }
    public string? GuardianPhone { get; }
    public string? GuardianEmail { get; }
    public string? GuardianAddress { get; }
    public Guid GradeId { get; }
    public Guid AdmissionTypeId { get; }
    public bool IsAdmissionTypeProvisional { get; }
    public Guid AdmissionReasonId { get; }
    public DateOnly AdmissionDate { get; }
    public bool SameAsPermanent { get; }
    public string? PresentAddressLine1 { get; }
    public string? PresentAddressLine2 { get; }
    public string? PresentCity { get; }
    public string? PresentState { get; }
    public string? PresentPostalCode { get; }
    public string? PermanentAddressLine1 { get; }
    public string? PermanentAddressLine2 { get; }
    public string? PermanentCity { get; }
    public string? PermanentState { get; }
    public string? PermanentPostalCode { get; }
}

/// <summary>
/// Update counterpart of the DTO above; the only type difference is the nullable SameAsPermanent.
/// </summary>
public sealed class UpdateStudentAdmissionRequestDto
{
    public UpdateStudentAdmissionRequestDto(
        string? GRDNumber,
        string? AdmissionYear,
        Guid? AdmissionSourceId,
        string? ExternalAdmissionCode,
        string? FirstName,
        string? LastName,
        string? OtherName,
        string SelectedGenderCode,
        string? BirthCertificateNumber,
        DateOnly DateOfBirth,
        string? Fathername,
        string? Mothername,
        string? Guardianname,
        string? GuardianPhone,
        string? GuardianEmail,
        string? GuardianAddress,
        Guid GradeId,
        Guid AdmissionTypeId,
        bool IsAdmissionTypeProvisional,
        Guid AdmissionReasonId,
        DateOnly AdmissionDate,
        bool? SameAsPermanent,
        string? PresentAddressLine1,
        string? PresentAddressLine2,
        string? PresentCity,
        string? PresentState,
        string? PresentPostalCode,
        string? PermanentAddressLine1,
        string? PermanentAddressLine2,
        string? PermanentCity,
        string? PermanentState,
        string? PermanentPostalCode)
    {
        this.GRDNumber = GRDNumber;
        this.AdmissionYear = AdmissionYear;
        this.AdmissionSourceId = AdmissionSourceId;
        this.ExternalAdmissionCode = ExternalAdmissionCode;
        this.FirstName = FirstName;
        this.LastName = LastName;
        this.OtherName = OtherName;
        this.SelectedGenderCode = SelectedGenderCode;
        this.BirthCertificateNumber = BirthCertificateNumber;
        this.DateOfBirth = DateOfBirth;
        this.Fathername = Fathername;
        this.Mothername = Mothername;
        this.Guardianname = Guardianname;
        this.GuardianPhone = GuardianPhone;
        this.GuardianEmail = GuardianEmail;
        this.GuardianAddress = GuardianAddress;
        this.GradeId = GradeId;
        this.AdmissionTypeId = AdmissionTypeId;
        this.IsAdmissionTypeProvisional = IsAdmissionTypeProvisional;
        this.AdmissionReasonId = AdmissionReasonId;
        this.AdmissionDate = AdmissionDate;
        this.SameAsPermanent = SameAsPermanent;
        this.PresentAddressLine1 = PresentAddressLine1;
        this.PresentAddressLine2 = PresentAddressLine2;
        this.PresentCity = PresentCity;
        this.PresentState = PresentState;
        this.PresentPostalCode = PresentPostalCode;
        this.PermanentAddressLine1 = PermanentAddressLine1;
        this.PermanentAddressLine2 = PermanentAddressLine2;
        this.PermanentCity = PermanentCity;
        this.PermanentState = PermanentState;
        this.PermanentPostalCode = PermanentPostalCode;
    }

    public string? GRDNumber { get; }
    public string? AdmissionYear { get; }
    public Guid? AdmissionSourceId { get; }
    public string? ExternalAdmissionCode { get; }
    public string? FirstName { get; }
    public string? LastName { get; }
    public string? OtherName { get; }
    public string SelectedGenderCode { get; }
    public string? BirthCertificateNumber { get; }
    public DateOnly DateOfBirth { get; }
    public string? Fathername { get; }
    public string? Mothername { get; }
    public string? Guardianname { get; }
    public string? GuardianPhone { get; }
    public string? GuardianEmail { get; }
    public string? GuardianAddress { get; }
    public Guid GradeId { get; }
    public Guid AdmissionTypeId { get; }
    public bool IsAdmissionTypeProvisional { get; }
    public Guid AdmissionReasonId { get; }
    public DateOnly AdmissionDate { get; }
    public bool? SameAsPermanent { get; }
    public string? PresentAddressLine1 { get; }
    public string? PresentAddressLine2 { get; }
    public string? PresentCity { get; }
    public string? PresentState { get; }
    public string? PresentPostalCode { get; }
    public string? PermanentAddressLine1 { get; }
    public string? PermanentAddressLine2 { get; }
    public string? PermanentCity { get; }
    public string? PermanentState { get; }
    public string? PermanentPostalCode { get; }
}

/// <summary>
/// Registration body that carries each of the birth and admission dates twice, as a DateOnly? and
/// as a DateTime? with a Utc suffix. All four are nullable, so a caller can fill either form.
/// Gender and religion also appear both as a label and as a code.
/// </summary>
public sealed record StudentRegistrationRequest(
    string GRDNumber,
    string AdmissionYear,
    string FirstName,
    string? OtherName,
    string LastName,
    Guid? AdmissionSourceId,
    string? ExternalAdmissionCode,
    string? UpiNumber,
    string? UdiseNumber,
    string? NationalId,
    string Gender,
    string? GenderCode,
    DateOnly? DateOfBirth,
    DateTime? DateOfBirthUtc,
    string? PlaceOfBirth,
    string? Religion,
    string? ReligionCode,
    string? Nationality,
    string? BirthCertificateNumber,
    string? Fathername,
    string? FatherOccupation,
    string? Mothername,
    string? MotherOccupation,
    string? FamilyBackground,
    string? Monthlyfamilyincome,
    string? Guardianname,
    string? GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    string? GuardianOccupation,
    string? Address,
    Guid Gradeid,
    DateOnly? Admissiondate,
    DateTime? AdmissionDateUtc,
    Guid AdmissionYearSettingId,
    Guid AdmissionTypeId,
    bool IsAdmissionTypeProvisional,
    Guid AdmissionReasonId,
    bool SameAsPermanent,
    string PresentAddressLine1,
    string? PresentAddressLine2,
    string PresentCity,
    string? PresentState,
    string PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode,
    string? BloodGroup,
    string? CcesType,
    IReadOnlyList<string>? CommunicationDisabilities,
    string? Distanceofresidencefromschool,
    string DistanceOfResidenceCategory,
    string? Transportationmode,
    string TransportationModeCode,
    string? Transportationroutenumber,
    string? NearestBusStop);

/// <summary>
/// Stricter registration body. The admission source, both dates, religion, blood group, CCE type,
/// communication disabilities and distance are non-nullable here. Its codes are named
/// SelectedGenderCode and SelectedReligionCode, so under the web naming policy they go out as
/// selectedGenderCode and selectedReligionCode rather than genderCode and religionCode.
/// </summary>
public sealed record CreateStudentRegistrationRequest(
    string GRDNumber,
    string AdmissionYear,
    string FirstName,
    string? OtherName,
    string LastName,
    Guid AdmissionSourceId,
    string? ExternalAdmissionCode,
    string? UpiNumber,
    string? UdiseNumber,
    string? NationalId,
    string Gender,
    string SelectedGenderCode,
    DateOnly DateOfBirth,
    string? PlaceOfBirth,
    string Religion,
    string? SelectedReligionCode,
    string? Nationality,
    string? BirthCertificateNumber,
    string? Fathername,
    string? FatherOccupation,
    string? Mothername,
    string? MotherOccupation,
    string? FamilyBackground,
    string? Monthlyfamilyincome,
    string? Guardianname,
    string? GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    string? GuardianOccupation,
    string? Address,
    Guid Gradeid,
    DateOnly Admissiondate,
    Guid AdmissionTypeId,
    bool IsAdmissionTypeProvisional,
    Guid AdmissionReasonId,
    bool SameAsPermanent,
    string PresentAddressLine1,
    string? PresentAddressLine2,
    string PresentCity,
    string? PresentState,
    string PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode,
    string BloodGroup,
    string CcesType,
    IReadOnlyList<string> CommunicationDisabilities,
    string Distanceofresidencefromschool,
    string DistanceOfResidenceCategory,
    string? Transportationmode,
    string TransportationModeCode,
    string? Transportationroutenumber,
    string? NearestBusStop);

/// <summary>
/// Only GRDNumber, DateOfBirth, DistanceOfResidenceCategory and TransportationModeCode are
/// non-nullable; everything else, including Status and the admission type and reason, may be null.
/// The other-name field is spelled Othername here, which serialises as othername where the other
/// records give otherName.
/// </summary>
public sealed record UpdateStudentProfileRequest(
    string GRDNumber,
    string? AdmissionYear,
    string? FirstName,
    string? Othername,
    string? LastName,
    Guid? AdmissionSourceId,
    string? ExternalAdmissionCode,
    string? UpiNumber,
    string? UdiseNumber,
    string? NationalId,
    DateOnly DateOfBirth,
    string? SelectedGenderCode,
    string? Gender,
    string? SelectedReligionCode,
    string? Religion,
    string? Nationality,
    string? PlaceOfBirth,
    string? BirthCertificateNumber,
    string? BloodGroup,
    string? CcesType,
    IReadOnlyList<string>? CommunicationDisabilities,
    string? Fathername,
    string? FatherOccupation,
    string? Mothername,
    string? MotherOccupation,
    string? FamilyBackground,
    string? Monthlyfamilyincome,
    string? Guardianname,
    string? GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    string? GuardianOccupation,
    string? Distanceofresidencefromschool,
    string DistanceOfResidenceCategory,
    string? Transportationmode,
    string TransportationModeCode,
    string? Transportationroutenumber,
    string? NearestBusStop,
    string? Address,
    Guid? AdmissionTypeId,
    bool? IsAdmissionTypeProvisional,
    Guid? AdmissionReasonId,
    string? Status,
    bool? SameAsPermanent,
    string? PresentAddressLine1,
    string? PresentAddressLine2,
    string? PresentCity,
    string? PresentState,
    string? PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode);

/// <summary>
/// Registration update in which GRDNumber, AdmissionYear, FirstName, GuardianPhone,
/// TransportationModeCode, Gradeid, DateOfBirth, PresentAddressLine1 and PresentPostalCode are
/// required. Admission type, reason, date and SameAsPermanent are nullable.
/// </summary>
public sealed record UpdateStudentRegistrationRequest(
    string GRDNumber,
    string AdmissionYear,
    string FirstName,
    string? OtherName,
    string? LastName,
    Guid? AdmissionSourceId,
    string? ExternalAdmissionCode,
    string? UpiNumber,
    string? UdiseNumber,
    string? NationalId,
    string? Gender,
    string? SelectedGenderCode,
    DateOnly DateOfBirth,
    string? Religion,
    string? SelectedReligionCode,
    string? PlaceOfBirth,
    string? BirthCertificateNumber,
    string? Nationality,
    string? Fathername,
    string? FatherOccupation,
    string? Mothername,
    string? MotherOccupation,
    string? FamilyBackground,
    string? Monthlyfamilyincome,
    string? Guardianname,
    string GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    string? GuardianOccupation,
    string? Distanceofresidencefromschool,
    string? DistanceOfResidenceCategory,
    string? Transportationmode,
    string TransportationModeCode,
    string? Transportationroutenumber,
    string? NearestBusStop,
    string? Address,
    Guid Gradeid,
    DateOnly? Admissiondate,
    Guid? AdmissionTypeId,
    bool? IsAdmissionTypeProvisional,
    Guid? AdmissionReasonId,
    bool? SameAsPermanent,
    string PresentAddressLine1,
    string? PresentAddressLine2,
    string? PresentCity,
    string? PresentState,
    string PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode,
    string? BloodGroup,
    string? CcesType,
    IReadOnlyList<string>? CommunicationDisabilities,
    string? Status);

/// <summary>
/// One search hit. GrdNo and UpiNumber may be null, and SelectionLabel arrives ready-made in the
/// response rather than being assembled here.
/// </summary>
public sealed record StudentSearchResponse(
    Guid Id,
    string Name,
    string? GrdNo,
    string? UpiNumber,
    string GradeName,
    string SelectionLabel);

/// <summary>
/// Search and registration lookups both wrap lists of StudentSearchResponse, so one item shape
/// serves both endpoints.
/// </summary>
public sealed record StudentSearchLookupResponse(
    IReadOnlyList<StudentSearchResponse> Items);

/// <summary>
/// AttendancePercentage and Age are plain ints taken as sent. CwsnStatus and the three incentive
/// flags are non-nullable bools, while the dates and contact details may be null.
/// </summary>
public sealed record StudentStatusResponse(
    Guid Id,
    string StudentName,
    string? GRDNumber,
    string? UpiNumber,
    string GradeName,
    string CurrentSectionName,
    string Status,
    DateOnly? AdmissionDate,
    string? ClassTeacherName,
    string? AdmissionReason,
    bool IsRte,
    bool IsSibling,
    string StudentStatusLabel,
    int AttendancePercentage,
    string? FatherName,
    string? MotherName,
    string? GuardianName,
    string? PrimaryPhone,
    string? Email,
    string? PresentAddress,
    string? PermanentAddress,
    DateOnly? DateOfBirth,
    int Age,
    string? BloodGroup,
    string? Gender,
    bool CwsnStatus,
    bool IncentiveStatusStudent,
    bool IncentiveStatusFather,
    bool IncentiveStatusMother);

/// <summary>
/// The assigned subject, class and section names come as single nullable strings rather than lists.
/// </summary>
public sealed record TeacherStatusResponse(
    Guid Id,
    string TeacherCode,
    string FirstName,
    string LastName,
    string FullName,
    string Status,
    int ActiveSectionCount,
    string? AssignedSubjectNames,
    string? AssignedClassNames,
    string? CurrentSectionAssignmentNames);

/// <summary>
/// Dashboard totals as ints, with the two averages as decimals.
/// </summary>
public sealed record TeacherDashboardStatsResponse(
    int TotalCount,
    int ActiveCount,
    int InactiveCount,
    int MaleCount,
    int FemaleCount,
    int OtherGenderCount,
    int OnLeaveCount,
    int TransferredCount,
    int PromotedCount,
    int LeftSchoolCount,
    int GraduatedCount,
    int WarningCount,
    int SuspendedCount,
    int TerminationInitiatedCount,
    int RtwCount,
    int AbsentConcernCount,
    int LongLeaveCount,
    int AttritionCount,
    decimal AverageExperienceYears,
    decimal AverageAssignedSections);

public sealed record TeacherStatusLookupResponse(
    IReadOnlyList<TeacherStatusResponse> Items);

public sealed record StudentRegistrationLookupResponse(
    IReadOnlyList<StudentSearchResponse> Items);

public sealed record StudentAdmissionBatchLookupResponse(
    IReadOnlyList<StudentAdmissionBatchLookupItemResponse> Items);

/// <summary>
/// AvailableQuota arrives alongside MaximumCapacity and AssignedCount. No relation between the
/// three is computed or enforced here.
/// </summary>
public sealed record StudentAdmissionBatchLookupItemResponse(
    Guid Id,
    Guid GradeId,
    string GradeName,
    string BatchCode,
    string? AdmissionYear,
    int SequenceNo,
    int MaximumCapacity,
    int AssignedCount,
    int AvailableQuota,
    string BatchLabel);

/// <summary>
/// Admission detail that keeps both a code and a label for community, caste, religion, blood group,
/// occupations and communication disability. TC and leaving dates are strings, while birth and
/// admission dates are DateOnly.
/// </summary>
public sealed record StudentAdmissionDetailResponse(
    Guid Id,
    Guid? StudentProfileId,
    string? GRDNumber,
    string? CurrentGRDNo,
    Guid? AdmissionSourceId,
    string? AdmissionSource,
    string? ExternalAdmissionCode,
    string? AdmissionRowNo,
    string AdmissionNo,
    string CurrentGradeName,
    string CurrentSectionName,
    int AttendancePercentage,
    string? FirstName,
    string? OtherName,
    string? LastName,
    string SelectedGenderCode,
    string Gender,
    string? BirthCertificateNumber,
    string? UpiNo,
    string? NationalId,
    DateOnly DateOfBirth,
    string PlaceOfBirth,
    string? MotherTongue,
    string? Nationality,
    string? CommunityCode,
    string? Community,
    string? CasteCode,
    string? Caste,
    string? SubCasteCode,
    string? SubCaste,
    string? ReligionCode,
    string? Religion,
    bool IsCceDisabled,
    string? CceType,
    string? BloodGroupCode,
    string? BloodGroup,
    string? CommunicationDisabilityCodes,
    string? CommunicationDisability,
    bool? IsRte,
    string? FatherName,
    string? FatherOccupationCode,
    string? FatherOccupation,
    string? MotherName,
    string? MotherOccupationCode,
    string? MotherOccupation,
    string? GuardianName,
    string? GuardianOccupationCode,
    string? GuardianOccupation,
    string ContactNo,
    string? Email,
    string? GuardianAddress,
    string? PresentAddress,
    string? PermanentAddress,
    string? TcNo,
    string? TcDate,
    string? DateOfLeaving,
    string? ApaarId,
    string? SatsId,
    string? RollNo,
    string? Status,
    bool FinalAdmissionCompleted,
    DateOnly? AdmissionDate,
    DateOnly? FinalAdmissionDate);

/// <summary>
/// Registration detail: largely the create request's fields plus identifiers and current placement.
/// CommunicationDisabilities may be null here but is non-nullable in StudentProfileDetailResponse
/// and StudentDetailResponse.
/// </summary>
public sealed record StudentRegistrationDetailResponse(
    Guid Id,
    Guid? StudentProfileId,
    string GRDNumber,
    string AdmissionNo,
    string CurrentGradeName,
    string CurrentSectionName,
    string AdmissionYear,
    Guid AdmissionSourceId,
    string? ExternalAdmissionCode,
    string FirstName,
    string? OtherName,
    string? LastName,
    string Gender,
    string SelectedGenderCode,
    DateOnly DateOfBirth,
    string Religion,
    string? ReligionCode,
    string? PlaceOfBirth,
    string? BirthCertificateNumber,
    string Nationality,
    string? UpiNumber,
    string? UdiseNumber,
    string? NationalId,
    string? Fathername,
    string? FatherOccupation,
    string? Mothername,
    string? MotherOccupation,
    string? FamilyBackground,
    string? Monthlyfamilyincome,
    string? Guardianname,
    string GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    string? GuardianOccupation,
    string Address,
    string? Transportationmode,
    string? TransportationModeCode,
    string? Distanceofresidencefromschool,
    string DistanceOfResidenceCategory,
    string? Transportationroutenumber,
    string? NearestBusStop,
    string Status,
    DateOnly? Admissiondate,
    Guid AdmissionTypeId,
    bool IsAdmissionTypeProvisional,
    Guid AdmissionReasonId,
    bool SameAsPermanent,
    string PresentAddressLine1,
    string? PresentAddressLine2,
    string PresentCity,
    string? PresentState,
    string PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode,
    string? BloodGroup,
    string? CcesType,
    IReadOnlyList<string>? CommunicationDisabilities);

/// <summary>
/// Profile detail that adds readable AdmissionType and AdmissionReason names next to their nullable
/// ids.
/// </summary>
public sealed record StudentProfileDetailResponse(
    Guid StudentProfileId,
    string GRDNumber,
    string AdmissionNo,
    string CurrentGradeName,
    string CurrentSectionName,
    string? AdmissionYear,
    Guid? AdmissionSourceId,
    string? ExternalAdmissionCode,
    string? FirstName,
    string? OtherName,
    string? LastName,
    string Gender,
    string SelectedGenderCode,
    DateOnly DateOfBirth,
    string? Religion,
    string? ReligionCode,
    string? PlaceOfBirth,
    string? BirthCertificateNumber,
    string? Nationality,
    string? UpiNumber,
    string? UdiseNumber,
    string? NationalId,
    string? Fathername,
    string? FatherOccupation,
    string? Mothername,
    string? MotherOccupation,
    string? FamilyBackground,
    string? Monthlyfamilyincome,
    string ContactNo,
    string? GuardianName,
    string? GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    string? GuardianOccupation,
    string? Distanceofresidencefromschool,
    string? DistanceOfResidenceCategory,
    string? Transportationmode,
    string? TransportationModeCode,
    string? Transportationroutenumber,
    string? NearestBusStop,
    string? Address,
    Guid? AdmissionTypeId,
    string? AdmissionType,
    bool? IsAdmissionTypeProvisional,
    Guid? AdmissionReasonId,
    string? AdmissionReason,
    string Status,
    bool? SameAsPermanent,
    string? PresentAddressLine1,
    string? PresentAddressLine2,
    string? PresentCity,
    string? PresentState,
    string? PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode,
    string? BloodGroup,
    string? CcesType,
    IReadOnlyList<string> CommunicationDisabilities);

/// <summary>
/// Workflow summary. Both effective dates are optional strings with Bs and Ad suffixes, and Status
/// is required.
/// </summary>
public sealed record StudentAdmissionWorkflowResponse(
    Guid Id,
    Guid AdmissionId,
    string AdmissionNo,
    string? ChangeType,
    string? ChangeCategory,
    string? EffectiveDateBs,
    string? EffectiveDateAd,
    DateTime RequestedAt,
    Guid RequestedByUserId,
    Guid? ReviewedByUserId,
    DateTime? ReviewedAt,
    string? ReviewRemarks,
    string Status);

/// <summary>
/// Contact numbers for messaging alongside a flag for a running admission transfer process.
/// </summary>
public sealed record StudentWhatsAppPreferencesResponse(
    Guid StudentId,
    string? PhoneNumber,
    string? GuardianContactNumber,
    bool IsAdmissionTransferProcessRunning);

/// <summary>
/// Full workflow request with old and new placement, transfer-certificate fields, and promotion
/// source and target. Status, SubmissionStatus, ApprovalStatus and ReviewerAction are separate
/// required strings, and ValidationMessages reuses ApiMessageDetail.
/// </summary>
public sealed record StudentAdmissionWorkflowDetailResponse(
    Guid Id,
    Guid AdmissionId,
    Guid StudentId,
    string AdmissionNo,
    string? ChangeType,
    string? ChangeCategory,
    string? Remarks,
    string? EffectiveDateBs,
    string? EffectiveDateAd,
    string? OldGradeCode,
    string? OldDivisionCode,
    int? OldRollNumber,
    string? NewGradeCode,
    string? NewDivisionCode,
    int? NewRollNumber,
    string? DestinationSchoolName,
    string? TcNo,
    string? TcDateBs,
    string? TcDateAd,
    bool? TcIssued,
    string? TcRemarks,
    string? NewTcNo,
    string? NewTcDateBs,
    string? NewTcDateAd,
    string? NewTcIssuedFrom,
    string? NewTcRemarks,
    Guid? PromotedFromAcademicYearId,
    Guid? PromotedToAcademicYearId,
    string? PromotedFromClass,
    string? PromotedFromSection,
    int? PromotedFromRoll,
    string? PromotedToClass,
    string? PromotedToSection,
    int? PromotedToRoll,
    string Status,
    string SubmissionStatus,
    string ApprovalStatus,
    string ReviewerAction,
    DateTime RequestedAt,
    Guid RequestedByUserId,
    Guid? ReviewedByUserId,
    DateTime? ReviewedAt,
    string? ReviewRemarks,
    IReadOnlyList<ApiMessageDetail> ValidationMessages);

/// <summary>
/// One promotable class group. NextGradeId and NextAcademicYearId are nullable and travel with
/// IsFinalGrade and a student count.
/// </summary>
public sealed record StudentPromotionTargetResponse(
    Guid AcademicYearId,
    string SourceAcademicYearName,
    Guid SourceGradeId,
    string SourceGradeName,
    Guid SourceSectionId,
    string SourceSectionName,
    Guid? SourceSubjectId,
    string? SourceSubjectName,
    Guid? NextGradeId,
    string? NextGradeName,
    Guid? NextAcademicYearId,
    string? NextAcademicYearName,
    int StudentCount,
    bool IsFinalGrade);

/// <summary>
/// Promotion request record: the target academic year is optional, while the target grade and
/// section names are required strings.
/// </summary>
public sealed record StudentPromotionRequestResponse(
    Guid Id,
    string? SourceAcademicYearName,
    string SourceGradeName,
    string SourceSectionName,
    Guid? SourceSubjectId,
    string? SourceSubjectName,
    Guid? TargetAcademicYearId,
    string? TargetAcademicYearName,
    string TargetGradeName,
    string TargetSectionName,
    string? Remarks,
    string Status,
    bool IsFinalGrade,
    int StudentCount,
    DateTime RequestedAt,
    Guid RequestedByUserId,
    Guid? ReviewedByUserId,
    DateTime? ReviewedAt,
    string? ReviewRemarks);

/// <summary>
/// Combined student view holding profile fields, login-state flags and WorkflowHistory as a list of
/// workflow summaries.
/// </summary>
public sealed record StudentDetailResponse(
    Guid StudentId,
    string GRDNumber,
    string AdmissionNo,
    string CurrentGradeName,
    string CurrentSectionName,
    string PrimaryParentLoginPhone,
    bool HasPassword,
    bool HasUploadedProfilePicture,
    bool MustChangePasswordOnNextLogin,
    string Status,
    string? AdmissionYear,
    string? FirstName,
    string? OtherName,
    string? LastName,
    Guid? AdmissionSourceId,
    string? ExternalAdmissionCode,
    string Gender,
    string SelectedGenderCode,
    DateOnly DateOfBirth,
    string? PlaceOfBirth,
    string? Religion,
    string? ReligionCode,
    string? Nationality,
    string? BirthCertificateNumber,
    string? UpiNumber,
    string? UdiseNumber,
    string? NationalId,
    string? Fathername,
    string? FatherOccupation,
    string? Mothername,
    string? MotherOccupation,
    string? FamilyBackground,
    string? Monthlyfamilyincome,
    string? Guardianname,
    string ContactNo,
    string? GuardianPhone,
    string? GuardianEmail,
    string? GuardianAddress,
    string? GuardianOccupation,
    string? Distanceofresidencefromschool,
    string? DistanceOfResidenceCategory,
    string? Transportationmode,
    string? TransportationModeCode,
    string? Transportationroutenumber,
    string? NearestBusStop,
    string? Address,
    Guid? AdmissionTypeId,
    string? AdmissionType,
    bool? IsAdmissionTypeProvisional,
    Guid? AdmissionReasonId,
    string? AdmissionReason,
    DateOnly? AdmissionDate,
    bool? SameAsPermanent,
    string? PresentAddressLine1,
    string? PresentAddressLine2,
    string? PresentCity,
    string? PresentState,
    string? PresentPostalCode,
    string? PermanentAddressLine1,
    string? PermanentAddressLine2,
    string? PermanentCity,
    string? PermanentState,
    string? PermanentPostalCode,
    string? BloodGroup,
    string? CcesType,
    IReadOnlyList<string> CommunicationDisabilities,
    bool? IsRte,
    int AttendancePercentage,
    string? TcNo,
    string? TcDate,
    string? DateOfLeaving,
    string? ApaarId,
    string? SatsId,
    string? RollNo,
    IReadOnlyList<StudentAdmissionWorkflowResponse> WorkflowHistory);

/// <summary>
/// Take defaults to 250 and GradeId to null, so new StudentSearchLookupRequest(text) asks for up to
/// 250 matches with no grade filter. The type accepts a null Query.
/// </summary>
public sealed record StudentSearchLookupRequest(
    string? Query,
    Guid? GradeId = null,
    int Take = 250);

/// <summary>
/// Same defaults as the search lookup: no grade filter and a Take of 250.
/// </summary>
public sealed record StudentRegistrationLookupRequest(
    string? Query,
    Guid? GradeId = null,
    int Take = 250);

/// <summary>
/// Only GradeId and NewRegistration are positional without defaults; DateOfBirth defaults to null.
/// </summary>
public sealed record StudentAdmissionBatchLookupRequest(
    Guid? GradeId,
    bool NewRegistration,
    DateOnly? DateOfBirth = null);

/// <summary>
/// Action is the only non-nullable field. Every target, transfer-certificate and remark field may
/// be null.
/// </summary>
public sealed record StudentAdmissionApprovalActionRequest(
    string Action,
    string? EffectiveDateBs,
    Guid? ToGradeId,
    Guid? ToSectionId,
    Guid? ToAcademicYearId,
    string? DestinationSchoolName,
    string? TcNo,
    string? TcDateBs,
    bool? TcIssued,
    string? TcRemarks,
    string? ReviewRemarks);

/// <summary>
/// The source year, grade and section are required, while the subject and target year may be null.
/// </summary>
public sealed record StudentGradePromotionRequest(
    Guid SourceAcademicYearId,
    Guid SourceGradeId,
    Guid SourceSectionId,
    Guid? SourceSubjectId,
    Guid? TargetAcademicYearId,
    string? Remarks);

/// <summary>
/// Adds a Status filter and uses a smaller default Take of 100.
/// </summary>
public sealed record StudentStatusLookupRequest(
    string? Query,
    Guid? GradeId = null,
    string? Status = null,
    int Take = 100);

/// <summary>
/// Code-generation settings stored as JSON in the StudentCode.Generation setting. The Current and
/// Pending properties form two parallel sets with identical defaults, and nothing in this record
/// moves Pending values into Current.
/// </summary>
public sealed record StudentCodeGenerationConfiguration
{
    /// <summary>
    /// Shared instance returned by the client whenever the setting is missing, empty, unreadable or
    /// fails to load. Every property is init-only, so callers cannot change it, and
    /// with-expressions produce copies.
    /// </summary>
    public static StudentCodeGenerationConfiguration Default { get; } = new();

    public string CurrentGenerationMode { get; init; } = StudentCodeGenerationMode.StartNumberAutoIncrement;
    /// <summary>
    /// Braced placeholders sit inside the prefix template; nothing in this record expands them.
    /// </summary>
    public string CurrentPrefixTemplate { get; init; } = "SCH-{academicYearStart}{admissionPart}";
    /// <summary>
    /// The format "000" and a slot size of 3 agree by default: with a .NET custom numeric format,
    /// start number 1 prints as 001.
    /// </summary>
    public string CurrentNumberFormat { get; init; } = "000";
    public long CurrentStartNumber { get; init; } = 1;
    public int CurrentSlotSizeInDigits { get; init; } = 3;
    /// <summary>
    /// SpecificNumber is kept as a string, while StartNumber is a long.
    /// </summary>
    public string CurrentSpecificNumber { get; init; } = "1";
    /// <summary>
    /// The pending set starts equal to the current one.
    /// </summary>
    public string PendingGenerationMode { get; init; } = StudentCodeGenerationMode.StartNumberAutoIncrement;
    public string PendingPrefixTemplate { get; init; } = "SCH-{academicYearStart}{admissionPart}";
    public string PendingNumberFormat { get; init; } = "000";
    public long PendingStartNumber { get; init; } = 1;
    public int PendingSlotSizeInDigits { get; init; } = 3;
    public string PendingSpecificNumber { get; init; } = "1";

    /// <summary>
    /// The unprefixed aliases read and write the Current properties, so GenerationMode and
    /// CurrentGenerationMode are one value. Serialising writes both names, and when reading JSON
    /// that holds both, whichever appears later wins.
    /// </summary>
    public string GenerationMode { get => CurrentGenerationMode; init => CurrentGenerationMode = value; }
    public string PrefixTemplate { get => CurrentPrefixTemplate; init => CurrentPrefixTemplate = value; }
    public string NumberFormat { get => CurrentNumberFormat; init => CurrentNumberFormat = value; }
    public long StartNumber { get => CurrentStartNumber; init => CurrentStartNumber = value; }
    /// <summary>
    /// SlotSize maps to CurrentSlotSizeInDigits, so the client's with { SlotSize = 100 } replaces
    /// only the current slot size and leaves PendingSlotSizeInDigits as read.
    /// </summary>
    public int SlotSize { get => CurrentSlotSizeInDigits; init => CurrentSlotSizeInDigits = value; }
    public string SpecificNumber { get => CurrentSpecificNumber; init => CurrentSpecificNumber = value; }
}

/// <summary>
/// Mutable body posted by InterpretVoiceCommandAsync. RawText starts empty rather than null, and
/// Locale is optional.
/// </summary>
public sealed class VoiceCommandInterpretRequest
{
    public string RawText { get; set; } = string.Empty;
    public string? Locale { get; set; }
}

/// <summary>
/// The strings and lists have non-null defaults, so a reply that omits them deserialises to empty
/// text and empty lists instead of null.
/// </summary>
public sealed class VoiceCommandInterpretResponse
{
    public string Intent { get; set; } = string.Empty;
    public string? IntentLabel { get; set; }
    /// <summary>
    /// Confidence is a double taken as sent; no range is checked here.
    /// </summary>
    public double Confidence { get; set; }
    public string? EntityType { get; set; }
    public string? EntityLabel { get; set; }
    public Guid? EntityId { get; set; }
    /// <summary>
    /// Payload stays a raw JsonObject, so its structure is not bound to a typed model and must be
    /// read by key.
    /// </summary>
    public System.Text.Json.Nodes.JsonObject? Payload { get; set; }
    public string Summary { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string? ConnectionUsed { get; set; }
    public bool CanExecute { get; set; }
    public bool RequiresConfirmation { get; set; }
    public string? ConfirmationPrompt { get; set; }
    public List<string> MissingFields { get; set; } = [];
    public List<string> Suggestions { get; set; } = [];
}
