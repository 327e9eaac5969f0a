/*
 * Drives an Excel template download and an upload-import from a Blazor component. The actual
 * fetching and importing are left to delegates supplied by the parent. Both handlers share the
 * busy, succeeded and message fields: busy stops a second action from starting while one is
 * running, and succeeded and message hold the outcome that is shown. File bytes reach the browser
 * as Base64 strings through the JavaScript function belbeTroFiles.download. After a successful
 * import, OnImported notifies the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Components;

public partial class ExcelBulkImportPanel
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string Title { get; set; } = "Excel bulk import";
    [Parameter] public string Description { get; set; } =
        "Download the format, fill your data, then upload. If any row fails validation, nothing is imported and a rejected file with Remarks is returned.";
    /// <summary>
    /// Called by DownloadTemplateAsync, which passes the returned name, MIME type and bytes to the
    /// browser download.
    /// </summary>
    [Parameter, EditorRequired] public Func<Task<(string FileName, string ContentType, byte[] Content)>> DownloadTemplate { get; set; } = default!;
    /// <summary>
    /// Receives the uploaded file name and its full bytes; returning null makes the panel report
    /// "Excel import failed."
    /// </summary>
    [Parameter, EditorRequired] public Func<string, byte[], Task<ExcelBulkImportResult?>> ImportFile { get; set; } = default!;
    [Parameter] public EventCallback OnImported { get; set; }

    private bool busy;
    private bool succeeded;
    private string? message;

    private async Task DownloadTemplateAsync()
    {
        // Returns at once while any download or upload is running, because both handlers share
        // busy.
        if (busy) return;
        busy = true;
        message = null;
        try
        {
            var template = await DownloadTemplate();
            await JS.InvokeVoidAsync("belbeTroFiles.download", template.FileName, template.ContentType, Convert.ToBase64String(template.Content));
            succeeded = true;
            message = "Format downloaded. Fill data rows and leave the Remarks column blank.";
        }
        catch (Exception ex)
        {
            succeeded = false;
            message = ex.Message;
        }
        finally
        {
            busy = false;
        }
    }

    private async Task UploadExcelAsync(InputFileChangeEventArgs args)
    {
        if (busy) return;
        var file = args.File;
        if (file is null) return;

        busy = true;
        message = null;
        succeeded = false;
        try
        {
            // Only the name's extension is checked here, case-insensitively, so "DATA.XLSX"
            // passes; the content is not inspected.
            if (!file.Name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                message = "Upload an .xlsx Excel file using the downloaded format.";
                return;
            }

            // The limit is 5 * 1024 * 1024 = 5,242,880 bytes, so a file of exactly that size is
            // accepted.
            if (file.Size > 5 * 1024 * 1024)
            {
                message = "The Excel file must be 5 MB or smaller.";
                return;
            }

            // The same limit is passed here because OpenReadStream otherwise applies its own
            // smaller default maximum and would throw on larger files.
            await using var stream = file.OpenReadStream(5 * 1024 * 1024);
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);

            var result = await ImportFile(file.Name, buffer.ToArray());
            if (result is null)
            {
                message = "Excel import failed.";
                return;
            }

            // The server message is shown whether or not the import succeeded.
            succeeded = result.Succeeded;
            message = result.Message;
            // The rejected workbook is downloaded only when both a name and non-empty content come
            // back; a missing content type falls back to the .xlsx MIME type.
            if (!string.IsNullOrWhiteSpace(result.RejectedFileName) && result.RejectedContent is { Length: > 0 })
            {
                await JS.InvokeVoidAsync("belbeTroFiles.download",
                    result.RejectedFileName,
                    result.RejectedContentType ?? "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                    Convert.ToBase64String(result.RejectedContent));
            }

            // The parent is notified only on success, and only if it bound a handler.
            if (result.Succeeded && OnImported.HasDelegate)
                await OnImported.InvokeAsync();
        }
        catch (Exception ex)
        {
            succeeded = false;
            message = ex.Message;
        }
        finally
        {
            busy = false;
        }
    }
}
