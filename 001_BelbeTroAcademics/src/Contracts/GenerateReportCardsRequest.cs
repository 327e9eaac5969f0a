/*
 * Report-card generation input: one exam term and an optional id for the staff member generating
 * them.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record GenerateReportCardsRequest(
    long ExamTermId,
    long? GeneratedByStaffId);
