/*
 * Models an admission application whose fields are fixed at creation. Only Status changes, from
 * Draft to Submitted through Submit.
 */
using BelbeTro.SharedKernel;

namespace BelbeTro.Admissions.Domain;

public sealed class AdmissionApplication : AggregateRoot
{
    public long? AdmissionApplicationId { get; init; }
    public string ApplicantName { get; init; } = string.Empty;
    public string DesiredGrade { get; init; } = string.Empty;
    public string Status { get; private set; } = "Draft";

    public void Submit() => Status = "Submitted";
}
