/*
 * Declares async access to identity card templates, listed, saved with the saving user's id and
 * deleted by id, and to students eligible for printing, filtered by optional campus, grade level,
 * section and search text with a take count.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Infrastructure;

public interface IIdentityCardRepository
{
    Task<IReadOnlyCollection<IdentityCardTemplateResponse>> GetTemplatesAsync(CancellationToken token);
    Task<IdentityCardTemplateResponse> SaveTemplateAsync(SaveIdentityCardTemplateRequest request, long userId, CancellationToken token);
    Task DeleteTemplateAsync(long templateId, CancellationToken token);
    Task<IReadOnlyCollection<IdentityCardStudentResponse>> GetPrintableStudentsAsync(long? campusId, long? gradeLevelId, long? sectionId, string? search, int take, CancellationToken token);
}
