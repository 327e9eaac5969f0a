/*
 * Exposes the school back office's leave, admissions, fee, accounting and expense REST endpoints,
 * plus the identity-card and school-document endpoints, as typed async calls on the shared API
 * client. Each method builds a relative path, either with query pairs through BuildUrl or with an
 * id placed in the path, and sends it through SendAsync. The reply is then turned into one of
 * three shapes. Lists are never null, single objects are nullable, and (Result or Success, Error)
 * tuples get their Error from ReadErrorMessageAsync only on a non-success status. No state is kept
 * here, so the calls are independent and may run in any order.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text.Json;

namespace BelbeTro.Web.Client;

public sealed partial class BelbeTroApiClient
{
    /// <summary>
    /// Every filter, including take, is handed to BuildUrl as a name/value pair, so BuildUrl
    /// decides how a null filter shows in the query. The take value of 80 is sent as-is, with no
    /// clamping in this method.
    /// </summary>
    public async Task<IReadOnlyCollection<IdentityCardStudentResponse>> GetIdentityCardStudentsAsync(long? campusId, long? gradeLevelId, long? sectionId, string? search, int take = 80)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/identity-cards/students",
            ("campusId", campusId),
            ("gradeLevelId", gradeLevelId),
            ("sectionId", sectionId),
            ("search", search),
            ("take", take)));

        // The empty list is the fallback handed to ReadEnvelopeAsync. The ?? [] after it also
        // catches a null result, so callers always get a collection they can enumerate. Every list
        // method below follows this same two-step pattern.
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<IdentityCardStudentResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// On a success status, Error is null and Result is whatever the envelope yields. On any other
    /// status, Result is null and Error holds the server's message.
    /// </summary>
    public async Task<(SchoolDocumentResponse? Result, string? Error)> IssueSchoolDocumentAsync(IssueSchoolDocumentRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/school-documents/issue", request);
        if (response.IsSuccessStatusCode)
        {
            // The envelope is read only after a 2xx status, so a failed call never tries to parse
            // an error body as a document.
            var data = await ReadEnvelopeAsync<SchoolDocumentResponse>(response, default);
            return (data, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// staffId defaults to null and is still passed to BuildUrl. Whether the query keeps or drops
    /// it is decided there.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveBalanceResponse>> GetLeaveBalancesAsync(long? staffId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/leave/balances", ("staffId", staffId)));
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<LeaveBalanceResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// module and year are non-nullable and go into every request, while the grade, section, search
    /// and target filters are optional.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveBalanceReportRowResponse>> GetLeaveBalanceReportAsync(string module, long? gradeLevelId, long? sectionId, string? search, long? targetId, int year)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/leave/balance-report",
            ("module", module),
            ("gradeLevelId", gradeLevelId),
            ("sectionId", sectionId),
            ("search", search),
            ("targetId", targetId),
            ("year", year)));
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<LeaveBalanceReportRowResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// The request id goes into the path rather than the query, so this call has no query string.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveDocumentResponse>> GetLeaveDocumentsAsync(long leaveRequestId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/leave/requests/{leaveRequestId}/documents");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<LeaveDocumentResponse>>(response, []);
        return data ?? [];
    }
    /// <summary>
    /// This uses the same path shape as GetLeaveDocumentsAsync, with history in place of documents.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveHistoryResponse>> GetLeaveHistoryAsync(long leaveRequestId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/leave/requests/{leaveRequestId}/history");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<LeaveHistoryResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// Only the outcome is reported. On success the response body is never read, so anything the
    /// server returns for the new request is discarded.
    /// </summary>
    public async Task<(bool Success, string? Error)> CreateLeaveRequestWithStatusAsync(CreateLeaveRequestRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/leave/requests", request);
        if (response.IsSuccessStatusCode)
        {
            return (true, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (false, error);
    }

    /// <summary>
    /// This posts to the same decision route as DecideLeaveRequestWithStatusAsync, but any failure
    /// becomes false with no message. Callers that must show the server's reason use the WithStatus
    /// form.
    /// </summary>
    public async Task<bool> DecideLeaveRequestAsync(long leaveRequestId, DecideLeaveRequestRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/leave/requests/{leaveRequestId}/decision", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// This has the same request and route as DecideLeaveRequestAsync. On a non-2xx status it also
    /// reads the error text, so the UI can show why a decision was refused.
    /// </summary>
    public async Task<(bool Success, string? Error)> DecideLeaveRequestWithStatusAsync(long leaveRequestId, DecideLeaveRequestRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/leave/requests/{leaveRequestId}/decision", request);
        if (response.IsSuccessStatusCode)
        {
            return (true, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (false, error);
    }

    /// <summary>
    /// This follows the (Success, Error) pattern. Success is true only for a 2xx status, and the
    /// error text is read only otherwise.
    /// </summary>
    public async Task<(bool Success, string? Error)> RespondLeaveProxyAsync(long leaveRequestId, RespondLeaveProxyRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/leave/requests/{leaveRequestId}/proxy-response", request);
        if (response.IsSuccessStatusCode)
        {
            return (true, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (false, error);
    }

    /// <summary>
    /// Unlike the other leave calls, this targets the communication-admin route with DELETE. Any
    /// 2xx counts as success and no body is read.
    /// </summary>
    public async Task<bool> DeleteLeaveRequestAsync(long leaveRequestId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/communication-admin/leave-requests/{leaveRequestId}");
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Paging uses skip and take. For example, the third page of 50 rows means skip 100 and take
    /// 50. campusId and campusName are both passed along, and neither replaces the other here.
    /// </summary>
    public async Task<IReadOnlyCollection<AdmissionGridRowResponse>> GetAdmissionRequestsAsync(long? campusId, string? campusName, string? status, string? search, int skip = 0, int take = 50)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/admissions/requests",
            ("campusId", campusId),
            ("campusName", campusName),
            ("status", status),
            ("search", search),
            ("skip", skip),
            ("take", take)));

        var data = await ReadEnvelopeAsync<IReadOnlyCollection<AdmissionGridRowResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// The status code is not checked before the envelope is read, so a failed request returns
    /// whatever ReadEnvelopeAsync produces with its default fallback.
    /// </summary>
    public async Task<AdmissionDetailResponse?> GetAdmissionRequestDetailAsync(long admissionRequestId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/admissions/requests/{admissionRequestId}");
        return await ReadEnvelopeAsync<AdmissionDetailResponse>(response, default);
    }

    /// <summary>
    /// The request goes to the drafts route. A null result covers both a non-success status and an
    /// envelope with no data, and no error text is read either way.
    /// </summary>
    public async Task<AdmissionSummaryResponse?> CreateAdmissionApplicationAsync(SubmitAdmissionRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/admissions/drafts", request);
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<AdmissionSummaryResponse>(response, default)
            : null;
    }

    /// <summary>
    /// The whole SubmitAdmissionRequest is PUT to the admission's own route. The result has the
    /// same null rules as CreateAdmissionApplicationAsync.
    /// </summary>
    public async Task<AdmissionSummaryResponse?> UpdateAdmissionApplicationAsync(long admissionRequestId, SubmitAdmissionRequest request)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/admissions/requests/{admissionRequestId}", request);
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<AdmissionSummaryResponse>(response, default)
            : null;
    }

    /// <summary>
    /// This writes to the status sub-route of the admission and reports only whether the reply was
    /// 2xx.
    /// </summary>
    public async Task<bool> SetAdmissionStatusAsync(long admissionRequestId, SetAdmissionStatusRequest request)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/admissions/requests/{admissionRequestId}/status", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// This takes the same filter and paging parameters as GetAdmissionRequestsAsync, sent to the
    /// invoices route.
    /// </summary>
    public async Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetFeeInvoicesAsync(long? campusId, string? campusName, string? status, string? search, int skip = 0, int take = 50)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/finance/invoices",
            ("campusId", campusId),
            ("campusName", campusName),
            ("status", status),
            ("search", search),
            ("skip", skip),
            ("take", take)));

        var data = await ReadEnvelopeAsync<IReadOnlyCollection<FeeInvoiceGridRowResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// Both filters default to null. As with the other single-object reads, the status is not
    /// checked before the envelope is parsed.
    /// </summary>
    public async Task<FeeReportSnapshotResponse?> GetFeeReportSnapshotAsync(long? academicYearId = null, long? campusId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/finance/reports/data",
            ("academicYearId", academicYearId),
            ("campusId", campusId)));

        return await ReadEnvelopeAsync<FeeReportSnapshotResponse>(response, default);
    }

    /// <summary>
    /// The failure branch comes first here, but the contract matches the other tuple methods. It
    /// returns (null, message) on a non-2xx status and (envelope data, null) otherwise.
    /// </summary>
    public async Task<(FeeInvoiceStatusResponse? Result, string? Error)> SetFeeInvoiceStatusAsync(long invoiceId, SetFeeInvoiceStatusRequest request)
    {
        var response = await SendAsync(
            HttpMethod.Put,
            $"api/v1/finance/invoices/{invoiceId}/status",
            request);

        if (!response.IsSuccessStatusCode)
        {
            var error = await ReadErrorMessageAsync(response);
            return (null, error);
        }

        var result = await ReadEnvelopeAsync<FeeInvoiceStatusResponse>(response, default);
        return (result, null);
    }

    /// <summary>
    /// includeInactive is a plain bool, so it is always sent, as false unless the caller opts in.
    /// </summary>
    public async Task<IReadOnlyCollection<ChartOfAccountResponse>> GetChartOfAccountsAsync(bool includeInactive = false)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/finance/accounts", ("includeInactive", includeInactive)));
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<ChartOfAccountResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// This is the accounting counterpart of the fee snapshot, filtered only by the optional
    /// campus.
    /// </summary>
    public async Task<AccountingReportSnapshotResponse?> GetAccountingReportSnapshotAsync(long? campusId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/finance/accounting/reports/data",
            ("campusId", campusId)));

        return await ReadEnvelopeAsync<AccountingReportSnapshotResponse>(response, default);
    }

    /// <summary>
    /// One method handles both create and update. For example, accountId 42 sends a PUT to
    /// api/v1/finance/accounts/42, while null sends a POST to api/v1/finance/accounts. The same
    /// HasValue test picks both the verb and the path, so the two always stay matched.
    /// </summary>
    public async Task<(ChartOfAccountResponse? Result, string? Error)> SaveChartOfAccountAsync(long? accountId, SaveChartOfAccountRequest request)
    {
        var response = await SendAsync(
            accountId.HasValue ? HttpMethod.Put : HttpMethod.Post,
            accountId.HasValue ? $"api/v1/finance/accounts/{accountId.Value}" : "api/v1/finance/accounts",
            request);

        if (response.IsSuccessStatusCode)
        {
            var data = await ReadEnvelopeAsync<ChartOfAccountResponse>(response, default);
            return (data, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// Every filter is optional. take defaults to 100, and the DateOnly values are formatted by
    /// BuildUrl.
    /// </summary>
    public async Task<IReadOnlyCollection<JournalEntryResponse>> GetJournalEntriesAsync(DateOnly? fromDate = null, DateOnly? toDate = null, string? sourceType = null, int take = 100)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/finance/journals",
            ("fromDate", fromDate),
            ("toDate", toDate),
            ("sourceType", sourceType),
            ("take", take)));

        var data = await ReadEnvelopeAsync<IReadOnlyCollection<JournalEntryResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// The reversal is posted to the journal's reverse route. Error is filled only when the reply
    /// is not 2xx.
    /// </summary>
    public async Task<(JournalReversalResponse? Result, string? Error)> ReverseJournalEntryAsync(long journalEntryId, ReverseJournalEntryRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/finance/journals/{journalEntryId}/reverse", request);
        if (response.IsSuccessStatusCode)
        {
            var data = await ReadEnvelopeAsync<JournalReversalResponse>(response, default);
            return (data, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// search is required and take defaults to 25. Both go to the lookup route unchanged.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentLookupResponse>> SearchStudentsAsync(string search, int take = 25)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/lookups/students", ("search", search), ("take", take)));
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<StudentLookupResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// Unlike the journal and expense queries, both range ends are required DateOnly values, so
    /// every request carries a full period.
    /// </summary>
    public async Task<TrialBalanceResponse?> GetTrialBalanceAsync(DateOnly fromDate, DateOnly toDate)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/finance/trial-balance",
            ("fromDate", fromDate),
            ("toDate", toDate)));

        return await ReadEnvelopeAsync<TrialBalanceResponse>(response, default);
    }

    /// <summary>
    /// This has no parameters, and an empty or null envelope becomes an empty list.
    /// </summary>
    public async Task<IReadOnlyCollection<AccountingPeriodResponse>> GetAccountingPeriodsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/accounting-periods");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<AccountingPeriodResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// This follows the tuple pattern. A new period comes back in Result on 2xx, and the server's
    /// message comes back in Error otherwise.
    /// </summary>
    public async Task<(AccountingPeriodResponse? Result, string? Error)> CreateAccountingPeriodAsync(CreateAccountingPeriodRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/finance/accounting-periods", request);
        if (response.IsSuccessStatusCode)
        {
            var data = await ReadEnvelopeAsync<AccountingPeriodResponse>(response, default);
            return (data, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// The status change is a PUT to the period's status sub-route. The updated period is returned
    /// on success.
    /// </summary>
    public async Task<(AccountingPeriodResponse? Result, string? Error)> SetAccountingPeriodStatusAsync(long accountingPeriodId, SetAccountingPeriodStatusRequest request)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/finance/accounting-periods/{accountingPeriodId}/status", request);
        if (response.IsSuccessStatusCode)
        {
            var data = await ReadEnvelopeAsync<AccountingPeriodResponse>(response, default);
            return (data, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// This returns every posting profile the server sends, with no filter or paging in the
    /// request.
    /// </summary>
    public async Task<IReadOnlyCollection<PostingProfileResponse>> GetPostingProfilesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/posting-profiles");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<PostingProfileResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// This uses the same create-or-update switch as SaveChartOfAccountAsync. A non-null id sends a
    /// PUT to the profile's route, and null sends a POST to the collection.
    /// </summary>
    public async Task<(PostingProfileResponse? Result, string? Error)> SavePostingProfileAsync(long? postingProfileId, SavePostingProfileRequest request)
    {
        var response = await SendAsync(
            postingProfileId.HasValue ? HttpMethod.Put : HttpMethod.Post,
            postingProfileId.HasValue ? $"api/v1/finance/posting-profiles/{postingProfileId.Value}" : "api/v1/finance/posting-profiles",
            request);

        if (response.IsSuccessStatusCode)
        {
            var data = await ReadEnvelopeAsync<PostingProfileResponse>(response, default);
            return (data, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// studentId is part of the path, while the optional date range travels in the query through
    /// BuildUrl.
    /// </summary>
    public async Task<StudentLedgerResponse?> GetStudentLedgerAsync(long studentId, DateOnly? fromDate = null, DateOnly? toDate = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            $"api/v1/finance/students/{studentId}/ledger",
            ("fromDate", fromDate),
            ("toDate", toDate)));

        return await ReadEnvelopeAsync<StudentLedgerResponse>(response, default);
    }

    /// <summary>
    /// This mirrors GetChartOfAccountsAsync, with includeInactive always sent and false by default.
    /// </summary>
    public async Task<IReadOnlyCollection<ApprovalPolicyResponse>> GetFinanceApprovalPoliciesAsync(bool includeInactive = false)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/finance/approval-policies", ("includeInactive", includeInactive)));
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<ApprovalPolicyResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// A non-null policyId updates that policy with PUT, and null creates one with POST. Error is
    /// read only for a non-2xx reply.
    /// </summary>
    public async Task<(ApprovalPolicyResponse? Result, string? Error)> SaveFinanceApprovalPolicyAsync(long? policyId, SaveApprovalPolicyRequest request)
    {
        var response = await SendAsync(
            policyId.HasValue ? HttpMethod.Put : HttpMethod.Post,
            policyId.HasValue ? $"api/v1/finance/approval-policies/{policyId.Value}" : "api/v1/finance/approval-policies",
            request);

        if (response.IsSuccessStatusCode)
        {
            var data = await ReadEnvelopeAsync<ApprovalPolicyResponse>(response, default);
            return (data, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// This has no parameters, and the result is null whenever the envelope yields nothing.
    /// </summary>
    public async Task<FinanceDashboardResponse?> GetFinanceDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/dashboard");
        return await ReadEnvelopeAsync<FinanceDashboardResponse>(response, default);
    }

    /// <summary>
    /// This lists the campuses the finance endpoints offer the current caller. The list is never
    /// null.
    /// </summary>
    public async Task<IReadOnlyCollection<FinanceCampusAccessResponse>> GetFinanceCampusesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/accessible-campuses");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<FinanceCampusAccessResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// This feeds category choices for expense forms, using the usual empty-list fallback.
    /// </summary>
    public async Task<IReadOnlyCollection<ExpenseCategoryOptionResponse>> GetExpenseCategoriesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/expense-categories");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<ExpenseCategoryOptionResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// The expense is posted for approval rather than recorded directly, and the approval request
    /// comes back in Result on 2xx.
    /// </summary>
    public async Task<(ApprovalRequestResponse? Result, string? Error)> SubmitExpenseForApprovalAsync(SubmitExpenseApprovalRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/finance/expense-requests", request);
        if (response.IsSuccessStatusCode)
        {
            var result = await ReadEnvelopeAsync<ApprovalRequestResponse>(response, default);
            return (result, null);
        }

        var error = await ReadErrorMessageAsync(response);
        return (null, error);
    }

    /// <summary>
    /// Campus and both date bounds are optional, and each is passed to BuildUrl as a name/value
    /// pair.
    /// </summary>
    public async Task<IReadOnlyCollection<ExpenseRecordResponse>> GetExpensesAsync(long? campusId = null, DateOnly? fromDate = null, DateOnly? toDate = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/finance/expenses",
            ("campusId", campusId),
            ("fromDate", fromDate),
            ("toDate", toDate)));

        var data = await ReadEnvelopeAsync<IReadOnlyCollection<ExpenseRecordResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// The campus filter is optional and the status code is not checked, so the result depends on
    /// ReadEnvelopeAsync and its default fallback.
    /// </summary>
    public async Task<ExpenseReportSnapshotResponse?> GetExpenseReportSnapshotAsync(long? campusId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl(
            "api/v1/finance/expenses/reports/data",
            ("campusId", campusId)));

        return await ReadEnvelopeAsync<ExpenseReportSnapshotResponse>(response, default);
    }
}
