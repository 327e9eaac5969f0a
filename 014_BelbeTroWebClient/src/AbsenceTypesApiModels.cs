namespace BelbeTro.Web.Client;

public sealed record AbsenceTypeResponse(
    long AbsenceTypeId,
    string AbsenceTypeName,
    bool IsActive
);

/// <summary>
/// Carries no id; AbsenceTypeId appears only in the response.
/// </summary>
public sealed record CreateAbsenceTypeRequest(
    string AbsenceTypeName,
    bool IsActive
);
