/*
 * Wraps the server's finance, payroll, inventory, communication and master-data HTTP endpoints as
 * typed async methods on the partial BelbeTroApiClient. Most methods build a relative path, adding
 * query strings through BuildUrl. They send it with SendAsync or SendWithStatusAsync and read the
 * typed result with ReadEnvelopeAsync. How failure reaches the caller depends on the method's
 * shape. List reads return an empty collection instead of null. Saves, deletes and workflow
 * actions return a (result, error) pair, with the error text from ReadErrorMessageAsync. The
 * Create… methods report only a bool from PostMasterDataAsync, and GetPayrollReportSnapshotAsync
 * throws. None of these methods keeps state between calls; they share only the class's helpers and
 * JsonOptions.
 */
using System.Net.Http.Json;

namespace BelbeTro.Web.Client;

public sealed partial class BelbeTroApiClient
{
    /// <summary>
    /// Posts the generation request and returns either the batch summary or an error string. It
    /// deserializes the ApiEnvelope itself, rather than using ReadEnvelopeAsync, so it can surface
    /// the envelope's Message when Data is missing.
    /// </summary>
    public async Task<(BulkFeeInvoiceGenerationResponse? Response, string? Error)> GenerateMonthlyFeeInvoicesWithStatusAsync(GenerateMonthlyFeeInvoicesRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/finance/invoices/generate-monthly", request);

        // A non-success status is handled before any body parsing, so an error payload is never
        // deserialized as a BulkFeeInvoiceGenerationResponse.
        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = await ReadErrorMessageAsync(response);
            return (null, errorMessage);
        }

        // Even with a success status, an envelope that is null or has null Data is treated as a
        // failure below.
        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<BulkFeeInvoiceGenerationResponse>>(JsonOptions);
        if (envelope?.Data is null)
        {
            // When the envelope itself is null, envelope?.Message is null and IsNullOrWhiteSpace
            // is true, so the fixed text is returned. The envelope.Message branch is therefore
            // only reached when the envelope exists with non-blank text. Example:
            // {"data":null,"message":"No enrollments"} returns (null, "No enrollments"), while a
            // message of "  " returns the fixed text.
            return (null, string.IsNullOrWhiteSpace(envelope?.Message) ? "Monthly billing request failed." : envelope.Message);
        }

