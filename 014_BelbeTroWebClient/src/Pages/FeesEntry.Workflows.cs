/*
 * Runs four cashier workflows on one page: invoice billing, payment receipt, defaulter lists and
 * collection reconciliation. The "workflow" query value chooses among them, falling back to
 * billing. Start-up subscribes to navigation, initializes the API client and, for a permitted
 * user, loads academic years, the first year's enrollment options and the active workflow's data;
 * later query changes reload only that workflow. Billing and payment filters cascade from the top
 * level down, each level cleared when the one above no longer offers it. Grids filter in memory by
 * free text and show one page, and detail views share one list of label-value fields.
 */
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// The workflows of the cashier desk (billing, receive, defaulters, reconciliation), served by the
/// finance routes through BelbeTroApiClient. The workflow comes from the "workflow" query value.
/// </summary>
public partial class FeesEntry
{
    /// <summary>
    /// WorkflowFromUri only ever returns one of these strings, in this exact casing, which the
    /// switches and comparisons below rely on.
    /// </summary>
    private static readonly string[] Workflows = ["billing", "receive", "defaulters", "reconciliation"];

    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Checked against the "/fees/entry" route with the session's roles and permissions.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/fees/entry", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private string activeWorkflow = "billing";
    private List<MasterDataOptionResponse> academicYearOptions = [];
    private List<MasterDataOptionResponse> campusOptions = [];
    private IReadOnlyCollection<FeeBillingEnrollmentOptionResponse> enrollmentOptions = [];
    private IReadOnlyCollection<FeeInvoiceBatchResponse> batches = [];
    private IReadOnlyCollection<FeeInvoiceGridRowResponse> openInvoices = [];
    private IReadOnlyCollection<FeeStudentDueSummaryResponse> defaulterRows = [];
    /// <summary>
    /// Formatted with the invariant culture so the month text is always a four-digit year, a dash
    /// and a two-digit month, whatever the user's culture.
    /// </summary>
    private string monthlyInvoiceMonth = DateTime.Today.ToString("yyyy-MM", CultureInfo.InvariantCulture);
    private DateTime monthlyInvoiceDate = DateTime.Today;
    /// <summary>
    /// The default due date is ten days after the invoice date's default of today.
    /// </summary>
    private DateTime monthlyDueDate = DateTime.Today.AddDays(10);
    private bool monthlyIncludeTransportFeeHeads;
    private int gridPageSize = 10;
    private string quickReceivePaymentMode = "Cash";
    /// <summary>
    /// Keeps the time of day as well; PrepareReceiveFee resets it to now for each payment.
    /// </summary>
    private DateTime quickReceivePaidOn = DateTime.Now;
    /// <summary>
    /// Sent with auto-allocated payments only: allocate oldest dues first, to at most 12 invoices.
    /// </summary>
    private bool quickReceiveAllocateOldestFirst = true;
    private int quickReceiveMaxInvoices = 12;
    /// <summary>
    /// Maximum number of defaulter rows requested from the server.
    /// </summary>
    private int defaulterTake = 100;
    /// <summary>
    /// Reminder cutoff defaults to 30 days ahead; it applies only when filtering by date is
    /// switched on.
    /// </summary>
    private DateTime reminderBeforeDate = DateTime.Today.AddDays(30);
    private string defaulterCsvFileName = "";
    /// <summary>
    /// Reconciliation defaults to the last 30 days through today.
    /// </summary>
    private DateTime cashierFromDate = DateTime.Today.AddDays(-30);
    private DateTime cashierToDate = DateTime.Today;

    /// <summary>
    /// Any value other than the three named ones gets the billing title, matching the billing
    /// fallback.
    /// </summary>
    private string WorkflowTitle => activeWorkflow switch
    {
        "receive" => "Receive Fee Payments",
        "defaulters" => "Fee Defaulters",
        "reconciliation" => "Collection Reconciliation",
        _ => "Fee Invoice Generation"
    };

    private string WorkflowDescription => activeWorkflow switch
    {
        "receive" => "Collect payments against open invoices or allocate them to the oldest dues.",
        "defaulters" => "Find students with outstanding balances and export a reminder list.",
        "reconciliation" => "Compare collected amounts by day and payment mode for a period.",
        _ => "Generate monthly fee invoices by session, campus, grade and section."
    };

