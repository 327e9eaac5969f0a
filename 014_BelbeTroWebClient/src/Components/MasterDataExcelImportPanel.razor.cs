/*
 * Adapts the generic import panel to the master data of one entity, sending both the template
 * download and the upload to the API client with EntityKey.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Components;

public partial class MasterDataExcelImportPanel
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    [Parameter, EditorRequired] public string EntityKey { get; set; } = string.Empty;
    [Parameter] public EventCallback OnImported { get; set; }

    private Task<(string FileName, string ContentType, byte[] Content)> DownloadAsync() =>
        ApiClient.DownloadMasterDataExcelTemplateAsync(EntityKey);

    private async Task<ExcelBulkImportResult?> ImportAsync(string fileName, byte[] content)
    {
        var result = await ApiClient.ImportMasterDataExcelAsync(EntityKey, fileName, content);
        // Copies the API result field by field into the shape the panel expects; a null API result
        // stays null.
        return result is null ? null : new ExcelBulkImportResult(result.Succeeded, result.Message, result.RejectedFileName, result.RejectedContentType, result.RejectedContent);
    }
}
