/*
 * Registers the finance HTTP API as ASP.NET Core minimal-API routes under "{prefix}/finance". The
 * routes cover fee invoicing and billing, payments and dues, the chart of accounts and journals,
 * accounting periods, posting profiles, approval policies and workflow, expenses and payroll. Each
 * handler binds route, query and body values and, where the service asks for them, reads the
 * caller's id, SuperAdmin role or permission set from the HttpContext. It then awaits exactly one
 * service call and wraps the result in an ApiEnvelope with a fixed message. Business rules live in
 * the injected services; many handlers turn the service's InvalidOperationException, and often
 * SqlException, into a 400 response carrying the exception text.
 */
using BelbeTro.Finance.Application;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Api.Endpoints;

/// <summary>
/// Static holder for one extension method, so startup wires the whole finance surface with a single
/// call on the route builder.
/// </summary>
public static class FinanceEndpoints
{
    /// <summary>
    /// The prefix is interpolated as given, so a prefix of "/api" produces routes such as
    /// "/api/finance/invoices". The method returns the builder it was given, not the group, so
    /// further calls chained by the caller register outside "/finance".
    /// </summary>
    public static IEndpointRouteBuilder MapFinanceEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // The policy-less RequireAuthorization on the group applies the default authorization
        // policy to every route below it. Routes that add RequireAuthorization("…") stack a named
        // policy on top, so a caller must satisfy both the default policy and the named one.
        var group = app.MapGroup($"{apiRoutePrefix}/finance").RequireAuthorization();

        // This handler has no try/catch, so any exception from CreateInvoiceAsync, including
        // InvalidOperationException, goes to the host's exception handling instead of becoming the
        // 400 "validation_error" envelope used elsewhere.
        group.MapPost("/invoices", async (CreateFeeInvoiceRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var invoice = await service.CreateInvoiceAsync(request, cancellationToken);
            // The third ApiEnvelope argument is true on every success path in this file and false
            // on every error path; the second is the human-readable message.
            return Results.Ok(new ApiEnvelope<FeeInvoiceResponse>(invoice, "Fee invoice generated.", true));
        }).RequireAuthorization("Finance.Invoice.Create");

        // skip and take are non-nullable ints without defaults, so minimal-API binding treats them
        // as required query values. A request that omits either is rejected with 400 by the
        // framework before this body runs; the clamping below only handles values that were
        // supplied.
        group.MapGet("/invoices", async (long? campusId, string? campusName, string? status, string? search, int skip, int take, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            // Paging is normalised before the call: skip=-10&take=0 reaches the service as skip 0
            // and take 50, while skip=20&take=500 passes through unchanged. The caller's id and
            // SuperAdmin flag go alongside the filters; how they limit which invoices are returned
            // is decided by the service.
            var invoices = await service.GetInvoicesAsync(
                campusId,
                campusName,
                status,
                search,
                skip < 0 ? 0 : skip,
                take <= 0 ? 50 : take,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<FeeInvoiceGridRowResponse>>(invoices, "Fee invoices loaded.", true));
        }).RequireAuthorization("Finance.Invoice.View");

