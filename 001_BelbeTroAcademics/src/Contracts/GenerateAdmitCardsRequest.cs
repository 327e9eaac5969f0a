/*
 * Admit-card generation input: one exam term, a minimum attendance percentage and whether fee
 * clearance is required.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record GenerateAdmitCardsRequest(
    long ExamTermId,
    decimal MinimumAttendancePercent,
    bool RequireFeeClearance,
    long? IssuedByStaffId);
