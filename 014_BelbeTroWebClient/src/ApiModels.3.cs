namespace BelbeTro.Web.Client
{
    public sealed record MasterDataOptionResponse(long Id, string Name);
    public sealed record SectionOptionResponse(long Id, string Name, long CampusId, long GradeLevelId);
    /// <summary>
    /// SectionId alone is nullable, so an option may carry no section id; check for null before
    /// filtering by section.
    /// </summary>
    public sealed record FeeBillingEnrollmentOptionResponse(
        long CampusId,
        string CampusName,
        long GradeLevelId,
        string GradeName,
        long? SectionId,
        string SectionName);
    public sealed record FeeBillingPreviewResponse(int EnrolledStudents, int BillableStudents, int InvoicesToGenerate);
    public sealed record CreatedEntityResponse(long Id, string EntityName);
    public sealed record CampusResponse(
        long CampusId,
        string CampusCode,
        string CampusName,
        string City,
        string Country,
        bool IsActive);
    /// <summary>
    /// Parameter names become the JSON field names, so renaming one changes the body the server
    /// receives.
    /// </summary>
    public sealed record CreateCampusRequest(
        string CampusCode,
        string CampusName,
        string City,
        string Country,
        bool IsActive);
}