        return (envelope.Data, null);
    }

    /// <summary>
    /// take limits how many batches are requested, 100 by default, and is passed to BuildUrl as a
    /// query parameter.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeInvoiceBatchResponse>> GetFeeInvoiceBatchesAsync(int take = 100)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/finance/invoice-batches", ("take", take)));
        // The empty collection is handed to ReadEnvelopeAsync, and the trailing ?? [] still
        // guarantees callers a non-null collection whatever ReadEnvelopeAsync yields.
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<FeeInvoiceBatchResponse>>(response, []);
        return result ?? [];
    }

    /// <summary>
    /// The academic year id is the only filter for the enrollment options.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeBillingEnrollmentOptionResponse>> GetFeeBillingEnrollmentOptionsAsync(long academicYearId)
    {
        var response = await SendAsync(
            HttpMethod.Get,
            BuildUrl("api/v1/finance/billing-enrollment-options", ("academicYearId", academicYearId)));

        var result = await ReadEnvelopeAsync<IReadOnlyCollection<FeeBillingEnrollmentOptionResponse>>(response, []);
        return result ?? [];
    }

    /// <summary>
    /// Reads a billing preview scoped by academic year, invoice month and invoice date. The
    /// optional campus, grade level, section and route ids narrow it, and the flag controls
    /// transport fee heads. All eight values are handed to BuildUrl as query parameters;
    /// invoiceMonth is forwarded as the caller's string without parsing.
    /// </summary>
    public async Task<FeeBillingPreviewResponse> GetFeeBillingPreviewAsync(
        long academicYearId,
        string invoiceMonth,
        DateOnly invoiceDate,
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long? routeId,
        bool includeTransportFeeHeads)
    {
        var response = await SendAsync(
            HttpMethod.Get,
            BuildUrl(
                "api/v1/finance/billing-preview",
                ("academicYearId", academicYearId),
                ("invoiceMonth", invoiceMonth),
                ("invoiceDate", invoiceDate),
                ("campusId", campusId),
                ("gradeLevelId", gradeLevelId),
                ("sectionId", sectionId),
                ("routeId", routeId),
                ("includeTransportFeeHeads", includeTransportFeeHeads)));

        // Unlike the status-aware methods, the status code is not checked here; what a failed
        // response produces is left to ReadEnvelopeAsync.
        return await ReadEnvelopeAsync<FeeBillingPreviewResponse>(response);
    }

    /// <summary>
    /// batchId is interpolated into the path, and the result is that batch's invoices as grid rows.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetFeeInvoiceBatchBreakupAsync(long batchId)
    {
        var response = await SendAsync(
            HttpMethod.Get,
            $"api/v1/finance/invoice-batches/{batchId}/invoices");

        var result = await ReadEnvelopeAsync<IReadOnlyCollection<FeeInvoiceGridRowResponse>>(response, []);
        return result ?? [];
    }

    public async Task<(FeeInvoiceBatchResponse? Response, string? Error)> MarkFeeInvoiceBatchPrintedAsync(long batchId)
    {
        // An empty anonymous object is sent as the PUT body; the batch id in the path carries the
        // whole request.
        var response = await SendAsync(HttpMethod.Put, $"api/v1/finance/invoice-batches/{batchId}/printed", new { });

        if (response.IsSuccessStatusCode)
        {
            // On success the updated batch is read from the envelope; on failure only the error
            // text is returned.
            var result = await ReadEnvelopeAsync<FeeInvoiceBatchResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Success is judged from the status code alone; no response body is read when the delete
    /// succeeds.
    /// </summary>
    public async Task<(bool Success, string? Error)> DeleteFeeInvoiceBatchAsync(long batchId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/finance/invoice-batches/{batchId}");

        if (response.IsSuccessStatusCode)
        {
            return (true, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (false, errorMessage);
    }

    /// <summary>
    /// Optional campus, grade level and section ids and the search text narrow the due summaries.
    /// minOutstanding defaults to 0m and take to 200, and both are forwarded unless the caller
    /// overrides them.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeStudentDueSummaryResponse>> GetFeeDueSummariesAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        string? search,
        decimal minOutstanding = 0m,
        int take = 200)
    {
        var response = await SendAsync(
            HttpMethod.Get,
            BuildUrl(
                "api/v1/finance/dues",
                ("campusId", campusId),
                ("gradeLevelId", gradeLevelId),
                ("sectionId", sectionId),
                ("search", search),
                ("minOutstanding", minOutstanding),
                ("take", take)));

        var result = await ReadEnvelopeAsync<IReadOnlyCollection<FeeStudentDueSummaryResponse>>(response, []);
        return result ?? [];
    }

    /// <summary>
    /// fromDate and toDate bound the collection period; campusId and paymentMode are optional and
    /// default to null.
    /// </summary>
    public async Task<FeeCollectionSummaryResponse> GetFeeCollectionSummaryAsync(
        DateOnly fromDate,
        DateOnly toDate,
        long? campusId = null,
        string? paymentMode = null)
    {
        var response = await SendAsync(
            HttpMethod.Get,
            BuildUrl(
                "api/v1/finance/collections/summary",
                ("fromDate", fromDate),
                ("toDate", toDate),
                ("campusId", campusId),
                ("paymentMode", paymentMode)));

        return await ReadEnvelopeAsync<FeeCollectionSummaryResponse>(response);
    }

    /// <summary>
    /// The server allocates the amount to the student's open invoices. Response is null whenever
    /// Error is set.
    /// </summary>
    public Task<(FeePaymentResponse? Response, string? Error)> CreateAutoFeePaymentAsync(CreateAutoFeePaymentRequest request) =>
        SendWithStatusAsync<FeePaymentResponse>(HttpMethod.Post, "api/v1/finance/payments/auto-allocate", request);

    /// <summary>
    /// Inbox and history call sibling endpoints and return the same ApprovalRequestResponse shape;
    /// neither takes any parameters.
    /// </summary>
    public async Task<IReadOnlyCollection<ApprovalRequestResponse>> GetApprovalInboxAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/approvals/inbox");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<ApprovalRequestResponse>>(response, []);
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<ApprovalRequestResponse>> GetApprovalHistoryAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/approvals/history");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<ApprovalRequestResponse>>(response, []);
        return result ?? [];
    }

    /// <summary>
    /// Null when the request is not found or not visible to the caller.
    /// </summary>
    public async Task<ApprovalRequestHistoryResponse?> GetApprovalRequestAsync(long requestId)
    {
        // A non-success status short-circuits to null without reading any error text, so callers
        // cannot tell one failure status from another.
        var response = await SendAsync(HttpMethod.Get, $"api/v1/finance/approvals/{requestId}");
        return response.IsSuccessStatusCode ? await ReadEnvelopeAsync<ApprovalRequestHistoryResponse>(response) : null;
    }

    /// <summary>
    /// requestId goes in the path and the decision body is sent as a PUT; the outcome comes back as
    /// a (response, error) pair from SendWithStatusAsync.
    /// </summary>
    public Task<(ApprovalDecisionResponse? Response, string? Error)> DecideApprovalAsync(long requestId, ApprovalDecisionRequest request) =>
        SendWithStatusAsync<ApprovalDecisionResponse>(HttpMethod.Put, $"api/v1/finance/approvals/{requestId}/decision", request);

    // These reads go through SendAsync without a payload: SendWithStatusAsync always sends a JSON
    // body, which the browser refuses on a GET.
    public async Task<(PayrollDashboardResponse? Response, string? Error)> GetPayrollDashboardResultAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/payroll/dashboard");
        // Each branch reads the body once: the envelope on success, the error text otherwise. The
        // Response slot is null on every non-success status.
        return response.IsSuccessStatusCode
            ? (await ReadEnvelopeAsync<PayrollDashboardResponse>(response), null)
            : (null, await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// On failure the runs slot is an empty collection rather than null, so callers can bind it
    /// directly and show Error separately. campusId is optional and take defaults to 50.
    /// </summary>
    public async Task<(IReadOnlyCollection<PayrollRunSummaryResponse> Runs, string? Error)> GetPayrollRunsResultAsync(long? campusId = null, int take = 50)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/finance/payroll/runs", ("campusId", campusId), ("take", take)));
        return response.IsSuccessStatusCode
            ? (await ReadEnvelopeAsync<IReadOnlyCollection<PayrollRunSummaryResponse>>(response, []) ?? [], null)
            : ([], await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// includeInactive defaults to true, so inactive components are requested unless the caller
    /// passes false.
    /// </summary>
    public async Task<(IReadOnlyCollection<PayrollComponentResponse> Components, string? Error)> GetPayrollComponentsResultAsync(bool includeInactive = true)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/finance/payroll/components", ("includeInactive", includeInactive)));
        return response.IsSuccessStatusCode
            ? (await ReadEnvelopeAsync<IReadOnlyCollection<PayrollComponentResponse>>(response, []) ?? [], null)
            : ([], await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// Wraps the Result variant and discards its error, so a failed load and an empty component
    /// list both come back as an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<PayrollComponentResponse>> GetPayrollComponentsAsync(bool includeInactive = true)
    {
        var (components, _) = await GetPayrollComponentsResultAsync(includeInactive);
        return components;
    }

    /// <summary>
    /// A null or non-positive component id creates a component; any other id updates that one.
    /// </summary>
    public Task<(PayrollComponentResponse? Response, string? Error)> SavePayrollComponentAsync(long? componentId, SavePayrollComponentRequest request) =>
        componentId is > 0
            ? SendWithStatusAsync<PayrollComponentResponse>(HttpMethod.Put, $"api/v1/finance/payroll/components/{componentId}", request)
            : SendWithStatusAsync<PayrollComponentResponse>(HttpMethod.Post, "api/v1/finance/payroll/components", request);

    /// <summary>
    /// The request body describes the new run, and the created run's summary is returned.
    /// </summary>
    public Task<(PayrollRunSummaryResponse? Response, string? Error)> CreatePayrollRunAsync(CreatePayrollRunRequest request) =>
        SendWithStatusAsync<PayrollRunSummaryResponse>(HttpMethod.Post, "api/v1/finance/payroll/runs", request);

    /// <summary>
    /// Calculation is triggered by a POST with an empty body. It returns a
    /// PayrollRunDetailResponse, a different shape from the summary returned on creation.
    /// </summary>
    public Task<(PayrollRunDetailResponse? Response, string? Error)> CalculatePayrollRunAsync(long payrollRunId) =>
        SendWithStatusAsync<PayrollRunDetailResponse>(HttpMethod.Post, $"api/v1/finance/payroll/runs/{payrollRunId}/calculate", new { });

    /// <summary>
    /// Submitting returns an ApprovalRequestResponse, the same shape listed by
    /// GetApprovalInboxAsync and GetApprovalHistoryAsync.
    /// </summary>
    public Task<(ApprovalRequestResponse? Response, string? Error)> SubmitPayrollRunAsync(long payrollRunId) =>
        SendWithStatusAsync<ApprovalRequestResponse>(HttpMethod.Post, $"api/v1/finance/payroll/runs/{payrollRunId}/submit", new { });

    /// <summary>
    /// Unlike the other payroll reads, this one throws InvalidOperationException instead of
    /// returning an error tuple. It throws once for a failed status and once for a successful
    /// response that yields no data.
    /// </summary>
    public async Task<PayrollReportSnapshotResponse> GetPayrollReportSnapshotAsync(long? campusId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/finance/payroll/reports/data", ("campusId", campusId)));
        if (!response.IsSuccessStatusCode)
        {
            // If ReadErrorMessageAsync gives null, the fixed fallback text is used, so the
            // exception message is never null.
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The payroll reporting data could not be loaded.");
        }

        // The ?? throw turns a null envelope result into an exception, so a returned snapshot is
        // never null.
        return await ReadEnvelopeAsync<PayrollReportSnapshotResponse>(response)
               ?? throw new InvalidOperationException("The payroll reporting data response was empty.");
    }

    /// <summary>
    /// The expense and inventory creates all delegate to PostMasterDataAsync and report only a
    /// bool. Unlike the tuple-returning saves, no error text reaches the caller and the created
    /// record is not returned.
    /// </summary>
    public Task<bool> CreateExpenseCategoryAsync(CreateExpenseCategoryRequest request)
    {
        return PostMasterDataAsync("api/v1/finance/expense-categories", request);
    }

    public Task<bool> CreateExpenseTransactionAsync(CreateExpenseTransactionRequest request)
    {
        return PostMasterDataAsync("api/v1/finance/expenses", request);
    }

    /// <summary>
    /// Inventory endpoints share the same bool-only create path as the finance expense calls above.
    /// </summary>
    public Task<bool> CreateProductAsync(CreateProductRequest request)
    {
        return PostMasterDataAsync("api/v1/inventory/products", request);
    }

    public Task<bool> CreateStockBatchAsync(CreateStockBatchRequest request)
    {
        return PostMasterDataAsync("api/v1/inventory/stock-batches", request);
    }

    public Task<bool> CreateStockMovementAsync(CreateStockMovementRequest request)
    {
        return PostMasterDataAsync("api/v1/inventory/stock-movements", request);
    }

    public Task<bool> CreatePurchaseOrderAsync(CreatePurchaseOrderRequest request)
    {
        return PostMasterDataAsync("api/v1/inventory/purchase-orders", request);
    }

    public Task<bool> CreateSaleInvoiceAsync(CreateSaleInvoiceRequest request)
    {
        return PostMasterDataAsync("api/v1/inventory/sale-invoices", request);
    }

    /// <summary>
    /// Campus lookup options come from the master-data lookup path. GetCampusesAsync is separate:
    /// it reads full campus records from another endpoint and checks the status first.
    /// </summary>
    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCampusOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/lookups/campuses");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<MasterDataOptionResponse>>(response, []);
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<BroadcastResponse>> GetBroadcastsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/communication/broadcasts");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<BroadcastResponse>>(response, []);
        return result ?? [];
    }

    /// <summary>
    /// Returns the single broadcast as ReadEnvelopeAsync reads it, without the status check used by
    /// the save and workflow calls below.
    /// </summary>
    public async Task<BroadcastResponse> GetBroadcastAsync(long broadcastId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/communication/broadcasts/{broadcastId}");
        return await ReadEnvelopeAsync<BroadcastResponse>(response);
    }

    /// <summary>
    /// A null id POSTs to the collection to create a broadcast, and any non-null id, zero included,
    /// PUTs to that broadcast's own URL. This differs from SavePayrollComponentAsync, which also
    /// creates for ids of zero or less.
    /// </summary>
    public async Task<(BroadcastResponse? Data, string? Error)> SaveBroadcastAsync(long? broadcastId, SaveBroadcastRequest request)
    {
        var response = await SendAsync(
            broadcastId is null ? HttpMethod.Post : HttpMethod.Put,
            broadcastId is null ? "api/v1/communication/broadcasts" : $"api/v1/communication/broadcasts/{broadcastId}",
            request);

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<BroadcastResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Submit, Queue and Cancel each send a BroadcastDecisionRequest to their own endpoint. The
    /// request carries a fixed action name, null comments and the caller's rowVersion bytes. On
    /// success the updated broadcast is returned.
    /// </summary>
    public async Task<(BroadcastResponse? Data, string? Error)> SubmitBroadcastAsync(long broadcastId, byte[] rowVersion)
    {
        var response = await SendAsync(
            HttpMethod.Post,
            $"api/v1/communication/broadcasts/{broadcastId}/submit",
            new BroadcastDecisionRequest("Submit", null, rowVersion));

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<BroadcastResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Unlike the fixed-action calls, the decision text and optional comments come from the caller
    /// and go to the shared decision endpoint, still with the rowVersion.
    /// </summary>
    public async Task<(BroadcastResponse? Data, string? Error)> DecideBroadcastAsync(long broadcastId, string decision, string? comments, byte[] rowVersion)
    {
        var response = await SendAsync(
            HttpMethod.Post,
            $"api/v1/communication/broadcasts/{broadcastId}/decision",
            new BroadcastDecisionRequest(decision, comments, rowVersion));

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<BroadcastResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Decides on a single recipient's attachment. Both ids go in the path, and the body carries
    /// only the decision and comments, with no rowVersion. The whole broadcast is returned, not
    /// just the recipient.
    /// </summary>
    public async Task<(BroadcastResponse? Data, string? Error)> DecideBroadcastAttachmentAsync(long broadcastId, long recipientId, string decision, string? comments)
    {
        var response = await SendAsync(
            HttpMethod.Post,
            $"api/v1/communication/broadcasts/{broadcastId}/recipients/{recipientId}/decision",
            new AttachmentDecisionRequest(decision, comments));

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<BroadcastResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Same request shape as SubmitBroadcastAsync, with the fixed action name "Queue" sent to the
    /// queue endpoint.
    /// </summary>
    public async Task<(BroadcastResponse? Data, string? Error)> QueueBroadcastAsync(long broadcastId, byte[] rowVersion)
    {
        var response = await SendAsync(
            HttpMethod.Post,
            $"api/v1/communication/broadcasts/{broadcastId}/queue",
            new BroadcastDecisionRequest("Queue", null, rowVersion));

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<BroadcastResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Same request shape again, with the fixed action name "Cancel" sent to the cancel endpoint.
    /// </summary>
    public async Task<(BroadcastResponse? Data, string? Error)> CancelBroadcastAsync(long broadcastId, byte[] rowVersion)
    {
        var response = await SendAsync(
            HttpMethod.Post,
            $"api/v1/communication/broadcasts/{broadcastId}/cancel",
            new BroadcastDecisionRequest("Cancel", null, rowVersion));

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<BroadcastResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Provider configurations sit under the broadcasts path but are addressed by channel name
    /// rather than by numeric id.
    /// </summary>
    public async Task<IReadOnlyCollection<BroadcastProviderConfigurationResponse>> GetBroadcastProviderConfigurationsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/communication/broadcasts/providers");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<BroadcastProviderConfigurationResponse>>(response, []);
        return result ?? [];
    }

    public async Task<(BroadcastProviderConfigurationResponse? Data, string? Error)> SaveBroadcastProviderConfigurationAsync(
        string channel,
        SaveBroadcastProviderConfigurationRequest request)
    {
        // Uri.EscapeDataString keeps the channel inside one path segment. A channel such as
        // "sms/backup" becomes "sms%2Fbackup" rather than adding a segment, and a space becomes
        // %20.
        var response = await SendAsync(
            HttpMethod.Put,
            $"api/v1/communication/broadcasts/providers/{Uri.EscapeDataString(channel)}",
            request);

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<BroadcastProviderConfigurationResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    public async Task<IReadOnlyCollection<RecipientGroupResponse>> GetRecipientGroupsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/communication/recipient-groups");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<RecipientGroupResponse>>(response, []);
        return result ?? [];
    }

    public async Task<(RecipientGroupResponse? Group, string? Error)> SaveRecipientGroupAsync(long? recipientGroupId, SaveRecipientGroupRequest request)
    {
        // A null id creates the group with a POST to the collection URL; any other id updates it
        // with a PUT on that group's URL. The URL and the method are both chosen from the same
        // null test, so they always agree.
        var url = recipientGroupId is null ? "api/v1/communication/recipient-groups" : $"api/v1/communication/recipient-groups/{recipientGroupId}";
        var response = await SendAsync(
            recipientGroupId is null ? HttpMethod.Post : HttpMethod.Put,
            url,
            request);

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<RecipientGroupResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Adds a contact to an existing group named in the path; on success the created member is
    /// returned.
    /// </summary>
    public async Task<(RecipientGroupMemberResponse? Member, string? Error)> AddRecipientGroupContactAsync(long recipientGroupId, AddRecipientGroupContactRequest request)
    {
        var response = await SendAsync(
            HttpMethod.Post,
            $"api/v1/communication/recipient-groups/{recipientGroupId}/contacts",
            request);

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<RecipientGroupMemberResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    /// <summary>
    /// Both the group id and the member id appear in the path; only the status code decides
    /// success.
    /// </summary>
    public async Task<(bool Success, string? Error)> DeleteRecipientGroupMemberAsync(long recipientGroupId, long recipientGroupMemberId)
    {
        var response = await SendAsync(
            HttpMethod.Delete,
            $"api/v1/communication/recipient-groups/{recipientGroupId}/members/{recipientGroupMemberId}");

        if (response.IsSuccessStatusCode)
        {
            return (true, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (false, errorMessage);
    }

    /// <summary>
    /// Deletes the whole group; as with the member delete, success comes from the status code
    /// alone.
    /// </summary>
    public async Task<(bool Success, string? Error)> DeleteRecipientGroupAsync(long recipientGroupId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/communication/recipient-groups/{recipientGroupId}");

        if (response.IsSuccessStatusCode)
        {
            return (true, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (false, errorMessage);
    }

    public async Task<IReadOnlyCollection<HomeworkAssignmentResponse>> GetHomeworkAssignmentsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/communication/homework-assignments");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<HomeworkAssignmentResponse>>(response, []);
        return result ?? [];
    }

    /// <summary>
    /// The options come back as a single object rather than a list, read from a fixed sub-path of
    /// the assignments endpoint.
    /// </summary>
    public async Task<HomeworkAssignmentOptionsResponse> GetHomeworkAssignmentOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/communication/homework-assignments/options");
        return await ReadEnvelopeAsync<HomeworkAssignmentOptionsResponse>(response);
    }

    public async Task<HomeworkAssignmentResponse> GetHomeworkAssignmentAsync(long homeworkId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/communication/homework-assignments/{homeworkId}");
        return await ReadEnvelopeAsync<HomeworkAssignmentResponse>(response);
    }

    /// <summary>
    /// Downloads the assignment's document as raw bytes instead of a JSON envelope. Any non-success
    /// status returns null with no error text.
    /// </summary>
    public async Task<HomeworkAssignmentDownloadResponse?> GetHomeworkAssignmentDocumentAsync(long homeworkId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/communication/homework-assignments/{homeworkId}/document");
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        // The file name falls back in order: the filename* value, then the plain filename with
        // surrounding quotes trimmed, then assignment-{id}. Example: filename="plan.pdf" with no
        // filename* yields plan.pdf, and no Content-Disposition at all for id 7 yields
        // assignment-7.
        var fileName = response.Content.Headers.ContentDisposition?.FileNameStar
            ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"')
            ?? $"assignment-{homeworkId}";
        // Without a Content-Type header, the bytes are labelled application/octet-stream.
        var contentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream";
        // The whole document is buffered into memory before the result is built.
        var bytes = await response.Content.ReadAsByteArrayAsync();
        return new HomeworkAssignmentDownloadResponse(fileName, contentType, bytes);
    }

    public async Task<(HomeworkAssignmentResponse? Data, string? Error)> SaveHomeworkAssignmentAsync(long? homeworkId, SaveHomeworkAssignmentRequest request)
    {
        // Same create-or-update rule as the other saves: a null id means a POST to the collection,
        // any other id a PUT on that assignment.
        var url = homeworkId is null ? "api/v1/communication/homework-assignments" : $"api/v1/communication/homework-assignments/{homeworkId}";
        var response = await SendAsync(
            homeworkId is null ? HttpMethod.Post : HttpMethod.Put,
            url,
            request);

        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<HomeworkAssignmentResponse>(response);
            return (result, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (null, errorMessage);
    }

    public async Task<(bool Success, string? Error)> DeleteHomeworkAssignmentAsync(long homeworkId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/communication/homework-assignments/{homeworkId}");

        if (response.IsSuccessStatusCode)
        {
            return (true, null);
        }

        var errorMessage = await ReadErrorMessageAsync(response);
        return (false, errorMessage);
    }

    /// <summary>
    /// The grade, category, academic-year and section lookups read MasterDataOptionResponse lists
    /// from sibling lookup paths and never return null.
    /// </summary>
    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetGradeOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/lookups/grades");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<MasterDataOptionResponse>>(response, []);
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCategoryOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/lookups/categories");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<MasterDataOptionResponse>>(response, []);
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetAcademicYearOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/lookups/academic-years");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<MasterDataOptionResponse>>(response, []);
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSectionOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/lookups/sections");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<MasterDataOptionResponse>>(response, []);
        return result ?? [];
    }

    /// <summary>
    /// Cascading sections use their own SectionOptionResponse shape rather than the plain option
    /// type used by the other lookups.
    /// </summary>
    public async Task<IReadOnlyCollection<SectionOptionResponse>> GetCascadingSectionOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/lookups/cascading-sections");
        var result = await ReadEnvelopeAsync<IReadOnlyCollection<SectionOptionResponse>>(response, []);
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<CampusResponse>> GetCampusesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/campuses");
        // The status is checked before reading, so a failure yields an empty list and the body is
        // never parsed as campus records.
        var result = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<CampusResponse>>(response, [])
            : null;
        return result ?? [];
    }
}
