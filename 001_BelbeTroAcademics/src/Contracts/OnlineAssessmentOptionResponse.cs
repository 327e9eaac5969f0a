/*
 * Immutable positional record for one option: identifier, display order and HTML content.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record OnlineAssessmentOptionResponse(
    long OptionId,
    int DisplayOrder,
    string ContentHtml);
