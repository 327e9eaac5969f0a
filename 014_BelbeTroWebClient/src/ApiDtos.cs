namespace BelbeTro.Web.Client;

/// <summary>
/// Each invoice carries exactly one product line, and Quantity is decimal, so fractional quantities
/// are allowed.
/// </summary>
public sealed record CreateSaleInvoiceRequest(
    string InvoiceNumber,
    long CampusId,
    DateTime SaleDate,
    string? CustomerName,
    decimal DiscountAmount,
    decimal TaxAmount,
    string PaymentStatus,
    long ProductId,
    decimal Quantity,
    decimal UnitPrice,
    long? CreatedByStaffId);

public sealed record CreateStaffDesignationRequest(
    string DesignationName,
    string? StaffCategory,
    bool IsTeachingStaff);

public sealed record CreateTransportationRouteRequest(
    long CampusId,
    string RouteName,
    decimal RouteFee,
    bool IsActive);

/// <summary>
/// The last two parameters default to null, so callers written before they existed still compile
/// without passing them.
/// </summary>
public sealed record CreateStaffRequest(
    string? StaffCode,
    long CampusId,
    long DesignationId,
    string FirstName,
    string? LastName,
    string? Email,
    string PrimaryPhone,
    DateOnly? JoinDate,
    string EmploymentStatus,
    string SalaryMode,
    decimal BaseSalary,
    string? BiometricEmployeeCode,
    bool IsActive,
    long? PrimarySubjectId = null,
    string? AvailabilityTime = null);
