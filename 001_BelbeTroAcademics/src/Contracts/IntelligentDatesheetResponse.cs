/*
 * Result record for a generated exam datesheet: a can-generate flag, the planned count, the items,
 * missing teacher assignments and problem messages.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record IntelligentDatesheetResponse(
    bool CanGenerate,
    int PlannedCount,
    IReadOnlyCollection<IntelligentDatesheetItemResponse> Items,
    IReadOnlyCollection<MissingTeacherAssignmentResponse> MissingAssignments,
    IReadOnlyCollection<string> Problems);