        // Both filters are optional and are passed through as null when omitted. Unlike the
        // invoice grid, this route catches InvalidOperationException, so the service can reject a
        // filter combination and the caller gets a 400 instead of a server error.
        group.MapGet("/reports/data", async (long? academicYearId, long? campusId, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.GetFeeReportSnapshotAsync(
                    academicYearId,
                    campusId,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<FeeReportSnapshotResponse>(data, "Fee reporting data loaded.", true));
            }
            catch (InvalidOperationException exception)
            {
                // The data slot carries the fixed code "validation_error" and the message slot
                // carries exception.Message unchanged, so wording written in the service is what
                // the client sees. Any other exception type is not caught here.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Reporting.View");

        // The {invoiceId:long} constraint means a non-numeric id does not match this route at all,
        // and routing answers with 404. The route is guarded by the payment-receiving permission
        // rather than an invoice permission.
        group.MapPut("/invoices/{invoiceId:long}/status", async (long invoiceId, SetFeeInvoiceStatusRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SetInvoiceStatusAsync(invoiceId, request, cancellationToken);
                // The message uses the status returned by the service, not the one requested. For
                // example, a result Status of "Cancelled" yields "Fee invoice set to Cancelled.".
                return Results.Ok(new ApiEnvelope<FeeInvoiceStatusResponse>(result, $"Fee invoice set to {result.Status}.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payment.Receive");

        // The write-off is a POST with a request body even though it targets an existing invoice.
        // The confirmation message quotes the InvoiceNumber from the returned result, not the
        // numeric route id.
        group.MapPost("/invoices/{invoiceId:long}/bad-debt", async (long invoiceId, WriteOffFeeInvoiceRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.WriteOffInvoiceAsBadDebtAsync(invoiceId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<FeeInvoiceBadDebtResponse>(result, $"Invoice {result.InvoiceNumber} written off as bad debt.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Invoice.BadDebt");

        // includeInactive is optional here, and an omitted value is sent to the service as false.
        group.MapGet("/accounts", async (bool? includeInactive, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            var accounts = await service.GetChartOfAccountsAsync(includeInactive ?? false, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ChartOfAccountResponse>>(accounts, "Chart of accounts loaded.", true));
        }).RequireAuthorization("Finance.Accounting.View");

        // Only campusId reaches the service; no caller id or SuperAdmin flag is passed, unlike the
        // fee report route. This handler has no try/catch, so every exception propagates.
        group.MapGet("/accounting/reports/data", async (long? campusId, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetAccountingReportSnapshotAsync(campusId, cancellationToken);
            return Results.Ok(new ApiEnvelope<AccountingReportSnapshotResponse>(result, "Accounting reporting data loaded.", true));
        }).RequireAuthorization("Finance.Accounting.View");

        // Create and update of chart accounts share SaveChartOfAccountRequest; here no id is
        // given, and the update route below supplies one from the path.
        group.MapPost("/accounts", async (SaveChartOfAccountRequest request, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateChartOfAccountAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ChartOfAccountResponse>(result, "Chart account created.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Accounting.Manage");

        // accountId comes only from the route. The body has the same shape as on create, and the
        // service is told which row to change through this separate argument.
        group.MapPut("/accounts/{accountId:long}", async (long accountId, SaveChartOfAccountRequest request, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.UpdateChartOfAccountAsync(accountId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ChartOfAccountResponse>(result, "Chart account updated.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Accounting.Manage");

        // All filters are optional, and take is a required int as on the invoice grid. A supplied
        // value of 0 or less becomes 100, so take=0 returns up to 100 entries, and take=25 is
        // passed as 25.
        group.MapGet("/journals", async (DateOnly? fromDate, DateOnly? toDate, string? sourceType, int take, HttpContext context, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            var entries = await service.GetJournalEntriesAsync(
                fromDate,
                toDate,
                sourceType,
                take <= 0 ? 100 : take,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<JournalEntryResponse>>(entries, "Journal entries loaded.", true));
        }).RequireAuthorization("Finance.Accounting.View");

        // Reversal posts a new journal entry. The success message quotes ReversalJournalNumber
        // from the result, which identifies the new entry rather than the journalEntryId in the
        // path.
        group.MapPost("/journals/{journalEntryId:long}/reverse", async (long journalEntryId, ReverseJournalEntryRequest request, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.ReverseJournalEntryAsync(journalEntryId, request, cancellationToken);
                // Both InvalidOperationException and SqlException from the reversal are mapped to
                // 400 in the catch below.
                return Results.Ok(new ApiEnvelope<JournalReversalResponse>(result, $"Reversal {result.ReversalJournalNumber} posted.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Journal.Reverse");

        // fromDate and toDate are non-nullable DateOnly values, so both are required query values.
        // A missing or unparsable date is rejected by binding with 400 before the service is
        // called; only InvalidOperationException from the service is mapped to the envelope.
        group.MapGet("/trial-balance", async (DateOnly fromDate, DateOnly toDate, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.GetTrialBalanceAsync(fromDate, toDate, cancellationToken);
                return Results.Ok(new ApiEnvelope<TrialBalanceResponse>(result, "Trial balance loaded.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Accounting.View");

        // Listing uses the Period.View policy, while the create and status-change routes below
        // require Period.Manage.
        group.MapGet("/accounting-periods", async ([FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetAccountingPeriodsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<AccountingPeriodResponse>>(result, "Accounting periods loaded.", true));
        }).RequireAuthorization("Finance.Period.View");

        // The caller's id is passed in so the service can attribute the new period to the calling
        // user.
        group.MapPost("/accounting-periods", async (CreateAccountingPeriodRequest request, HttpContext context, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateAccountingPeriodAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<AccountingPeriodResponse>(result, "Accounting period created.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Period.Manage");

        // The status change also receives the caller's id. The message echoes result.Status from
        // the service's response, not the value in the request body.
        group.MapPut("/accounting-periods/{accountingPeriodId:long}/status", async (long accountingPeriodId, SetAccountingPeriodStatusRequest request, HttpContext context, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SetAccountingPeriodStatusAsync(accountingPeriodId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<AccountingPeriodResponse>(result, $"Accounting period set to {result.Status}.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Period.Manage");

        // Reading posting profiles needs the Manage policy; there is no separate view policy on
        // this route. Only the caller's id is passed.
        group.MapGet("/posting-profiles", async (HttpContext context, [FromServices] IPostingProfileService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<PostingProfileResponse>>(result, "Posting profiles loaded.", true));
        }).RequireAuthorization("Finance.PostingProfile.Manage");

        group.MapPost("/posting-profiles", async (SavePostingProfileRequest request, HttpContext context, [FromServices] IPostingProfileService service, CancellationToken cancellationToken) =>
        {
            try
            {
                // A null id tells the shared SaveAsync to create. The PUT route below passes the
                // route id through the same method, so create and update follow one code path in
                // the service.
                var result = await service.SaveAsync(null, request, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<PostingProfileResponse>(result, "Posting profile created.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.PostingProfile.Manage");

        group.MapPut("/posting-profiles/{postingProfileId:long}", async (long postingProfileId, SavePostingProfileRequest request, HttpContext context, [FromServices] IPostingProfileService service, CancellationToken cancellationToken) =>
        {
            try
            {
                // Same call as create, but with the route's postingProfileId, together with the
                // caller's id and SuperAdmin flag.
                var result = await service.SaveAsync(postingProfileId, request, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<PostingProfileResponse>(result, "Posting profile updated.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.PostingProfile.Manage");

        // The service signals an unknown student by returning null, which becomes a 404 with code
        // "not_found". The date range is optional and passed through as given.
        group.MapGet("/students/{studentId:long}/ledger", async (long studentId, DateOnly? fromDate, DateOnly? toDate, [FromServices] IAccountingService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetStudentLedgerAsync(studentId, fromDate, toDate, cancellationToken);
            return result is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Student was not found.", false))
                : Results.Ok(new ApiEnvelope<StudentLedgerResponse>(result, "Student ledger loaded.", true));
        }).RequireAuthorization("Finance.Accounting.View");

        // Same optional includeInactive handling as the chart of accounts: an omitted value is
        // sent as false.
        group.MapGet("/approval-policies", async (bool? includeInactive, [FromServices] IFinanceApprovalService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetPoliciesAsync(includeInactive ?? false, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ApprovalPolicyResponse>>(result, "Finance approval policies loaded.", true));
        }).RequireAuthorization("Finance.ApprovalPolicy.View");

        // Only InvalidOperationException is mapped on the approval policy routes; a SqlException
        // from create or update is not caught and propagates.
        group.MapPost("/approval-policies", async (SaveApprovalPolicyRequest request, HttpContext context, [FromServices] IFinanceApprovalService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreatePolicyAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<ApprovalPolicyResponse>(result, "Finance approval policy created.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.ApprovalPolicy.Manage");

        // policyId comes from the route and the caller's id is passed for the update; the body
        // type is shared with create.
        group.MapPut("/approval-policies/{policyId:long}", async (long policyId, SaveApprovalPolicyRequest request, HttpContext context, [FromServices] IFinanceApprovalService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.UpdatePolicyAsync(policyId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<ApprovalPolicyResponse>(result, "Finance approval policy updated.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.ApprovalPolicy.Manage");

        // Instead of the SuperAdmin flag, the dashboard receives the permission set that
        // EndpointAuth.CurrentPermissions reads from the claims principal, along with the caller's
        // id.
        group.MapGet("/dashboard", async (HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var dashboard = await service.GetDashboardAsync(
                EndpointAuth.CurrentUserId(context),
                EndpointAuth.CurrentPermissions(context.User),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<FinanceDashboardResponse>(dashboard, "Finance dashboard loaded.", true));
        }).RequireAuthorization("Finance.Access");

        // Requires only the broad Finance.Access policy and passes just the caller's id.
        group.MapGet("/accessible-campuses", async (HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetAccessibleCampusesAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<FinanceCampusAccessResponse>>(result, "Accessible campuses loaded.", true));
        }).RequireAuthorization("Finance.Access");

        // GET on this path is served by IFinanceWorkflowService, while POST on the same path
        // further down goes to IFinanceService. Both require Finance.Expense.Manage.
        group.MapGet("/expense-categories", async ([FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var categories = await service.GetExpenseCategoriesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExpenseCategoryOptionResponse>>(categories, "Expense categories loaded.", true));
        }).RequireAuthorization("Finance.Expense.Manage");

        // Argument order differs from the fee routes: the caller's id comes first, then the
        // optional campus and date filters, all passed through unchanged.
        group.MapGet("/expenses", async (long? campusId, DateOnly? fromDate, DateOnly? toDate, HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var expenses = await service.GetExpensesAsync(EndpointAuth.CurrentUserId(context), campusId, fromDate, toDate, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExpenseRecordResponse>>(expenses, "Expenses loaded.", true));
        }).RequireAuthorization("Finance.Expense.Manage");

        // Expense reporting takes the caller's id and an optional campus, and has no try/catch.
        group.MapGet("/expenses/reports/data", async (long? campusId, HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var data = await service.GetExpenseReportSnapshotAsync(EndpointAuth.CurrentUserId(context), campusId, cancellationToken);
            return Results.Ok(new ApiEnvelope<ExpenseReportSnapshotResponse>(data, "Expense reporting data loaded.", true));
        }).RequireAuthorization("Finance.Expense.Manage");

        // Submitting an expense returns an ApprovalRequestResponse, the same type listed by the
        // approvals inbox and history routes.
        group.MapPost("/expense-requests", async (SubmitExpenseApprovalRequest request, HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SubmitExpenseAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<ApprovalRequestResponse>(result, "Expense submitted for approval.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Expense.Manage");

        // The inbox is computed from the caller's id and permission set; the route itself also
        // requires Finance.Approval.Access.
        group.MapGet("/approvals/inbox", async (HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var inbox = await service.GetInboxAsync(EndpointAuth.CurrentUserId(context), EndpointAuth.CurrentPermissions(context.User), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ApprovalRequestResponse>>(inbox, "Approval inbox loaded.", true));
        }).RequireAuthorization("Finance.Approval.Access");

        // This route adds no named policy, so any caller who passes the group's default policy
        // reaches it. What appears in the history depends on the id and permissions handed to the
        // service.
        group.MapGet("/approvals/history", async (HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var history = await service.GetHistoryAsync(EndpointAuth.CurrentUserId(context), EndpointAuth.CurrentPermissions(context.User), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ApprovalRequestResponse>>(history, "Approval history loaded.", true));
        }).RequireAuthorization();

        // Like history, this route has only the group-level authorization. A null result, whether
        // the request does not exist or the service returns nothing for this caller, becomes a
        // 404.
        group.MapGet("/approvals/{requestId:long}", async (long requestId, HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetRequestAsync(requestId, EndpointAuth.CurrentUserId(context), EndpointAuth.CurrentPermissions(context.User), cancellationToken);
            return result is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Approval request was not found.", false))
                : Results.Ok(new ApiEnvelope<ApprovalRequestHistoryResponse>(result, "Approval request loaded.", true));
        }).RequireAuthorization();

        // The decision call receives the caller's id and permissions. InvalidOperationException
        // and SqlException from it both become 400.
        group.MapPut("/approvals/{requestId:long}/decision", async (long requestId, ApprovalDecisionRequest request, HttpContext context, [FromServices] IFinanceWorkflowService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.DecideAsync(requestId, request, EndpointAuth.CurrentUserId(context), EndpointAuth.CurrentPermissions(context.User), cancellationToken);
                // The returned status is lower-cased into the sentence, so a Status of "Rejected"
                // produces "Approval request rejected.".
                return Results.Ok(new ApiEnvelope<ApprovalDecisionResponse>(result, $"Approval request {result.Status.ToLowerInvariant()}.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Approval.Access");

        // The payroll dashboard is scoped only by the caller's id.
        group.MapGet("/payroll/dashboard", async (HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            var payroll = await service.GetDashboardAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<PayrollDashboardResponse>(payroll, "Payroll dashboard loaded.", true));
        }).RequireAuthorization("Finance.Payroll.View");

        // Here includeInactive is a non-nullable bool, so unlike /accounts and /approval-policies
        // it must be supplied in the query string, or binding returns 400.
        group.MapGet("/payroll/components", async (bool includeInactive, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            var components = await service.GetComponentsAsync(includeInactive, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<PayrollComponentResponse>>(components, "Payroll components loaded.", true));
        }).RequireAuthorization("Finance.Payroll.ComponentAccess");

        group.MapPost("/payroll/components", async (SavePayrollComponentRequest request, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            try
            {
                // A null component id selects creation in SaveComponentAsync; the PUT route passes
                // the path id through the same method.
                var result = await service.SaveComponentAsync(null, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<PayrollComponentResponse>(result, "Payroll component created.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payroll.Setup");

        // Update of a payroll component; componentId comes from the path and the caller's id is
        // passed with it.
        group.MapPut("/payroll/components/{componentId:long}", async (long componentId, SavePayrollComponentRequest request, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SaveComponentAsync(componentId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<PayrollComponentResponse>(result, "Payroll component updated.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payroll.Setup");

        // take is nullable here, so it may be omitted and then defaults to 50. A supplied value,
        // including 0 or a negative number, is passed to the service as given.
        group.MapGet("/payroll/runs", async (long? campusId, int? take, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            var runs = await service.GetRunsAsync(EndpointAuth.CurrentUserId(context), campusId, take ?? 50, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<PayrollRunSummaryResponse>>(runs, "Payroll runs loaded.", true));
        }).RequireAuthorization("Finance.Payroll.View");

        // A null run from the service becomes a 404 with "Payroll run was not found.".
        group.MapGet("/payroll/runs/{payrollRunId:long}", async (long payrollRunId, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            var run = await service.GetRunAsync(payrollRunId, EndpointAuth.CurrentUserId(context), cancellationToken);
            return run is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Payroll run was not found.", false))
                : Results.Ok(new ApiEnvelope<PayrollRunDetailResponse>(run, "Payroll run loaded.", true));
        }).RequireAuthorization("Finance.Payroll.View");

        // Creating, calculating and submitting a payroll run are separate POST routes under the
        // same Process policy. Any InvalidOperationException or SqlException from each step is
        // returned as a 400.
        group.MapPost("/payroll/runs", async (CreatePayrollRunRequest request, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateRunAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<PayrollRunSummaryResponse>(result, "Payroll run created.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payroll.Process");

        // Calculation returns the full PayrollRunDetailResponse, the same type as the GET detail
        // route, so the client receives the computed run in one round trip.
        group.MapPost("/payroll/runs/{payrollRunId:long}/calculate", async (long payrollRunId, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CalculateRunAsync(payrollRunId, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<PayrollRunDetailResponse>(result, "Payroll calculated.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payroll.Process");

        // Submission returns an ApprovalRequestResponse rather than a run object, the same type
        // the approvals inbox lists.
        group.MapPost("/payroll/runs/{payrollRunId:long}/submit", async (long payrollRunId, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SubmitRunAsync(payrollRunId, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<ApprovalRequestResponse>(result, "Payroll submitted for approval.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payroll.Process");

        // Payroll reporting takes the caller's id and an optional campus, with no try/catch.
        group.MapGet("/payroll/reports/data", async (long? campusId, HttpContext context, [FromServices] IPayrollService service, CancellationToken cancellationToken) =>
        {
            var data = await service.GetPayrollReportSnapshotAsync(EndpointAuth.CurrentUserId(context), campusId, cancellationToken);
            return Results.Ok(new ApiEnvelope<PayrollReportSnapshotResponse>(data, "Payroll reporting data loaded.", true));
        }).RequireAuthorization("Finance.Payroll.View");

        // Fee structures are managed under the invoice-create permission. The caller's id and
        // SuperAdmin flag go to the service along with the request.
        group.MapPost("/fee-structures", async (CreateFeeStructureRequest request, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateFeeStructureAsync(request, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<FinanceEntityCreatedResponse>(result, "Fee structure created.", true));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Invoice.Create");

        // Lists fee structures for the caller, using the id and SuperAdmin flag, and returns the
        // report-row response type.
        group.MapGet("/fee-structures", async (HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetFeeStructuresAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<FeeReportStructureRowResponse>>(result, "Fee structures loaded.", true));
        }).RequireAuthorization("Finance.Invoice.View");

        // Update reuses CreateFeeStructureRequest. The service returns a bool, and false becomes
        // 404 "not_found" rather than an exception.
        group.MapPut("/fee-structures/{feeStructureId:long}", async (long feeStructureId, CreateFeeStructureRequest request, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateFeeStructureAsync(
                    feeStructureId,
                    request,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin"),
                    cancellationToken);
                // On success the envelope's data is the route's feeStructureId echoed back, not an
                // object reloaded from the service.
                return updated
                    ? Results.Ok(new ApiEnvelope<long>(feeStructureId, "Fee structure updated.", true))
                    : Results.NotFound(new ApiEnvelope<string>("not_found", "Fee structure was not found.", false));
            }
            catch (Exception exception) when (exception is InvalidOperationException or SqlException)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Invoice.Create");

        // Delete also reports "not found" through a false return. Its catch blocks differ from the
        // rest of the file: the two exception types map to different status codes.
        group.MapDelete("/fee-structures/{feeStructureId:long}", async (long feeStructureId, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var deleted = await service.DeleteFeeStructureAsync(
                    feeStructureId,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin"),
                    cancellationToken);
                return deleted
                    ? Results.Ok(new ApiEnvelope<long>(feeStructureId, "Fee structure deleted.", true))
                    : Results.NotFound(new ApiEnvelope<string>("not_found", "Fee structure was not found.", false));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (SqlException)
            {
                // Every SqlException here, whatever its cause, is answered with 409 Conflict, code
                // "linked_record" and a fixed message. The database's own text is not returned,
                // unlike the other SqlException handlers in this file.
                return Results.Conflict(new ApiEnvelope<string>("linked_record", "This fee structure cannot be deleted because it is already in use.", false));
            }
        }).RequireAuthorization("Finance.Invoice.Create");

        // No try/catch: failures from creating a student fee account propagate to the host.
        group.MapPost("/student-fee-accounts", async (CreateStudentFeeAccountRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var result = await service.CreateStudentFeeAccountAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<FinanceEntityCreatedResponse>(result, "Student fee account created.", true));
        }).RequireAuthorization("Finance.Invoice.Create");

        // Bulk generation returns a BulkFeeInvoiceGenerationResponse. Only
        // InvalidOperationException is turned into a 400.
        group.MapPost("/invoices/generate-monthly", async (GenerateMonthlyFeeInvoicesRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.GenerateMonthlyInvoicesAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<BulkFeeInvoiceGenerationResponse>(result, "Monthly fee invoices generated.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Invoice.Create");

        // academicYearId is a non-nullable long, so it must be present in the query string.
        group.MapGet("/billing-enrollment-options", async (long academicYearId, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetBillingEnrollmentOptionsAsync(
                academicYearId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<FeeBillingEnrollmentOptionResponse>>(result, "Billing enrollment options loaded.", true));
        }).RequireAuthorization("Finance.Invoice.Create");

        // academicYearId, invoiceMonth and invoiceDate are required query values. The other
        // filters are optional, and invoiceMonth reaches the service as a raw string, so any
        // format checks on it happen there.
        group.MapGet("/billing-preview", async (
            long academicYearId,
            string invoiceMonth,
            DateOnly invoiceDate,
            long? campusId,
            long? gradeLevelId,
            long? sectionId,
            long? routeId,
            bool? includeTransportFeeHeads,
            HttpContext context,
            [FromServices] IFinanceService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // includeTransportFeeHeads defaults to true when omitted, the opposite of the
                // includeInactive flags elsewhere, so transport fee heads are in the preview
                // unless the caller sends false.
                var result = await service.GetBillingPreviewAsync(
                    academicYearId,
                    invoiceMonth,
                    invoiceDate,
                    campusId,
                    gradeLevelId,
                    sectionId,
                    routeId,
                    includeTransportFeeHeads ?? true,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<FeeBillingPreviewResponse>(result, "Billing preview loaded.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Invoice.Create");

        // take may be omitted and then defaults to 100; a supplied value is passed as given.
        group.MapGet("/invoice-batches", async (int? take, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetInvoiceBatchesAsync(
                take ?? 100,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<FeeInvoiceBatchResponse>>(result, "Invoice batches loaded.", true));
        }).RequireAuthorization("Finance.Invoice.View");

        // The batch breakup returns the same FeeInvoiceGridRowResponse rows as the /invoices grid,
        // scoped by the caller's id and SuperAdmin flag.
        group.MapGet("/invoice-batches/{batchId:long}/invoices", async (long batchId, HttpContext context, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetInvoiceBatchBreakupAsync(
                batchId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<FeeInvoiceGridRowResponse>>(result, "Invoice batch breakup loaded.", true));
        }).RequireAuthorization("Finance.Invoice.View");

        // Marking a batch printed passes only the batch id and returns the updated batch. No
        // caller identity reaches the service on this route.
        group.MapPut("/invoice-batches/{batchId:long}/printed", async (long batchId, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.MarkInvoiceBatchPrintedAsync(batchId, cancellationToken);
                return Results.Ok(new ApiEnvelope<FeeInvoiceBatchResponse>(result, "Invoice batch marked as Printed.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Invoice.Create");

        // DeleteInvoiceBatchAsync returns no value, so the success envelope carries a literal
        // true. Only InvalidOperationException is mapped to 400.
        group.MapDelete("/invoice-batches/{batchId:long}", async (long batchId, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                await service.DeleteInvoiceBatchAsync(batchId, cancellationToken);
                return Results.Ok(new ApiEnvelope<bool>(true, "Invoice batch deleted.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Invoice.Create");

        // Records a payment from the request as sent; only InvalidOperationException from the
        // service becomes a 400.
        group.MapPost("/payments", async (CreateFeePaymentRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateFeePaymentAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<FeePaymentResponse>(result, "Fee payment recorded.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payment.Receive");

        // The auto-allocate variant takes its own request type but returns the same
        // FeePaymentResponse as a manually allocated payment.
        group.MapPost("/payments/auto-allocate", async (CreateAutoFeePaymentRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateAutoFeePaymentAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<FeePaymentResponse>(result, "Fee payment recorded with auto-allocation.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Payment.Receive");

        // take is a required int, as on the invoice grid.
        group.MapGet("/dues", async (
            long? campusId,
            long? gradeLevelId,
            long? sectionId,
            string? search,
            decimal? minOutstanding,
            int take,
            HttpContext context,
            [FromServices] IFinanceService service,
            CancellationToken cancellationToken) =>
        {
            // Omitted minOutstanding becomes 0m, and take of 0 or less becomes 200. For example,
            // take=0 with no minOutstanding sends 0m and 200, while take=30 is passed as 30.
            var result = await service.GetDueSummariesAsync(
                campusId,
                gradeLevelId,
                sectionId,
                search,
                minOutstanding ?? 0m,
                take <= 0 ? 200 : take,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<FeeStudentDueSummaryResponse>>(result, "Student due summaries loaded.", true));
        }).RequireAuthorization("Finance.Reporting.View");

        // fromDate and toDate are required DateOnly query values; campusId and paymentMode are
        // optional.
        group.MapGet("/collections/summary", async (
            DateOnly fromDate,
            DateOnly toDate,
            long? campusId,
            string? paymentMode,
            HttpContext context,
            [FromServices] IFinanceService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // The four query values are packed into a FeeCollectionSummaryRequest here, so the
                // service receives one request object plus the caller's id and SuperAdmin flag.
                var result = await service.GetCollectionSummaryAsync(
                    new FeeCollectionSummaryRequest(fromDate, toDate, campusId, paymentMode),
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<FeeCollectionSummaryResponse>(result, "Collection summary loaded.", true));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Finance.Reporting.View");

        // POST on this path uses IFinanceService, while GET on the same path above uses
        // IFinanceWorkflowService. There is no try/catch, so service errors propagate.
        group.MapPost("/expense-categories", async (CreateExpenseCategoryRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var result = await service.CreateExpenseCategoryAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<FinanceEntityCreatedResponse>(result, "Expense category created.", true));
        }).RequireAuthorization("Finance.Expense.Manage");

        // Recording an expense goes to IFinanceService directly, while listing, reporting and
        // approval submission use IFinanceWorkflowService. Failures here are not mapped to an
        // envelope.
        group.MapPost("/expenses", async (CreateExpenseTransactionRequest request, [FromServices] IFinanceService service, CancellationToken cancellationToken) =>
        {
            var result = await service.CreateExpenseTransactionAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<FinanceEntityCreatedResponse>(result, "Expense recorded.", true));
        }).RequireAuthorization("Finance.Expense.Manage");

        // Returns the original builder, not the finance group, so the caller can keep chaining
        // registrations at its own level.
        return app;
    }
}
