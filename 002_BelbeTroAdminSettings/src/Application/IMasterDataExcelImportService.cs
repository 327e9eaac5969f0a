/*
 * Declares the master-data Excel contract: building a template for an entity key, and importing an
 * uploaded stream for that key on a caller's behalf.
 */
using BelbeTro.AdminSettings.Contracts;

namespace BelbeTro.AdminSettings.Application;

public interface IMasterDataExcelImportService
{
    MasterDataExcelTemplateResponse CreateTemplate(string entityKey);
    Task<MasterDataExcelImportResponse> ImportAsync(string entityKey, Stream uploadStream, string fileName, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
}