    protected override async Task OnInitializedAsync()
    {
        // Subscribed before any await so no navigation is missed; OnLocationChanged ignores events
        // until initialized is true, and Dispose removes the handler.
        Navigation.LocationChanged += OnLocationChanged;
        await ApiClient.InitializeAsync();
        // Read before the access check so the title and description match the URL even for a user
        // who cannot use the page.
        activeWorkflow = WorkflowFromUri();
        if (!IsReady || !HasAccess)
        {
            // Returning here leaves initialized false, so later navigation between workflows
            // reloads nothing.
            return;
        }

        try
        {
            academicYearOptions = (await ApiClient.GetAcademicYearOptionsAsync()).ToList();
            // The first year returned becomes the default session; with none, the id is 0, which
            // loads no enrollment options and no preview.
            monthlyAcademicYearId = academicYearOptions.FirstOrDefault()?.Id ?? 0;
            await LoadBillingEnrollmentOptionsAsync();
            await LoadWorkflowAsync();
        }
        catch (Exception ex)
        {
            // A load failure in any workflow is shown in the billing status text.
            monthlyBillingStatus = ex.Message;
        }
        initialized = true;
    }

    private string WorkflowFromUri()
    {
        // The query is parsed by hand: strip "?", split on "&", then split each pair at its first
        // "=". No URL decoding is applied.
        var query = new Uri(Navigation.Uri).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries);
        // The first "workflow" key that has a value wins; a bare "workflow" with no "=" is
        // skipped. For "?workflow=Receive" the value "Receive" then matches "receive"
        // case-insensitively.
        var workflow = query.Select(part => part.Split('=', 2)).FirstOrDefault(part => part[0] == "workflow" && part.Length == 2)?[1];
        return Workflows.FirstOrDefault(value => string.Equals(value, workflow, StringComparison.OrdinalIgnoreCase)) ?? "billing";
    }

    /// <summary>
    /// async void because it is an event handler; the reload runs through InvokeAsync on the
    /// component's dispatcher, and its exceptions are caught inside so none escape the void method.
    /// </summary>
    private async void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        var workflow = WorkflowFromUri();
        // A URL change that keeps the same workflow, such as another query value changing, reloads
        // nothing.
        if (workflow == activeWorkflow || !initialized)
        {
            return;
        }

        activeWorkflow = workflow;
        await InvokeAsync(async () =>
        {
            try
            {
                await LoadWorkflowAsync();
            }
            catch (Exception ex)
            {
                monthlyBillingStatus = ex.Message;
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Detaches the handler so navigation no longer calls into a disposed component.
    /// </summary>
    public void Dispose() => Navigation.LocationChanged -= OnLocationChanged;

    /// <summary>
    /// Only billing and receive preload data; defaulters and reconciliation load when the user runs
    /// LoadDefaultersAsync or LoadCashierSummaryAsync.
    /// </summary>
    private async Task LoadWorkflowAsync()
    {
        if (activeWorkflow == "billing")
        {
            batches = await ApiClient.GetFeeInvoiceBatchesAsync();
            await LoadBillingPreviewAsync();
        }
        else if (activeWorkflow == "receive")
        {
            await LoadOpenInvoicesAsync();
        }
    }

    // ---- billing ----------------------------------------------------------

    private IReadOnlyList<MasterDataOptionResponse> MonthlyCampusOptions => campusOptions;

    /// <summary>
    /// Grade and section lists for billing derive from the enrollment options of the chosen campus
    /// and grade.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> MonthlyGradeOptions => GradeOptions(monthlyCampusId);

    private IReadOnlyList<MasterDataOptionResponse> MonthlySectionOptions => SectionOptions(monthlyCampusId, monthlyGradeLevelId);

    /// <summary>
    /// GroupBy keeps the first grade name met for each id and keeps the server's order, with no
    /// sorting.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> GradeOptions(long campusId) => enrollmentOptions
        .Where(option => option.CampusId == campusId)
        .GroupBy(option => option.GradeLevelId)
        .Select(group => new MasterDataOptionResponse(group.Key, group.First().GradeName))
        .ToList();

    /// <summary>
    /// Only positive section ids are listed; GroupBy keeps the first name for each.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> SectionOptions(long campusId, long gradeLevelId) => enrollmentOptions
        .Where(option => option.CampusId == campusId && option.GradeLevelId == gradeLevelId && option.SectionId is > 0)
        .GroupBy(option => option.SectionId!.Value)
        .Select(group => new MasterDataOptionResponse(group.Key, group.First().SectionName))
        .ToList();

    /// <summary>
    /// Loads the campuses, grades and sections enrolled in the chosen session; a selection no
    /// longer offered falls back to "all".
    /// </summary>
    private async Task LoadBillingEnrollmentOptionsAsync()
    {
        // With no session chosen the lists are emptied without calling the server.
        enrollmentOptions = monthlyAcademicYearId > 0
            ? await ApiClient.GetFeeBillingEnrollmentOptionsAsync(monthlyAcademicYearId)
            : [];
        campusOptions = enrollmentOptions
            .GroupBy(option => option.CampusId)
            .Select(group => new MasterDataOptionResponse(group.Key, group.First().CampusName))
            .ToList();
        // The checks run top-down: a campus missing from the new session resets to 0, and the
        // grade list is then computed for campus 0, which normally clears the grade too, and the
        // section with it.
        if (!campusOptions.Any(option => option.Id == monthlyCampusId))
        {
            monthlyCampusId = 0;
        }
        if (!MonthlyGradeOptions.Any(option => option.Id == monthlyGradeLevelId))
        {
            monthlyGradeLevelId = 0;
        }
        if (!MonthlySectionOptions.Any(option => option.Id == monthlySectionId))
        {
            monthlySectionId = 0;
        }
        // The preview refreshes only after the selections have settled.
        await LoadBillingPreviewAsync();
    }

    private async Task MonthlyCampusChanged()
    {
        // Both lower lists depend on the campus, so a campus change always clears grade and
        // section.
        monthlyGradeLevelId = 0;
        monthlySectionId = 0;
        await LoadBillingPreviewAsync();
    }

    private async Task MonthlyGradeChanged()
    {
        monthlySectionId = 0;
        await LoadBillingPreviewAsync();
    }

    private async Task LoadBillingPreviewAsync()
    {
        // Without a session or a month there is nothing to preview, so any old preview is dropped
        // and no request is made.
        if (monthlyAcademicYearId <= 0 || string.IsNullOrWhiteSpace(monthlyInvoiceMonth))
        {
            billingPreview = null;
            return;
        }

        isLoadingBillingPreview = true;
        try
        {
            // Positive turns the 0 "all" selections into null filters.
            billingPreview = await ApiClient.GetFeeBillingPreviewAsync(
                monthlyAcademicYearId,
                monthlyInvoiceMonth,
                DateOnly.FromDateTime(monthlyInvoiceDate),
                Positive(monthlyCampusId),
                Positive(monthlyGradeLevelId),
                Positive(monthlySectionId),
                monthlyRouteId,
                monthlyIncludeTransportFeeHeads);
        }
        catch
        {
            // Any failure simply hides the preview; no message is set.
            billingPreview = null;
        }
        finally
        {
            isLoadingBillingPreview = false;
        }
    }

    private async Task RunMonthlyBillingAsync()
    {
        if (monthlyAcademicYearId <= 0)
        {
            monthlyBillingStatus = "Select a billing session.";
            return;
        }

        isRunningMonthlyBilling = true;
        monthlyBillingStatus = null;
        try
        {
            // Optional filters go as null when "all" is chosen; the final argument is passed as
            // null.
            var (response, error) = await ApiClient.GenerateMonthlyFeeInvoicesWithStatusAsync(new GenerateMonthlyFeeInvoicesRequest(
                monthlyAcademicYearId,
                monthlyInvoiceMonth,
                DateOnly.FromDateTime(monthlyInvoiceDate),
                DateOnly.FromDateTime(monthlyDueDate),
                Positive(monthlyCampusId),
                Positive(monthlyGradeLevelId),
                Positive(monthlySectionId),
                monthlyRouteId,
                monthlyIncludeTransportFeeHeads,
                null));
            // Assigned before the null check, so a failed run also clears the summary of the
            // previous one.
            lastMonthlyRun = response;
            if (response is null)
            {
                // An error recognized as missing fee setup is replaced by the standard prompt; any
                // other error text is shown as it came.
                monthlyBillingStatus = FeeSetupMessage(error) ?? error;
                return;
            }

            monthlyBillingStatus = $"Batch {response.BatchNumber}: {response.InvoicesCreated} invoice(s) generated.";
            // Batches and the preview reload so the new batch appears and the preview reflects the
            // invoices just generated.
            batches = await ApiClient.GetFeeInvoiceBatchesAsync();
            await LoadBillingPreviewAsync();
        }
        catch (Exception ex)
        {
            monthlyBillingStatus = ex.Message;
        }
        finally
        {
            isRunningMonthlyBilling = false;
        }
    }

    /// <summary>
    /// Server texts about missing fee setup become one prompt that links to the fee structure.
    /// </summary>
    private static string? FeeSetupMessage(string? error) =>
        error is not null && (error.Contains("fee head", StringComparison.OrdinalIgnoreCase) || error.Contains("fee structure", StringComparison.OrdinalIgnoreCase))
            ? FeeStructureSetupMessage
            : null;

    /// <summary>
    /// Also works as a marker: NeedsFeeStructureSetup compares the status to this exact constant,
    /// so the setup link appears only when FeeSetupMessage produced it.
    /// </summary>
    private const string FeeStructureSetupMessage = "No fee structure is set for this class. Please set up the standard fee, individual-student fees, and installment schedule first.";

    private bool NeedsFeeStructureSetup => monthlyBillingStatus == FeeStructureSetupMessage;

    private string? FeeSetupHref => NeedsFeeStructureSetup ? "/fees/setup" : null;

    private void CloseBillingEditor() => showBillingEditor = false;

    // ---- batches ----------------------------------------------------------

    private IEnumerable<FeeInvoiceBatchResponse> FilteredBatches => batches.Where(row => Matches(batchGridFilter,
        row.BatchNumber, row.Status, row.InvoiceMonth, row.CampusName, row.GradeName, row.SectionName));

    /// <summary>
    /// Shows only the first gridPageSize rows; FilteredBatches still gives the full match count.
    /// </summary>
    private IEnumerable<FeeInvoiceBatchResponse> PagedBatches => FilteredBatches.Take(gridPageSize);

    /// <summary>
    /// Looked up by id in the current list, so the menu vanishes if a reload no longer contains
    /// that batch.
    /// </summary>
    private FeeInvoiceBatchResponse? OpenBatchMenu => openBatchMenuId is { } id ? batches.FirstOrDefault(row => row.BatchId == id) : null;

    private void ToggleBatchMenu(long batchId, MouseEventArgs args)
    {
        // Clicking the open batch again closes its menu and clicking another switches to it; the
        // menu is placed at the click coordinates either way.
        openBatchMenuId = openBatchMenuId == batchId ? null : batchId;
        batchMenuLeft = args.ClientX;
        batchMenuTop = args.ClientY;
    }

    private void CloseBatchMenu() => openBatchMenuId = null;

    private void ShowBatchDetail(FeeInvoiceBatchResponse row)
    {
        selectedFeeDetails =
        [
            new("Batch", row.BatchNumber),
            new("Status", row.Status),
            new("Month", row.InvoiceMonth ?? "-"),
            new("Campus", row.CampusName ?? "-"),
            new("Grade", row.GradeName ?? "-"),
            new("Section", row.SectionName ?? "-"),
            new("Invoices", row.TotalInvoices.ToString("N0")),
            new("Students", row.TotalStudents.ToString("N0")),
            new("Amount", FormatMoney(row.TotalAmount)),
            new("Invoice date", row.InvoiceDate.ToString("yyyy-MM-dd")),
            new("Due date", row.DueDate.ToString("yyyy-MM-dd"))
        ];
    }

    private async Task MarkBatchPrintedAsync(FeeInvoiceBatchResponse row)
    {
        // The menu closes before the request; afterwards the status shows the server's error or a
        // success line, and the batch list reloads in both cases.
        isUpdatingBatch = true;
        CloseBatchMenu();
        var (_, error) = await ApiClient.MarkFeeInvoiceBatchPrintedAsync(row.BatchId);
        batchActionStatus = error ?? $"Batch {row.BatchNumber} marked as printed.";
        batches = await ApiClient.GetFeeInvoiceBatchesAsync();
        isUpdatingBatch = false;
    }

    /// <summary>
    /// Lists the batch's invoices in the detail drawer.
    /// </summary>
    private async Task ShowBatchBreakupAsync(FeeInvoiceBatchResponse row)
    {
        CloseBatchMenu();
        var invoices = await ApiClient.GetFeeInvoiceBatchBreakupAsync(row.BatchId);
        // An empty batch shows two placeholder rows; otherwise each invoice becomes one field
        // labeled by invoice number, with student, amount and status joined by " · ".
        selectedFeeDetails = invoices.Count == 0
            ? [new("Batch", row.BatchNumber), new("Invoices", "No invoices in this batch.")]
            : invoices.Select(invoice => new DetailField(invoice.InvoiceNumber, $"{invoice.StudentName} · {FormatMoney(invoice.TotalAmount)} · {invoice.Status}")).ToList();
    }

    private void OpenBatchDeleteDialog(FeeInvoiceBatchResponse row)
    {
        // Clears any earlier action message so it does not appear in the new dialog.
        batchActionStatus = null;
        batchDeleteCandidate = row;
    }

    private void CloseBatchDeleteDialog() => batchDeleteCandidate = null;

    private async Task DeleteBatchAsync()
    {
        if (batchDeleteCandidate is null)
        {
            return;
        }

        isUpdatingBatch = true;
        var (success, error) = await ApiClient.DeleteFeeInvoiceBatchAsync(batchDeleteCandidate.BatchId);
        // The busy flag is cleared before the outcome is checked; on failure the candidate stays
        // set, so the dialog stays open showing the error.
        isUpdatingBatch = false;
        if (!success)
        {
            batchActionStatus = error ?? "The batch could not be deleted.";
            return;
        }

        // On success the dialog closes and both batches and preview reload, since deleting a batch
        // can change what billing would generate.
        batchDeleteCandidate = null;
        batches = await ApiClient.GetFeeInvoiceBatchesAsync();
        await LoadBillingPreviewAsync();
    }

    // ---- receive ----------------------------------------------------------

    private async Task LoadOpenInvoicesAsync()
    {
        // Invoices with nothing outstanding are dropped on the client, so this list holds only
        // receivable invoices.
        openInvoices = (await ApiClient.GetFeeInvoicesAsync(null, null, null, null, 0, 500))
            .Where(row => row.OutstandingAmount > 0)
            .ToList();
    }

    /// <summary>
    /// The filters stack; 0 means all, and the free text searches invoice number, student, status
    /// and batch number.
    /// </summary>
    private IEnumerable<FeeInvoiceGridRowResponse> FilteredPaymentInvoices => openInvoices
        .Where(row => paymentBatchId <= 0 || row.BatchId == paymentBatchId)
        .Where(row => paymentCampusId <= 0 || row.CampusId == paymentCampusId)
        .Where(row => paymentGradeLevelId <= 0 || row.GradeLevelId == paymentGradeLevelId)
        .Where(row => paymentSectionId <= 0 || row.SectionId == paymentSectionId)
        .Where(row => Matches(invoiceGridFilter, row.InvoiceNumber, row.StudentName, row.Status, row.BatchNumber));

    private IEnumerable<FeeInvoiceGridRowResponse> PagedPaymentInvoices => FilteredPaymentInvoices.Take(gridPageSize);

    /// <summary>
    /// A batch with no number is labeled by its id; options sort case-insensitively by name.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentBatchOptions => openInvoices
        .Where(row => row.BatchId is > 0)
        .GroupBy(row => row.BatchId!.Value)
        .Select(group => new MasterDataOptionResponse(group.Key, group.First().BatchNumber ?? group.Key.ToString()))
        .OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// Campuses are narrowed to the chosen batch, if any.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentCampusOptions => openInvoices
        .Where(row => paymentBatchId <= 0 || row.BatchId == paymentBatchId)
        .GroupBy(row => row.CampusId)
        .Select(group => new MasterDataOptionResponse(group.Key, group.First().CampusName))
        .OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// Grades appear only for the chosen campus (and batch); with campus 0 the list is empty unless
    /// rows carry campus 0.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentGradeOptions => openInvoices
        .Where(row => row.CampusId == paymentCampusId && (paymentBatchId <= 0 || row.BatchId == paymentBatchId))
        .GroupBy(row => row.GradeLevelId)
        .Select(group => new MasterDataOptionResponse(group.Key, group.First().GradeName))
        .OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// Sections need both campus and grade chosen and skip rows with no positive section id.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentSectionOptions => openInvoices
        .Where(row => row.CampusId == paymentCampusId && row.GradeLevelId == paymentGradeLevelId && row.SectionId is > 0)
        .GroupBy(row => row.SectionId!.Value)
        .Select(group => new MasterDataOptionResponse(group.Key, group.First().SectionName ?? group.Key.ToString()))
        .OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// A batch change clears a campus that has no invoices in the batch; grade and section follow.
    /// </summary>
    private void PaymentBatchChanged()
    {
        // Each handler checks its own level against its freshly narrowed list and then calls the
        // next, so one batch change can clear campus, grade and section in turn before the grid
        // page resets.
        if (!PaymentCampusOptions.Any(option => option.Id == paymentCampusId))
        {
            paymentCampusId = 0;
        }
        PaymentCampusChanged();
    }

    private void PaymentCampusChanged()
    {
        if (!PaymentGradeOptions.Any(option => option.Id == paymentGradeLevelId))
        {
            paymentGradeLevelId = 0;
        }
        PaymentGradeChanged();
    }

    private void PaymentGradeChanged()
    {
        if (!PaymentSectionOptions.Any(option => option.Id == paymentSectionId))
        {
            paymentSectionId = 0;
        }
        ResetGridPage();
    }

    private void QuickReceiveStudentChanged()
    {
        // A new student clears the target invoice and amount, so the next receipt auto-allocates
        // unless an invoice is picked again.
        targetInvoiceId = null;
        targetInvoiceNumber = null;
        quickReceiveParentId = null;
        quickReceiveAmount = 0;
    }

    /// <summary>
    /// Opens the receive dialog for one invoice, prefilled with its outstanding amount.
    /// </summary>
    private void PrepareReceiveFee(FeeInvoiceGridRowResponse invoice)
    {
        targetInvoiceId = invoice.InvoiceId;
        targetInvoiceNumber = invoice.InvoiceNumber;
        quickReceiveStudentId = invoice.StudentId;
        quickReceiveParentId = invoice.ParentId;
        // Prefills the outstanding balance, for example total 5000 with 2000 paid gives 3000; if
        // nothing is outstanding it uses the total.
        quickReceiveAmount = invoice.OutstandingAmount > 0 ? invoice.OutstandingAmount : invoice.TotalAmount;
        // Mode, reference, notes, time and status reset so nothing carries over from the previous
        // receipt.
        quickReceivePaymentMode = "Cash";
        quickReceiveReference = null;
        quickReceiveNotes = null;
        quickReceivePaidOn = DateTime.Now;
        quickReceiveStatus = null;
        showReceiveEditor = true;
    }

    /// <summary>
    /// Keeps the student and parent, so the next receipt goes through auto-allocation.
    /// </summary>
    private void ClearTargetInvoice()
    {
        targetInvoiceId = null;
        targetInvoiceNumber = null;
        quickReceiveAmount = 0;
    }

    /// <summary>
    /// With a target invoice the whole amount is applied to it; otherwise the server allocates it to
    /// the student's open invoices.
    /// </summary>
    private async Task RunQuickReceiveAsync()
    {
        // A student and a positive amount are required before any request.
        if (quickReceiveStudentId <= 0)
        {
            quickReceiveStatus = "Select a student.";
            return;
        }

        if (quickReceiveAmount <= 0)
        {
            quickReceiveStatus = "Enter a payment amount greater than 0.";
            return;
        }

        isRunningQuickReceive = true;
        quickReceiveStatus = null;
        lastQuickReceive = null;
        try
        {
            if (targetInvoiceId is { } invoiceId)
            {
                // The targeted path sends a single allocation of the whole amount to the chosen
                // invoice.
                lastQuickReceive = await ApiClient.CreateFeePaymentDetailedAsync(new CreateFeePaymentRequest(
                    quickReceiveStudentId, quickReceiveParentId, quickReceivePaidOn, quickReceivePaymentMode,
                    quickReceiveReference, quickReceiveAmount, quickReceiveNotes,
                    [new CreateFeePaymentAllocationRequest(invoiceId, null, quickReceiveAmount)]));
            }
            else
            {
                // Without a target the server allocates the amount, honouring the oldest-first
                // flag and the invoice cap.
                var (payment, error) = await ApiClient.CreateAutoFeePaymentAsync(new CreateAutoFeePaymentRequest(
                    quickReceiveStudentId, quickReceiveParentId, quickReceivePaidOn, quickReceivePaymentMode,
                    quickReceiveReference, quickReceiveAmount, quickReceiveNotes,
                    quickReceiveAllocateOldestFirst, quickReceiveMaxInvoices));
                lastQuickReceive = payment;
                // On failure the editor stays open with the server's error or a default message.
                if (payment is null)
                {
                    quickReceiveStatus = error ?? "The payment could not be recorded.";
                    return;
                }
            }

            // On success the editor closes and open invoices reload, so an invoice paid in full
            // drops out of the grid.
            quickReceiveStatus = $"Receipt {lastQuickReceive.ReceiptNumber} recorded.";
            showReceiveEditor = false;
            await LoadOpenInvoicesAsync();
        }
        catch (Exception ex)
        {
            quickReceiveStatus = ex.Message;
        }
        finally
        {
            isRunningQuickReceive = false;
        }
    }

    private void CloseReceiveEditor() => showReceiveEditor = false;

    private void ShowInvoiceDetail(FeeInvoiceGridRowResponse invoice)
    {
        selectedFeeDetails =
        [
            new("Invoice", invoice.InvoiceNumber),
            new("Student", invoice.StudentName),
            new("Batch", invoice.BatchNumber ?? "-"),
            new("Campus", invoice.CampusName),
            new("Grade", invoice.GradeName),
            new("Section", invoice.SectionName ?? "-"),
            new("Due date", invoice.DueDate.ToString("yyyy-MM-dd")),
            new("Total", FormatMoney(invoice.TotalAmount)),
            new("Paid", FormatMoney(invoice.PaidAmount)),
            new("Outstanding", FormatMoney(invoice.OutstandingAmount)),
            new("Status", invoice.Status)
        ];
    }

    /// <summary>
    /// Only invoices with an outstanding balance offer a write-off.
    /// </summary>
    private static bool CanWriteOff(FeeInvoiceGridRowResponse invoice) => invoice.OutstandingAmount > 0;

    private void OpenBadDebtDialog(FeeInvoiceGridRowResponse invoice)
    {
        badDebtInvoice = invoice;
        badDebtReason = null;
        badDebtStatus = null;
    }

    private void CloseBadDebtDialog()
    {
        // The dialog cannot be closed while a write-off request is in progress.
        if (!isWritingOffBadDebt)
        {
            badDebtInvoice = null;
        }
    }

    private async Task ConfirmBadDebtAsync()
    {
        if (badDebtInvoice is null)
        {
            return;
        }

        // A reason is required; it is trimmed before sending.
        if (string.IsNullOrWhiteSpace(badDebtReason))
        {
            badDebtStatus = "Enter the reason for the write-off.";
            return;
        }

        isWritingOffBadDebt = true;
        var (result, error) = await ApiClient.WriteOffFeeInvoiceAsBadDebtAsync(badDebtInvoice.InvoiceId, badDebtReason.Trim());
        isWritingOffBadDebt = false;
        // Failure keeps the dialog open with the error; success closes it and reloads open
        // invoices so the written-off invoice drops out once nothing remains outstanding.
        if (result is null)
        {
            badDebtStatus = error ?? "The invoice could not be written off.";
            return;
        }

        badDebtInvoice = null;
        await LoadOpenInvoicesAsync();
    }

    // ---- defaulters -------------------------------------------------------

    private IReadOnlyList<MasterDataOptionResponse> DefaulterGradeOptions => GradeOptions(defaulterCampusId);

    private IReadOnlyList<MasterDataOptionResponse> DefaulterSectionOptions => SectionOptions(defaulterCampusId, defaulterGradeLevelId);

    /// <summary>
    /// Defaulter filters cascade like the billing ones but do not reload anything; the next load
    /// applies them.
    /// </summary>
    private void DefaulterCampusChanged()
    {
        defaulterGradeLevelId = 0;
        defaulterSectionId = 0;
    }

    private void DefaulterGradeChanged() => defaulterSectionId = 0;

    /// <summary>
    /// Loads the students owing at least the minimum; "only due before" keeps those whose oldest due
    /// date falls before the reminder date. The reminder CSV holds the rows loaded.
    /// </summary>
    private async Task LoadDefaultersAsync()
    {
        isLoadingDefaulters = true;
        defaulterStatus = null;
        // Cleared first so a failed load leaves no stale download link.
        defaulterCsvHref = null;
        try
        {
            // Blank search is sent as null and other text is trimmed; the minimum outstanding and
            // row cap go to the server.
            var rows = await ApiClient.GetFeeDueSummariesAsync(
                Positive(defaulterCampusId), Positive(defaulterGradeLevelId), Positive(defaulterSectionId),
                string.IsNullOrWhiteSpace(defaulterSearch) ? null : defaulterSearch.Trim(),
                defaulterMinOutstanding, defaulterTake);
            // The date filter runs on the client: rows without an oldest due date are dropped, and
            // the comparison is strict, so a due date on the reminder day itself is excluded.
            defaulterRows = filterReminderByDate
                ? rows.Where(row => row.OldestDueDate is { } due && due < DateOnly.FromDateTime(reminderBeforeDate)).ToList()
                : rows;
            // The file name carries today's date, for example fee_defaulters_<yyyyMMdd>.csv.
            defaulterCsvFileName = $"fee_defaulters_{DateTime.Today:yyyyMMdd}.csv";
            // The CSV is embedded as a base64 data URL, so the download link needs no further
            // request; it holds exactly the rows kept above.
            defaulterCsvHref = "data:text/csv;charset=utf-8;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(DefaulterCsv(defaulterRows)));
            defaulterStatus = $"{defaulterRows.Count} student(s) loaded.";
            // The editor closes only on success; on failure it stays open with the error.
            showDefaulterEditor = false;
        }
        catch (Exception ex)
        {
            defaulterStatus = ex.Message;
        }
        finally
        {
            isLoadingDefaulters = false;
        }
    }

    private static string DefaulterCsv(IEnumerable<FeeStudentDueSummaryResponse> rows)
    {
        // Header row; each data row ends with "\n".
        var csv = new StringBuilder("Student,Campus,Grade,Section,Invoiced,Paid,Outstanding,Oldest Due,Open Invoices\n");
        foreach (var row in rows)
        {
            // Amounts use the invariant culture, so the decimal point is "." with no grouping
            // commas that would split fields; a missing oldest due date becomes an empty field.
            csv.AppendJoin(',', new[]
            {
                row.StudentName, row.CampusName, row.GradeName, row.SectionName,
                row.TotalInvoiced.ToString(CultureInfo.InvariantCulture), row.TotalPaid.ToString(CultureInfo.InvariantCulture),
                row.OutstandingAmount.ToString(CultureInfo.InvariantCulture), row.OldestDueDate?.ToString("yyyy-MM-dd"),
                row.OpenInvoiceCount.ToString(CultureInfo.InvariantCulture)
            }.Select(CsvField)).Append('\n');
        }
        return csv.ToString();
    }

    /// <summary>
    /// Null becomes empty; a value holding a comma, quote or newline is wrapped in quotes with
    /// inner quotes doubled, so Grade 5, Blue becomes "Grade 5, Blue".
    /// </summary>
    private static string CsvField(string? value) =>
        value is null ? "" : value.IndexOfAny([',', '"', '\n']) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;

    /// <summary>
    /// Free text matches student name, campus, grade or section.
    /// </summary>
    private IEnumerable<FeeStudentDueSummaryResponse> FilteredDefaulters => defaulterRows.Where(row => Matches(defaulterGridFilter,
        row.StudentName, row.CampusName, row.GradeName, row.SectionName));

    private IEnumerable<FeeStudentDueSummaryResponse> PagedDefaulters => FilteredDefaulters.Take(gridPageSize);

    private void ShowDefaulterDetail(FeeStudentDueSummaryResponse defaulter)
    {
        selectedFeeDetails =
        [
            new("Student", defaulter.StudentName),
            new("Campus", defaulter.CampusName ?? "-"),
            new("Grade", defaulter.GradeName ?? "-"),
            new("Section", defaulter.SectionName ?? "-"),
            new("Open invoices", defaulter.OpenInvoiceCount.ToString("N0")),
            new("Invoiced", FormatMoney(defaulter.TotalInvoiced)),
            new("Paid", FormatMoney(defaulter.TotalPaid)),
            new("Outstanding", FormatMoney(defaulter.OutstandingAmount)),
            new("Oldest due", defaulter.OldestDueDate?.ToString("yyyy-MM-dd") ?? "-")
        ];
    }

    // ---- reconciliation ---------------------------------------------------

    private async Task LoadCashierSummaryAsync()
    {
        isLoadingCashierSummary = true;
        cashierStatus = null;
        try
        {
            // Dates convert to DateOnly; campus 0 and a blank payment mode are sent as null to
            // mean all.
            cashierSummary = await ApiClient.GetFeeCollectionSummaryAsync(
                DateOnly.FromDateTime(cashierFromDate),
                DateOnly.FromDateTime(cashierToDate),
                Positive(cashierCampusId),
                string.IsNullOrWhiteSpace(cashierPaymentMode) ? null : cashierPaymentMode);
            // A null summary reports "0 receipt(s) loaded."
            cashierStatus = $"{cashierSummary?.ReceiptCount ?? 0} receipt(s) loaded.";
            showReconEditor = false;
        }
        catch (Exception ex)
        {
            cashierStatus = ex.Message;
        }
        finally
        {
            isLoadingCashierSummary = false;
        }
    }

    /// <summary>
    /// The filter matches the date text in yyyy-MM-dd form, so typing "-03-" keeps every day in
    /// March.
    /// </summary>
    private IEnumerable<FeeCollectionDailyRowResponse> FilteredCollectionRows => (cashierSummary?.DailyRows ?? [])
        .Where(row => Matches(reconciliationGridFilter, row.CollectionDate.ToString("yyyy-MM-dd")));

    private IEnumerable<FeeCollectionDailyRowResponse> PagedCollectionRows => FilteredCollectionRows.Take(gridPageSize);

    // ---- shared -----------------------------------------------------------

    private static long? Positive(long value) => value > 0 ? value : null;

    /// <summary>
    /// A blank filter passes every row; otherwise the trimmed filter must appear case-insensitively
    /// in at least one value, and null values never match.
    /// </summary>
    private static bool Matches(string filter, params string?[] values) =>
        string.IsNullOrWhiteSpace(filter) || values.Any(value => value?.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase) == true);

    /// <summary>
    /// Formats money in the en-PK culture with two decimals: 1234.5 becomes "PKR 1,234.50".
    /// </summary>
    private static string FormatMoney(decimal value) => "PKR " + value.ToString("N2", CultureInfo.GetCultureInfo("en-PK"));

    private void ResetGridPage()
    {
    }

    /// <summary>
    /// The grids show the first page of the chosen size; the footer tells how many rows match.
    /// </summary>
    private RenderFragment GridPager(int totalRecords) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "data-grid-footer");
        builder.OpenElement(2, "span");
        // The shown count is capped at the page size: 25 matches with page size 10 reads "Showing
        // 10 of 25 entries", and 4 matches reads "Showing 4 of 4 entries".
        builder.AddContent(3, $"Showing {Math.Min(gridPageSize, totalRecords)} of {totalRecords} entries");
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Clearing the shared list closes whichever detail view is open.
    /// </summary>
    private void CloseFeeDetail() => selectedFeeDetails = null;

    /// <summary>
    /// One label-value pair; the batch, invoice, breakup and defaulter views all fill the same
    /// selectedFeeDetails list with these.
    /// </summary>
    private sealed record DetailField(string Label, string Value);
}
