namespace BelbeTro.Academics.Application;

using BelbeTro.Academics.Contracts;

/// <summary>Manages identity-card designs and exposes printable student data.</summary>
public interface IIdentityCardService
{
    /// <summary>Lists identity-card designs.</summary>
    Task<IReadOnlyCollection<IdentityCardTemplateResponse>> GetTemplatesAsync(CancellationToken token);

    /// <summary>Creates or updates an identity-card design.</summary>
    Task<IdentityCardTemplateResponse> SaveTemplateAsync(SaveIdentityCardTemplateRequest request, long userId, CancellationToken token);

    /// <summary>Deletes an identity-card design.</summary>
    Task DeleteTemplateAsync(long templateId, CancellationToken token);

    /// <summary>Loads students for printing identity cards.</summary>
    Task<IReadOnlyCollection<IdentityCardStudentResponse>> GetPrintableStudentsAsync(long? campusId, long? gradeLevelId,
        long? sectionId, string? search, int take, CancellationToken token);
}
