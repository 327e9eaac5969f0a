/*
 * Runs a fee workspace page with four workflows: monthly billing, fee receiving, defaulter lists
 * and cashier reconciliation, each shown only when Auth grants it. Startup picks the first
 * academic year, loads its campuses, grades and sections, and chooses an allowed workflow. Billing
 * keeps a cascading campus, grade and section selection; both preview and run first fetch enrolled
 * student IDs for it and then post them to the monthly-billing endpoints. Receiving builds its
 * batch, campus, grade and section filter options from the loaded collection rows, and the Ensure
 * methods keep those four selections pointing at rows that exist. Most endpoint calls set a busy
 * flag, write their outcome or exception message into a status string, and clear the flag in
 * finally.
 */
using System.Globalization;
using BelbeTro.Web.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace BelbeTro.Web.Client.Pages;

public partial class FeesEntry
{
    /// <summary>
    /// The page counts as ready once Auth holds a current user; when it does not,
    /// OnAfterRenderAsync restores the user from the session store.
    /// </summary>
    private bool IsReady => Auth.Current is not null;
    /// <summary>
    /// Either permission key is enough, and LoadInitialFeeGridsAsync needs both this and IsReady
    /// before it loads anything.
    /// </summary>
    private bool HasAccess => Auth.HasAccess("fees.workspace") || Auth.HasAccess("fees.billing");
    /// <summary>
    /// True only when billing is the single allowed workflow; the comparison ignores case, so
    /// "Billing" also matches.
    /// </summary>
    private bool activeBillingOnly => AllowedWorkflows.Count == 1 && string.Equals(AllowedWorkflows[0], "billing", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Same test as activeBillingOnly, but for the receive workflow.
    /// </summary>
    private bool activeReceiveOnly => AllowedWorkflows.Count == 1 && string.Equals(AllowedWorkflows[0], "receive", StringComparison.OrdinalIgnoreCase);

    private List<MasterDataOptionResponse> academicYearOptions = [];
    private List<MasterDataOptionResponse> campusOptions = [];
    /// <summary>
    /// Starts as the same list as campusOptions during initialization and is replaced only by
    /// LoadReconciliationGridsAsync.
    /// </summary>
    private List<MasterDataOptionResponse> reconciliationCampusOptions = [];
    /// <summary>
    /// Recomputed on every read, always in the fixed order billing, receive, defaulters,
    /// reconciliation. If Auth grants only receive and defaulters, the list is [receive,
    /// defaulters], and SelectAllowedWorkflow picks receive.
    /// </summary>
    private List<string> AllowedWorkflows =>
        new[] { "billing", "receive", "defaulters", "reconciliation" }
            .Where(Auth.HasWorkflow)
            .ToList();

    /// <summary>
    /// Billing is only the starting value; SelectAllowedWorkflow replaces it during startup when
    /// the user lacks billing.
    /// </summary>
    private string activeWorkflow = "billing";
    private bool isLoadingBillingPreview;
    private bool isRunningMonthlyBilling;
    private bool isLoadingCashierSummary;
    private bool isWritingOffBadDebt;
    private MonthlyBillingResponse? billingPreview;
    /// <summary>
    /// Computed again on each read, so any change to the academic year's campus data shows up
    /// without a separate refresh.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> MonthlyCampusOptions => GetCampusesInSelectedAcademicYear();
    /// <summary>
    /// Depends on monthlyCampusId, so changing the campus changes this list; that is why
    /// MonthlyCampusChanged and LoadBillingAccessGridsAsync check the grade again.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> MonthlyGradeOptions => ToMasterOptions(FeeGradePreviewOptions(monthlyGrades, monthlyCampusId));
    /// <summary>
    /// Filtered by both the selected campus and the selected grade, so it must be read only after
    /// those two ids are settled.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> MonthlySectionOptions => ToMasterOptions(FeeSectionPreviewOptions(monthlySections, monthlyCampusId, monthlyGradeLevelId));
    private IReadOnlyList<GradeLevelOptionResponse> monthlyGrades = [];
    private IReadOnlyList<SectionOptionResponse> monthlySections = [];
    private IReadOnlyList<ParentGuardianResponse> quickReceiveGuardians = [];
    private IReadOnlyList<PaymentCollectionGridRowResponse> monthlyCollections = [];
    private IReadOnlyList<FeeStudentDueSummaryResponse> defaulterRows = [];
    private FeeCashierSummaryResponse? cashierSummary;
    private IReadOnlyList<MasterDataOptionResponse> DefaulterGradeOptions => ToMasterOptions(FeeGradePreviewOptions(defaulterGrades, defaulterCampusId));
    /// <summary>
    /// Options come from the loaded collection rows. A paymentCampusId of zero or less means all
    /// campuses. Batch values are de-duplicated ignoring case, sorted, and given synthetic ids by
    /// their sorted position: values "B" and "A" become "A" with id -1000 and "B" with id -1001.
    /// The same batch can therefore get a different id whenever the row set changes.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentBatchOptions =>
        monthlyCollections
            .Where(row => paymentCampusId <= 0 || row.CampusId == paymentCampusId)
            .Where(row => !IsPaymentBatchFilterOptionValid(row.BatchOptionValue, BillingCampusOptionValue(row.CampusId)))
            .Select(row => row.BatchOptionValue)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(value => value, StringComparer.OrdinalIgnoreCase)
            .Select((value, index) => new MasterDataOptionResponse { Id = -1000 - index, Name = value })
            .ToList();
    /// <summary>
    /// Lists the campuses that appear in the loaded collection rows, narrowed to the selected batch
    /// when one is set. Campus names are grouped ignoring case, each group gets one id, options
    /// without a positive id are dropped, and the rest are sorted by name and then by higher id
    /// first.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentCampusOptions
    {
        get
        {
            var monthRows = monthlyCollections.Where(row => !string.IsNullOrWhiteSpace(row.CampusName)).ToList();
            var validMonthRows = paymentBatchId <= 0
                ? monthRows
                : monthRows.Where(row => BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId).ToList();
            // When the selected batch matches no rows, the code falls back to all rows, so the
            // campus list does not go empty because of a batch that no longer fits.
            if (paymentBatchId > 0 && validMonthRows.Count == 0)
            {
                validMonthRows = monthRows;
            }

            // For each campus name, the id comes from FeeCampusPreviewOptions for the group's
            // smallest CampusId, taking the first option whose looked-up name equals the group
            // name. Without such an option, the smallest CampusId itself is used. Rows named
            // "North" with ids 7 and 4 start from 4 and keep 4 if no option is named "North".
            return validMonthRows
                .GroupBy(row => row.CampusName, StringComparer.OrdinalIgnoreCase)
                .Select(group => new MasterDataOptionResponse
                {
                    Id = FeeCampusPreviewOptions(monthlyCampuses, group.Min(row => row.CampusId))
                        .Select(option => (long?)option.Id)
                        .FirstOrDefault(id => string.Equals(FeeLookup(monthlyCampuses, id)?.Name, group.Key, StringComparison.OrdinalIgnoreCase))
                        ?? group.Min(row => row.CampusId),
                    Name = group.Key
                })
                .Where(option => option.Id > 0)
                .OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(option => option.Id)
                .ToList();
        }
    }
    /// <summary>
    /// Same pattern as PaymentCampusOptions, but it first keeps only rows of the selected campus
    /// and groups them by grade name.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentGradeOptions
    {
        get
        {
            var monthRows = monthlyCollections
                .Where(row => paymentCampusId <= 0 || row.CampusId == paymentCampusId)
                .Where(row => !string.IsNullOrWhiteSpace(row.GradeName))
                .ToList();
            var validMonthRows = paymentBatchId <= 0
                ? monthRows
                : monthRows.Where(row => BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId).ToList();
            if (paymentBatchId > 0 && validMonthRows.Count == 0)
            {
                validMonthRows = monthRows;
            }

            return validMonthRows
                .GroupBy(row => row.GradeName, StringComparer.OrdinalIgnoreCase)
                .Select(group => new MasterDataOptionResponse
                {
                    Id = FeeGradePreviewOptions(monthlyGrades, paymentCampusId)
                        .Select(option => (long?)option.Id)
                        .FirstOrDefault(id => string.Equals(FeeGradeLookup(monthlyGrades, id)?.Name, group.Key, StringComparison.OrdinalIgnoreCase))
                        ?? group.Min(row => row.GradeLevelId),
                    Name = group.Key
                })
                .Where(option => option.Id > 0)
                .OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(option => option.Id)
                .ToList();
        }
    }
    /// <summary>
    /// Narrows by both the selected campus and the selected grade before grouping by section name,
    /// so its result depends on both selections being current.
    /// </summary>
    private IReadOnlyList<MasterDataOptionResponse> PaymentSectionOptions
    {
        get
        {
            var monthRows = monthlyCollections
                .Where(row => paymentCampusId <= 0 || row.CampusId == paymentCampusId)
                .Where(row => paymentGradeLevelId <= 0 || row.GradeLevelId == paymentGradeLevelId)
                .Where(row => !string.IsNullOrWhiteSpace(row.SectionName))
                .ToList();
            var validMonthRows = paymentBatchId <= 0
                ? monthRows
                : monthRows.Where(row => BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId).ToList();
            if (paymentBatchId > 0 && validMonthRows.Count == 0)
            {
                validMonthRows = monthRows;
            }

            return validMonthRows
                .GroupBy(row => row.SectionName, StringComparer.OrdinalIgnoreCase)
                .Select(group => new MasterDataOptionResponse
                {
                    Id = FeeSectionPreviewOptions(monthlySections, paymentCampusId, paymentGradeLevelId)
                        .Select(option => (long?)option.Id)
                        .FirstOrDefault(id => string.Equals(FeeSectionLookup(monthlySections, id)?.Name, group.Key, StringComparison.OrdinalIgnoreCase))
                        ?? group.Min(row => row.SectionId),
                    Name = group.Key
                })
                .Where(option => option.Id > 0)
                .OrderBy(option => option.Name, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(option => option.Id)
                .ToList();
        }
    }
    /// <summary>
    /// Zero means no academic year is chosen; every loader that needs a year returns early in that
    /// case.
    /// </summary>
    private long monthlyAcademicYearId;
    /// <summary>
    /// For campus, grade and section, zero means no filter, and BuildBillingEnrollmentQuery leaves
    /// the matching query parameter out.
    /// </summary>
    private long monthlyCampusId;
    private long monthlyGradeLevelId;
    private long monthlySectionId;
    /// <summary>
    /// Holds the month as text formatted with the current culture; billing later parses it with the
    /// invariant culture against the yyyy-MM, MMM-yyyy and MMMM yyyy formats.
    /// </summary>
    private string monthlyInvoiceMonth = DateTime.Today.ToString("MMM-yyyy");
    private DateTime monthlyInvoiceDate = DateTime.Today;
    /// <summary>
    /// The default due date is ten days after today's invoice date.
    /// </summary>
    private DateTime monthlyDueDate = DateTime.Today.AddDays(10);
    /// <summary>
    /// A null route sends no RouteId in the billing requests.
    /// </summary>
    private long? monthlyRouteId;
    private bool monthlyIncludeTransportFeeHeads;
    private bool showBillingEditor;
    private bool showReceiveEditor;
    private bool showDefaulterEditor;
    private bool showReconEditor;
    private MonthlyBillingResponse? lastMonthlyRun;
    private int gridPageSize = 10;
    /// <summary>
    /// Holds "auto" or "manual". Manual mode needs targetInvoiceId in RunQuickReceiveAsync, and
    /// only manual mode sends TargetInvoiceId to the server.
    /// </summary>
    private string receiveEntryMode = "auto";
    private string invoiceGridFilter = "";
    private string batchGridFilter = "";
    private string reconciliationGridFilter = "";
    private string defaulterGridFilter = "";
    /// <summary>
    /// These payment filter ids follow the same rule as the billing ones: zero or less means the
    /// filter is not applied.
    /// </summary>
    private long paymentBatchId;
    private long paymentCampusId;
    private long paymentGradeLevelId;
    private long paymentSectionId;
    private string monthlyBillingStatus = "";
    private string monthlyCollectionStatus = "";
    private FeeQuickReceiveResponse? lastQuickReceive;
    private string defaulterStatus = "";
    /// <summary>
    /// Holds a data URI built from the CSV response. LoadDefaultersAsync clears it at the start of
    /// every load, so an earlier file is not offered for a new filter.
    /// </summary>
    private string defaulterCsvHref = "";
    private string defaulterCsvFileName = "";
    private string cashierStatus = "";
    private string badDebtStatus = "";
    private string quickReceiveStatus = "";
    private long defaulterCampusId;
    private long defaulterGradeLevelId;
    private long defaulterSectionId;
    private string defaulterSearch = "";
    /// <summary>
    /// Sent as MinimumOutstanding, so by default only students owing at least 1 are listed.
    /// </summary>
    private decimal defaulterMinOutstanding = 1;
    private int defaulterTake = 100;
    /// <summary>
    /// When this is false, ReminderBeforeDate is sent as null and reminderBeforeDate is ignored.
    /// </summary>
    private bool filterReminderByDate;
    private DateTime reminderBeforeDate = DateTime.Today.AddDays(30);
    /// <summary>
    /// By default the cashier summary covers the thirty days up to and including today.
    /// </summary>
    private DateTime cashierFromDate = DateTime.Today.AddDays(-30);
    private DateTime cashierToDate = DateTime.Today;
    private long cashierCampusId;
    /// <summary>
    /// An empty or blank payment mode is sent as null, so the request does not filter by mode.
    /// </summary>
    private string cashierPaymentMode = "";
    private bool isLoadingDefaulters;
    private bool isRunningQuickReceive;
    private bool isLoadingMonthlyCollections;
    /// <summary>
    /// Null means no detail is selected. The Show…Detail methods fill it and CloseFeeDetail clears
    /// it.
    /// </summary>
    private List<DetailField>? selectedFeeDetails;

    private long quickReceiveStudentId;
    private long? quickReceiveParentId;
    private long? targetInvoiceId;
    private string targetInvoiceNumber = "";
    private string quickReceivePaymentMode = "Cash";
    private decimal quickReceiveAmount;
    private string quickReceiveReference = "";
    private string quickReceiveNotes = "";
    private DateTime quickReceivePaidOn = DateTime.Now;
    /// <summary>
    /// This default and the limit of 12 invoices below are sent with every quick receive;
    /// OpenMonthlyFilteredInvoice resets both to these values.
    /// </summary>
    private bool quickReceiveAllocateOldestFirst = true;
    private int quickReceiveMaxInvoices = 12;

    /// <summary>
    /// Builds the grid footer by hand. It shows "Showing N of N entries", disabled previous and
    /// next buttons, and one active page button. The sequence numbers are constant literals so that
    /// Blazor's diffing can match elements across renders, and each must stay unique within this
    /// fragment.
    /// </summary>
    private RenderFragment GridPager(int totalRecords)
    {
        // The page number is worked out once, when the fragment is created, from
        // GetSinglePageGridState with the total and a page index of 0.
        var page = GetSinglePageGridState(totalRecords, 0).Page;
        return __builder =>
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "data-grid-footer");
            __builder.OpenElement(2, "span");
            __builder.AddContent(3, "Showing ");
            __builder.AddContent(4, totalRecords);
            __builder.AddContent(5, " of ");
            __builder.AddContent(6, totalRecords);
            __builder.AddContent(7, " entries");
            __builder.CloseElement();
            __builder.OpenElement(8, "nav");
            __builder.AddAttribute(9, "class", "data-grid-pagination");
            // The aria-label gives screen readers a name for the pagination area.
            __builder.AddAttribute(10, "aria-label", "Payments grid pagination");
            __builder.OpenElement(11, "button");
            __builder.AddAttribute(12, "type", "button");
            __builder.AddAttribute(13, "class", "data-grid-page-btn data-grid-nav-btn");
            // Both navigation buttons are always rendered disabled, and only the middle button
            // shows the page number.
            __builder.AddAttribute(14, "disabled", true);
            __builder.OpenElement(15, "i");
            __builder.AddAttribute(16, "class", "bi bi-chevron-left");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(17, "button");
            __builder.AddAttribute(18, "type", "button");
            __builder.AddAttribute(19, "class", "data-grid-page-btn active");
            __builder.AddContent(20, page);
            __builder.CloseElement();
            __builder.OpenElement(21, "button");
            __builder.AddAttribute(22, "type", "button");
            __builder.AddAttribute(23, "class", "data-grid-page-btn data-grid-nav-btn");
            __builder.AddAttribute(24, "disabled", true);
            __builder.OpenElement(25, "i");
            __builder.AddAttribute(26, "class", "bi bi-chevron-right");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        };
    }

    private void ResetGridPage()
    {
    }

    /// <summary>
    /// Startup runs in this order: receive mode, academic years, the first year's campuses, grades
    /// and sections, reset filters, choice of workflow, saved preferences, and finally the
    /// collection rows when receive is active.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Users who have the receive workflow start in auto allocation mode; everyone else starts
        // in manual mode.
        receiveEntryMode = Auth.HasWorkflow("receive") ? "auto" : "manual";
        academicYearOptions = await LookupCache.GetAcademicYearOptionsAsync(Http);
        // The first year in the list becomes the selection. An empty list gives 0, and the three
        // fetches below then skip the network and use empty lists.
        monthlyAcademicYearId = academicYearOptions.FirstOrDefault()?.Id ?? 0;
        campusOptions = monthlyAcademicYearId > 0
            ? await FetchOptionsAsync($"{FeesEndpoints.Base}/campuses?academicYearId={monthlyAcademicYearId}")
            : [];
        // A null JSON body becomes an empty list, so the option builders never see null.
        monthlyGrades = monthlyAcademicYearId > 0
            ? await Http.GetFromJsonAsync<List<GradeLevelOptionResponse>>($"{FeesEndpoints.Base}/grades?academicYearId={monthlyAcademicYearId}") ?? []
            : [];
        monthlySections = monthlyAcademicYearId > 0
            ? await Http.GetFromJsonAsync<List<SectionOptionResponse>>($"{FeesEndpoints.Base}/sections?academicYearId={monthlyAcademicYearId}") ?? []
            : [];
        monthlyCampusId = 0;
        // Reconciliation uses the same campus list until LoadReconciliationGridsAsync fetches it
        // again.
        reconciliationCampusOptions = campusOptions;
        defaulterCampusId = 0;
        // The workflow is chosen before preferences load, so the receive check below sees the
        // result of both.
        SelectAllowedWorkflow(selectFirstAvailable: true);
        await LoadFeePreferencesAsync();
        if (activeWorkflow == "receive")
        {
            await LoadMonthlyCollectionsAsync();
        }
        // This check must follow the collection load, because NeedsFeeStructureSetup reads
        // monthlyCollectionStatus, which that load may set.
        if (activeWorkflow == "receive" && NeedsFeeStructureSetup)
        {
            monthlyCollectionStatus = FeeStructureSetupMessage;
        }
    }

    /// <summary>
    /// Fetches campuses, grades and sections again for the current year and changes nothing when no
    /// year is set. There is no try block here, so HTTP failures reach the caller.
    /// </summary>
    private async Task LoadMonthlyAccessGridsAsync()
    {
        if (monthlyAcademicYearId <= 0)
        {
            return;
        }

        campusOptions = await FetchOptionsAsync($"{FeesEndpoints.Base}/campuses?academicYearId={monthlyAcademicYearId}");
        monthlyGrades = await Http.GetFromJsonAsync<List<GradeLevelOptionResponse>>($"{FeesEndpoints.Base}/grades?academicYearId={monthlyAcademicYearId}") ?? [];
        monthlySections = await Http.GetFromJsonAsync<List<SectionOptionResponse>>($"{FeesEndpoints.Base}/sections?academicYearId={monthlyAcademicYearId}") ?? [];
    }

    /// <summary>
    /// After the refresh, any selected id missing from the new options is cleared. The order is
    /// campus, then grade, then section, because grade options depend on the campus and section
    /// options on both. If campus 5 disappears, it becomes 0 and grades are then checked against
    /// the list for campus 0.
    /// </summary>
    private async Task LoadBillingAccessGridsAsync()
    {
        await LoadMonthlyAccessGridsAsync();
        if (monthlyCampusId > 0 && !MonthlyCampusOptions.Any(option => option.Id == monthlyCampusId))
        {
            monthlyCampusId = 0;
        }
        if (monthlyGradeLevelId > 0 && !MonthlyGradeOptions.Any(option => option.Id == monthlyGradeLevelId))
        {
            monthlyGradeLevelId = 0;
        }
        if (monthlySectionId > 0 && !MonthlySectionOptions.Any(option => option.Id == monthlySectionId))
        {
            monthlySectionId = 0;
        }
    }

    /// <summary>
    /// The workflow is set first so that loaders which test activeWorkflow, such as
    /// LoadMonthlyCollectionsAsync, see the new value.
    /// </summary>
    private async Task SelectWorkflowAsync(string workflow)
    {
        activeWorkflow = workflow;
        if (workflow == "billing")
        {
            await LoadBillingEnrollmentOptionsAsync();
            // The preview is started without waiting, so the method returns once the enrollment
            // options are loaded.
            _ = LoadBillingPreviewAsync();
        }
        else if (workflow == "receive")
        {
            await LoadMonthlyAccessGridsAsync();
            await LoadMonthlyCollectionsAsync();
        }
        else if (workflow == "defaulters")
        {
            // The defaulters and reconciliation workflows only refresh the reconciliation campus
            // list here; defaulter rows load through LoadDefaultersAsync.
            await LoadReconciliationGridsAsync();
        }
        else if (workflow == "reconciliation")
        {
            await LoadReconciliationGridsAsync();
        }
    }

    /// <summary>
    /// Keeps the current workflow when it is allowed. Otherwise it moves to the first allowed
    /// workflow, but only when selectFirstAvailable is set; with no allowed workflows,
    /// activeWorkflow stays as it is.
    /// </summary>
    private void SelectAllowedWorkflow(bool selectFirstAvailable)
    {
        if (AllowedWorkflows.Contains(activeWorkflow))
        {
            return;
        }

        // FirstOrDefault gives null on an empty list, and the property pattern then fails, so
        // nothing is assigned.
        if (selectFirstAvailable && AllowedWorkflows.FirstOrDefault() is { } first)
        {
            activeWorkflow = first;
        }
    }

    /// <summary>
    /// The option lists are refreshed even when receive is not active; only the row fetch depends
    /// on the workflow.
    /// </summary>
    private async Task LoadMonthlyCollectionsAsync()
    {
        await LoadMonthlyAccessGridsAsync();
        if (activeWorkflow != "receive")
        {
            return;
        }

        isLoadingMonthlyCollections = true;
        monthlyCollectionStatus = "";
        try
        {
            // Fetches at most 500 rows. If the fetch fails, the earlier rows stay in place and the
            // exception message is shown as the status.
            monthlyCollections = await Http.GetFromJsonAsync<List<PaymentCollectionGridRowResponse>>($"{FeesEndpoints.Base}/monthly-collections?take=500") ?? [];
        }
        catch (Exception ex)
        {
            monthlyCollectionStatus = ex.Message;
        }
        finally
        {
            isLoadingMonthlyCollections = false;
        }
    }

    /// <summary>
    /// Posts the same filter twice, once for the rows and once for the CSV. Ids of zero or less are
    /// sent as null. If the CSV call fails after the rows load, the new rows stay, the link stays
    /// empty and the status shows the error.
    /// </summary>
    private async Task LoadDefaultersAsync()
    {
        isLoadingDefaulters = true;
        defaulterStatus = "";
        defaulterCsvHref = "";
        defaulterCsvFileName = "";
        try
        {
            var response = await Http.PostAsJsonAsync($"{FeesEndpoints.Base}/defaulters", new FeeStudentDueSummaryRequest
            {
                CampusId = defaulterCampusId > 0 ? defaulterCampusId : null,
                GradeLevelId = defaulterGradeLevelId > 0 ? defaulterGradeLevelId : null,
                SectionId = defaulterSectionId > 0 ? defaulterSectionId : null,
                Search = defaulterSearch,
                MinimumOutstanding = defaulterMinOutstanding,
                ReminderBeforeDate = filterReminderByDate ? DateOnly.FromDateTime(reminderBeforeDate) : null,
                Take = defaulterTake
            });
            // EnsureSuccessStatusCode throws on a non-success code, and the catch below turns that
            // into the status text.
            response.EnsureSuccessStatusCode();
            defaulterRows = await response.Content.ReadFromJsonAsync<List<FeeStudentDueSummaryResponse>>() ?? [];
            var csv = await Http.PostAsJsonAsync($"{FeesEndpoints.Base}/defaulters/csv", new FeeStudentDueSummaryRequest
            {
                CampusId = defaulterCampusId > 0 ? defaulterCampusId : null,
                GradeLevelId = defaulterGradeLevelId > 0 ? defaulterGradeLevelId : null,
                SectionId = defaulterSectionId > 0 ? defaulterSectionId : null,
                Search = defaulterSearch,
                MinimumOutstanding = defaulterMinOutstanding,
                ReminderBeforeDate = filterReminderByDate ? DateOnly.FromDateTime(reminderBeforeDate) : null,
                Take = defaulterTake
            });
            csv.EnsureSuccessStatusCode();
            var stamp = DateTimeOffset.UtcNow.Offset == TimeSpan.Zero
                ? DateTimeOffset.UtcNow.ToString("yyyyMMdd")
                : DateTimeOffset.Now.ToString("yyyyMMdd");
            // The download name is fee_defaulters_ followed by the yyyyMMdd stamp.
            defaulterCsvFileName = $"fee_defaulters_{stamp}.csv";
            // The CSV response and file name go to HtmlDownload.CreateTextDataUriAsync, and its
            // result becomes the link target.
            defaulterCsvHref = await HtmlDownload.CreateTextDataUriAsync(csv, defaulterCsvFileName);
            ResetGridPage();
            defaulterStatus = $"{defaulterRows.Count} student(s) loaded.";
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

    /// <summary>
    /// Refreshes only the reconciliation campus list, and keeps the old list when no academic year
    /// is selected.
    /// </summary>
    private async Task LoadReconciliationGridsAsync()
    {
        if (monthlyAcademicYearId <= 0)
        {
            return;
        }

        reconciliationCampusOptions = await FetchOptionsAsync($"{FeesEndpoints.Base}/campuses?academicYearId={monthlyAcademicYearId}");
    }

    private async Task LoadCashierSummaryAsync()
    {
        isLoadingCashierSummary = true;
        cashierStatus = "";
        try
        {
            // The campus refresh runs inside the try, so its failure also ends up in
            // cashierStatus.
            await LoadReconciliationGridsAsync();
            var response = await Http.PostAsJsonAsync($"{FeesEndpoints.Base}/cashier-summary", new FeeCashierSummaryRequest
            {
                FromDate = DateOnly.FromDateTime(cashierFromDate),
                ToDate = DateOnly.FromDateTime(cashierToDate),
                CampusId = cashierCampusId > 0 ? cashierCampusId : null,
                PaymentMode = string.IsNullOrWhiteSpace(cashierPaymentMode) ? null : cashierPaymentMode
            });
            response.EnsureSuccessStatusCode();
            cashierSummary = await response.Content.ReadFromJsonAsync<FeeCashierSummaryResponse>();
            ResetGridPage();
            // A null response body gives a count of 0 in the status.
            cashierStatus = $"{cashierSummary?.ReceiptCount ?? 0} receipt(s) loaded.";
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
    /// Runs the billing selection cascade after a campus change, and every branch ends by reloading
    /// the preview. A campus of zero or less clears grade and section. Otherwise the campus is
    /// normalized, an invalid grade becomes the first grade option, and an invalid section becomes
    /// 0, meaning all sections.
    /// </summary>
    private async Task MonthlyCampusChanged()
    {
        if (monthlyCampusId <= 0)
        {
            monthlyGradeLevelId = 0;
            monthlySectionId = 0;
            await LoadBillingPreviewAsync();
            return;
        }

        // The campus id becomes the first id that FeeCampusPreviewOptions returns for it, or 0
        // when it returns none; 0 then clears grade and section below.
        monthlyCampusId = FeeCampusPreviewOptions(monthlyCampuses, monthlyCampusId).Select(option => (long?)option.Id).FirstOrDefault() ?? 0;
        if (monthlyCampusId <= 0)
        {
            monthlyGradeLevelId = 0;
            monthlySectionId = 0;
            await LoadBillingPreviewAsync();
            return;
        }

        if (monthlyGradeLevelId <= 0 || !MonthlyGradeOptions.Any(option => option.Id == monthlyGradeLevelId))
        {
            // Unlike the section, an invalid grade is replaced by the first available grade rather
            // than cleared.
            monthlyGradeLevelId = MonthlyGradeOptions.FirstOrDefault()?.Id ?? 0;
        }

        if (monthlyGradeLevelId <= 0)
        {
            monthlySectionId = 0;
            await LoadBillingPreviewAsync();
            return;
        }

        if (monthlySectionId <= 0 || !MonthlySectionOptions.Any(option => option.Id == monthlySectionId))
        {
            monthlySectionId = 0;
        }
        await LoadBillingPreviewAsync();
    }

    /// <summary>
    /// The section is reset because section options depend on the grade, so an old section id may
    /// not belong to the new grade.
    /// </summary>
    private async Task MonthlyGradeChanged()
    {
        monthlySectionId = 0;
        await LoadBillingPreviewAsync();
    }

    /// <summary>
    /// First makes sure the batch has rows at the new campus. A grade missing from the campus's
    /// grade options clears both grade and section; a valid grade keeps the section only if it is
    /// still offered.
    /// </summary>
    private async void PaymentCampusChanged()
    {
        await EnsurePaymentBatchWithDataAsync();
        if (paymentGradeLevelId <= 0 || !PaymentGradeOptions.Any(option => option.Id == paymentGradeLevelId))
        {
            paymentGradeLevelId = 0;
            paymentSectionId = 0;
            ResetGridPage();
            return;
        }

        if (paymentSectionId <= 0 || !PaymentSectionOptions.Any(option => option.Id == paymentSectionId))
        {
            paymentSectionId = 0;
        }

        ResetGridPage();
    }

    /// <summary>
    /// Makes sure the batch still fits, then always clears the section, since sections are listed
    /// per grade.
    /// </summary>
    private async void PaymentGradeChanged()
    {
        await EnsurePaymentBatchWithDataAsync();
        paymentSectionId = 0;
        ResetGridPage();
    }

    /// <summary>
    /// After a batch change, the campus, grade and section are brought in line with the batch's
    /// campus name. Then EnsurePaymentFilterSelectionsAsync settles whatever is left.
    /// </summary>
    private async void PaymentBatchChanged()
    {
        var batch = FeeLookup(fillFeeCollectionBatches, paymentBatchId);
        // The campus is replaced only when the batch is found and either no campus is selected or
        // some row from stillFee.BillingCampusId has a campus name different from the batch's
        // campus.
        if (batch is { } currentBatch &&
            (paymentCampusId <= 0 || stillFee.BillingCampusId(monthlyCollections, BillingCampusOptionValue(paymentCampusId))
                .Any(row => FeeCampusLookup(stillFee, fillFeeCollectionCampuses, row.CampusId)?.Name.Equals(currentBatch.CampusName, StringComparison.OrdinalIgnoreCase) != true)))
        {
            var campuses = stillFee.BillingCampusId(monthlyCollections, BillingCampusOptionValue(paymentCampusId));
            if (campuses.Count > 0)
            {
                // The new campus is the id FeeCampusLookup gives for the first row, when that
                // lookup yields a named campus; otherwise the first FeeCampusPreviewOptions id is
                // used, or 0.
                paymentCampusId = FeeCampusLookup(stillFee, fillFeeCollectionCampuses, campuses[0].CampusId)?.Name is { } name
                    ? FeeCampusLookup(stillFee, fillFeeCollectionCampuses, campuses[0].CampusId)?.Id ?? 0
                    : 0;
                if (paymentCampusId <= 0)
                {
                    paymentCampusId = FeeCampusPreviewOptions(fillFeeCollectionCampuses, campuses[0].CampusId).Select(option => (long?)option.Id).FirstOrDefault() ?? 0;
                }
            }
        }

        // A grade whose CampusName differs, ignoring case, from the batch's campus is cleared;
        // with no batch found, the grade is kept.
        if (paymentGradeLevelId > 0 && fillFeeCollectionGradeLevels.Any(option => option.Id == paymentGradeLevelId))
        {
            var grade = fillFeeCollectionGradeLevels.First(option => option.Id == paymentGradeLevelId);
            if (batch is not null && !grade.CampusName.Equals(batch.CampusName, StringComparison.OrdinalIgnoreCase))
            {
                paymentGradeLevelId = 0;
            }
        }

        // A section is kept only while a grade is selected and the section's GradeLevelId equals
        // that grade.
        if (paymentSectionId > 0 && fillFeeCollectionSections.Any(option => option.Id == paymentSectionId))
        {
            var section = fillFeeCollectionSections.First(option => option.Id == paymentSectionId);
            if (paymentGradeLevelId <= 0 || paymentGradeLevelId != section.GradeLevelId)
            {
                paymentSectionId = 0;
            }
        }

        await EnsurePaymentFilterSelectionsAsync();
    }

    /// <summary>
    /// The batch is kept when it is set and either no campus is chosen or some row matches both the
    /// campus and the batch. Otherwise, with no campus, the first batch option is taken; with a
    /// campus, the first option that has a row at that campus, or 0. BillingBatchFilterValue maps a
    /// row's batch text to the id compared here.
    /// </summary>
    private async Task EnsurePaymentBatchWithDataAsync()
    {
        if (paymentBatchId > 0 &&
            (paymentCampusId <= 0 || monthlyCollections.Any(row =>
                row.CampusId == paymentCampusId &&
                BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId)))
        {
            return;
        }

        if (paymentCampusId <= 0)
        {
            paymentBatchId = PaymentBatchOptions.FirstOrDefault()?.Id ?? 0;
            return;
        }

        paymentBatchId = PaymentBatchOptions
            .FirstOrDefault(option => monthlyCollections.Any(row =>
                row.CampusId == paymentCampusId &&
                BillingBatchFilterValue(row.BatchOptionValue) == option.Id))?.Id ?? 0;
    }

    /// <summary>
    /// With neither campus nor batch set, the first campus option is taken. A set campus is kept
    /// when it is among the options, matches the batch's campus name when a batch is found, and has
    /// rows for the batch after lovFilters.Filter applies the section.
    /// </summary>
    private async Task EnsurePaymentCampusWithDataAsync()
    {
        if (paymentCampusId <= 0 && paymentBatchId <= 0)
        {
            paymentCampusId = PaymentCampusOptions.FirstOrDefault()?.Id ?? 0;
            return;
        }

        if (paymentCampusId > 0)
        {
            var selectedBatch = fillFeeCollectionBatches.FirstOrDefault(batch => batch.Id == paymentBatchId);
            var validCampus = PaymentCampusOptions.Any(option =>
                option.Id == paymentCampusId &&
                (selectedBatch is null || option.Name.Equals(selectedBatch.CampusName, StringComparison.OrdinalIgnoreCase)));
            if (validCampus
                && lovFilters.Filter(
                    stillFee.BillingCampusId(monthlyCollections, BillingCampusOptionValue(paymentCampusId)),
                    paymentSectionId,
                    row => row.SectionId)
                    .Any(row => paymentBatchId <= 0 || BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId))
            {
                return;
            }
        }

        // Two candidates are worked out: a campus with the same name as the current one, and a
        // campus with the same name as the selected batch's campus.
        var selectedBatchForCampus = fillFeeCollectionBatches.FirstOrDefault(batch => batch.Id == paymentBatchId);
        var preferredCampus = FeeCampusLookup(stillFee, fillFeeCollectionCampuses, paymentCampusId)?.Name is { } name
            ? fillFeeCollectionCampuses.FirstOrDefault(option => option.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            : null;
        var preferredBatchCampus = selectedBatchForCampus is null
            ? null
            : fillFeeCollectionCampuses.FirstOrDefault(option => option.Name.Equals(selectedBatchForCampus.CampusName, StringComparison.OrdinalIgnoreCase));
        // With no batch, the campus with the current campus's name is used, then a name match
        // found by lookup, then the first campus option, then 0. With a batch, the campus named
        // after the batch's campus is used; otherwise lovFilters.OptionValue picks one from the
        // batch's rows and the section.
        paymentCampusId = paymentBatchId <= 0
            ? preferredCampus is null
                ? fillFeeCollectionCampuses.FirstOrDefault(option =>
                FeeCampusLookup(stillFee, fillFeeCollectionCampuses, paymentCampusId)?.Name is { } nameValue
                && FeeCampusLookup(stillFee, fillFeeCollectionCampuses, option.Id)?.Name.Equals(nameValue, StringComparison.OrdinalIgnoreCase) == true)
                    ?.Id ?? PaymentCampusOptions.FirstOrDefault()?.Id ?? 0
                : preferredCampus.Id
            : preferredBatchCampus is not null
                ? preferredBatchCampus.Id
            : lovFilters.OptionValue(
                stillFee.BillingCampusId(monthlyCollections, BillingCampusOptionValue(paymentCampusId))
                    .Where(row => paymentBatchId <= 0 || BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId),
                paymentSectionId,
                row => row.SectionId,
                row => FeeCampusLookup(stillFee, fillFeeCollectionCampuses, row.CampusId)?.Id ?? 0);
        // The campus may have changed, so the batch is checked again against it.
        await EnsurePaymentBatchWithDataAsync();
    }

    /// <summary>
    /// Settles the selections in dependency order: campus (and the batch with it) first, then
    /// grade, then section. Returning after a valid grade leaves the section as it is.
    /// </summary>
    private async Task EnsurePaymentFilterSelectionsAsync()
    {
        await EnsurePaymentCampusWithDataAsync();

        if (paymentGradeLevelId > 0)
        {
            var selectedBatch = fillFeeCollectionBatches.FirstOrDefault(batch => batch.Id == paymentBatchId);
            // A grade counts as valid when it is offered and, if a batch is found, some campus row
            // has both that grade name and the batch's campus name.
            var validGrade = PaymentGradeOptions.Any(option =>
                option.Id == paymentGradeLevelId &&
                (selectedBatch is null ||
                 stillFee.BillingCampusId(monthlyCollections, BillingCampusOptionValue(paymentCampusId))
                     .Any(row => FeeGradeLookup(stillFee, fillFeeCollectionGradeLevels, row.GradeLevelId)?.Name.Equals(option.Name, StringComparison.OrdinalIgnoreCase) == true &&
                                 FeeCampusLookup(stillFee, fillFeeCollectionCampuses, row.CampusId)?.Name.Equals(selectedBatch.CampusName, StringComparison.OrdinalIgnoreCase) == true)));
            if (validGrade
                && lovFilters.Filter(
                    stillFee.BillingCampusId(monthlyCollections, BillingCampusOptionValue(paymentCampusId))
                        .Where(row => paymentCampusId <= 0 || row.CampusId == paymentCampusId),
                    paymentSectionId,
                    row => row.SectionId)
                    .Any(row => paymentBatchId <= 0 || BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId))
            {
                return;
            }
        }

        // Candidate grade rows are restricted to the selected campus and batch before
        // stillFee.BillingGradeLevelId and lovFilters.OptionValue choose the grade.
        var gradeRows = stillFee.BillingGradeLevelId(
            monthlyCollections.Where(row => paymentCampusId <= 0 || row.CampusId == paymentCampusId)
                .Where(row => paymentBatchId <= 0 || BillingBatchFilterValue(row.BatchOptionValue) == paymentBatchId),
            paymentGradeLevelId);
        paymentGradeLevelId = lovFilters.OptionValue(
            gradeRows,
            paymentSectionId,
            row => row.SectionId,
            row => row.GradeLevelId);

        // A section of zero or less means all sections, so nothing more needs checking.
        if (paymentSectionId <= 0)
        {
            return;
        }

        // The section stays when it is offered and some campus row carries a section of the same
        // name.
        var validSection = PaymentSectionOptions.Any(option =>
            option.Id == paymentSectionId &&
            stillFee.BillingCampusId(monthlyCollections, BillingCampusOptionValue(paymentCampusId))
                .Any(row => FeeSectionLookup(stillFee, fillFeeCollectionSections, row.SectionId)?.Name.Equals(option.Name, StringComparison.OrdinalIgnoreCase) == true));
        if (validSection)
        {
            return;
        }

        // Otherwise the section is chosen by lovFilters.OptionValue from the campus rows narrowed
        // to the settled grade.
        paymentSectionId = lovFilters.OptionValue(
            lovFilters.Filter(
                monthlyCollections.Where(row => paymentCampusId <= 0 || row.CampusId == paymentCampusId),
                paymentGradeLevelId,
                row => row.GradeLevelId),
            paymentSectionId,
            row => row.SectionId);
    }

    /// <summary>
    /// Clears the target invoice, parent and amount so that nothing picked for the previous student
    /// is paid against the new one.
    /// </summary>
    private async void QuickReceiveStudentChanged()
    {
        targetInvoiceId = null;
        targetInvoiceNumber = "";
        quickReceiveParentId = null;
        quickReceiveAmount = 0;
        // In auto mode the status is cleared only when the student has a row among the loaded
        // collections.
        if (receiveEntryMode == "auto" && quickReceiveStudentId > 0)
        {
            var row = monthlyCollections.FirstOrDefault(item => item.StudentId == quickReceiveStudentId);
            if (row is not null)
            {
                monthlyCollectionStatus = "";
            }
        }

        await LoadParentsForSelectedStudentAsync();
        // Payments load only when a student is selected; guardians are reloaded either way, and
        // that clears them when no student is set.
        if (quickReceiveStudentId > 0)
        {
            await LoadMonthlyPaymentsAsync();
        }
    }

    /// <summary>
    /// Fills the receive form from a grid row and opens the editor. The guardian and payment loads
    /// start without waiting, so the method returns before they finish.
    /// </summary>
    private void OpenMonthlyFilteredInvoice(FeeInvoiceGridRowResponse? filterRow)
    {
        if (filterRow is null)
        {
            return;
        }

        targetInvoiceId = filterRow.Id > 0 ? filterRow.Id : null;
        quickReceiveStudentId = filterRow.StudentId;
        quickReceiveParentId = null;
        quickReceivePaymentMode = "Cash";
        // The amount is the outstanding balance when it is positive and the total otherwise: total
        // 5000 with outstanding 0 gives 5000, while outstanding 1200 gives 1200.
        quickReceiveAmount = filterRow.OutstandingAmount > 0
            ? filterRow.OutstandingAmount
            : filterRow.TotalAmount;
        targetInvoiceNumber = filterRow.InvoiceNumber;
        quickReceiveReference = "";
        quickReceiveNotes = "";
        quickReceivePaidOn = DateTime.Now;
        quickReceiveAllocateOldestFirst = true;
        // A row with a positive id is paid in manual mode against that invoice; a row without one
        // falls back to auto allocation.
        receiveEntryMode = targetInvoiceId is null ? "auto" : "manual";
        quickReceiveMaxInvoices = 12;
        monthlyCollectionStatus = "";
        showReceiveEditor = true;

        _ = LoadParentsForSelectedStudentAsync();
        _ = LoadMonthlyPaymentsAsync();
    }

    /// <summary>
    /// Returns to auto allocation and zeroes the amount, so a leftover invoice amount is not
    /// reused.
    /// </summary>
    private void ClearTargetInvoice()
    {
        targetInvoiceId = null;
        targetInvoiceNumber = "";
        receiveEntryMode = "auto";
        quickReceiveAmount = 0;
    }

    /// <summary>
    /// Acts on the first render only. When no user is signed in yet, it restores one from
    /// StudentSessionStore, applies the campus time zone when one is given, renders again, and
    /// loads the grids. When a user is already present, nothing is loaded here.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        await MarkFeeWorkspaceReadyAsync();

        if (!IsReady)
        {
            var user = await StudentSessionStore.LoadAsync();
            if (user is not null)
            {
                Auth.Set(user);
                if (!string.IsNullOrWhiteSpace(user.CampusTimeZoneId))
                {
                    TimeZoneStore.Set(user.CampusTimeZoneId);
                }
                // Rendering before the load lets the page show the signed-in state while the grids
                // are still loading.
                StateHasChanged();
                await LoadInitialFeeGridsAsync();
            }
        }
    }

    private async Task LoadInitialFeeGridsAsync()
    {
        if (!IsReady || !HasAccess)
        {
            return;
        }

        await LoadMonthlyCollectionsAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Billing selections are settled first. A missing year or an unparsable month gives a null
    /// preview. No enrolled students gives an empty response object, while any failure gives null.
    /// A parsed month without a day falls on the first of that month.
    /// </summary>
    private async Task LoadBillingPreviewAsync()
    {
        await EnsureBillingSelectionsAsync();

        if (monthlyAcademicYearId <= 0 || !DateOnly.TryParseExact(monthlyInvoiceMonth, ["yyyy-MM", "MMM-yyyy", "MMMM yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var invoiceMonth))
        {
            billingPreview = null;
            return;
        }

        isLoadingBillingPreview = true;
        try
        {
            var studentIds = await Http.GetFromJsonAsync<List<long>>(BuildBillingEnrollmentQuery());
            // An empty object rather than null marks a preview that ran and found no students.
            if (studentIds is null || studentIds.Count == 0)
            {
                billingPreview = new MonthlyBillingResponse();
                return;
            }

            var response = await Http.PostAsJsonAsync($"{FeesEndpoints.Base}/monthly-billing/preview", new MonthlyBillingRequest
            {
                AcademicYearId = monthlyAcademicYearId,
                StudentIds = studentIds,
                InvoiceMonth = invoiceMonth,
                InvoiceDate = DateOnly.FromDateTime(monthlyInvoiceDate),
                DueDate = DateOnly.FromDateTime(monthlyDueDate),
                RouteId = monthlyRouteId,
                IncludeTransportFeeHeads = monthlyIncludeTransportFeeHeads,
                InitializeSettlementBalance = false,
            });
            response.EnsureSuccessStatusCode();
            billingPreview = await response.Content.ReadFromJsonAsync<MonthlyBillingResponse>();
        }
        catch
        {
            billingPreview = null;
        }
        finally
        {
            isLoadingBillingPreview = false;
        }
    }

    /// <summary>
    /// The month is checked before any selection or network work. Students are fetched for the
    /// current filters, the run is posted with the acting user, and an optional transport recall
    /// runs after it. On success the preview and collections are reloaded.
    /// </summary>
    private async Task RunMonthlyBillingAsync()
    {
        if (academicYearOptions.Count == 0)
        {
            academicYearOptions = await LookupCache.GetAcademicYearOptionsAsync(Http);
        }

        if (!DateOnly.TryParseExact(monthlyInvoiceMonth, ["yyyy-MM", "MMM-yyyy", "MMMM yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var invoiceMonth))
        {
            monthlyBillingStatus = "Select a valid invoice month. Existing values are recognized when they look like MMM-yyyy or MMMM yyyy.";
            return;
        }

        await EnsureBillingSelectionsAsync();
        isRunningMonthlyBilling = true;
        monthlyBillingStatus = "";
        try
        {
            var studentIds = await Http.GetFromJsonAsync<List<long>>(BuildBillingEnrollmentQuery());
            // When no students are found, both the last run and the preview are cleared so that
            // neither shows results for other filters.
            if (studentIds is null || studentIds.Count == 0)
            {
                monthlyBillingStatus = "No enrolled students found for the selected filters. No invoices were generated.";
                lastMonthlyRun = null;
                billingPreview = null;
                return;
            }

            var response = await Http.PostAsJsonAsync($"{FeesEndpoints.Base}/monthly-billing/run", new MonthlyBillingRequest
            {
                AcademicYearId = monthlyAcademicYearId,
                StudentIds = studentIds,
                InvoiceMonth = invoiceMonth,
                InvoiceDate = DateOnly.FromDateTime(monthlyInvoiceDate),
                DueDate = DateOnly.FromDateTime(monthlyDueDate),
                RouteId = monthlyRouteId,
                IncludeTransportFeeHeads = monthlyIncludeTransportFeeHeads,
                ActorUserId = Auth.Current?.Id,
                InitializeSettlementBalance = false,
            });
            // The code does not call EnsureSuccessStatusCode here, because the error body is read
            // to build the message.
            if (!response.IsSuccessStatusCode)
            {
                monthlyBillingStatus = await MonthlyBillingSetupMessageAsync(response);
                lastMonthlyRun = null;
                return;
            }

            lastMonthlyRun = await response.Content.ReadFromJsonAsync<MonthlyBillingResponse>();
            var recallStatus = "";
            // The recall runs only when the billing response was parsed and transport heads were
            // included, and it uses the same students and month.
            if (lastMonthlyRun is not null && monthlyIncludeTransportFeeHeads)
            {
                var recallResponse = await Http.PostAsJsonAsync($"{FeesEndpoints.Base}/monthly-transport-recall/run", new MonthlyTransportRecallRequest
                {
                    AcademicYearId = monthlyAcademicYearId,
                    StudentIds = studentIds,
                    Month = invoiceMonth,
                    ActorUserId = Auth.Current?.Id,
                });
                if (!recallResponse.IsSuccessStatusCode)
                {
                    monthlyBillingStatus = await HttpError.GetMessageAsync(recallResponse, $"Billing invoices were generated, but the recovery invoice run failed ({(int)recallResponse.StatusCode}).");
                    // If the recall fails, the billing result is kept in lastMonthlyRun, but the
                    // reloads below are skipped.
                    return;
                }

                var recall = await recallResponse.Content.ReadFromJsonAsync<MonthlyTransportRecallResponse>();
                // The recall count is added to the status only when it is above zero.
                if ((recall?.InvoicesCreated ?? 0) > 0)
                {
                    recallStatus = $" Recovery invoices created: {recall!.InvoicesCreated}";
                }
            }
            // Builds a single-line summary, for example "Invoices created: 3 | Lines: 9 | Billed:
            // PKR 450.00 | Skipped enrollments: 0 | …" with the recall text placed after Billed.
            monthlyBillingStatus = lastMonthlyRun is null
                ? "Monthly billing finished without a response."
                : $"Invoices created: {lastMonthlyRun.InvoicesCreated} | Lines: {lastMonthlyRun.InvoiceLinesCreated} | Billed: {FormatMoney(lastMonthlyRun.TotalAmountBilled)}{recallStatus} | Skipped enrollments: {lastMonthlyRun.StudentsSkippedNoEnrollment} | Skipped existing: {lastMonthlyRun.StudentsSkippedExistingInvoice} | Skipped no fees: {lastMonthlyRun.StudentsSkippedNoBillableHeads}";
            // Reloading after the run shows the invoices just created in both the preview and the
            // collection grid.
            await LoadBillingPreviewAsync();
            await LoadMonthlyCollectionsAsync();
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
    /// Any of three server phrases, matched ignoring case anywhere in the body, becomes one setup
    /// message. Other bodies are returned as they are, and an empty body becomes a message with the
    /// status code, such as "Billing request failed (400).".
    /// </summary>
    private async Task<string> MonthlyBillingSetupMessageAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        if (body.Contains("No active fee heads are configured", StringComparison.OrdinalIgnoreCase) ||
            body.Contains("No billable fee heads were found", StringComparison.OrdinalIgnoreCase) ||
            body.Contains("No fee structures are configured", StringComparison.OrdinalIgnoreCase))
        {
            return "No fee structure is set for this class. Please set up the standard fee, individual-student fees, and installment schedule first.";
        }

        return string.IsNullOrWhiteSpace(body)
            ? $"Billing request failed ({(int)response.StatusCode})."
            : body;
    }

    /// <summary>
    /// Links to the fee structure page when any of the three statuses is recognized as a setup
    /// message, the same test NeedsFeeStructureSetup makes.
    /// </summary>
    private string? FeeSetupHref => ReadOnlySelectionMessages.IsFeeStructureSetupMessage(monthlyCollectionStatus) ||
        ReadOnlySelectionMessages.IsFeeStructureSetupMessage(monthlyBillingStatus) ||
        ReadOnlySelectionMessages.IsFeeStructureSetupMessage(quickReceiveStatus)
            ? "/fees/structure"
            : null;

    private bool NeedsFeeStructureSetup => ReadOnlySelectionMessages.IsFeeStructureSetupMessage(monthlyCollectionStatus) ||
                                           ReadOnlySelectionMessages.IsFeeStructureSetupMessage(monthlyBillingStatus) ||
                                           ReadOnlySelectionMessages.IsFeeStructureSetupMessage(quickReceiveStatus);

    /// <summary>
    /// Builds the enrollment query, adding only the positive filter ids. Year 3, campus 5 and no
    /// grade or section give "…/enrollments/student-ids?academicYearId=3&amp;campusId=5".
    /// </summary>
    private string BuildBillingEnrollmentQuery()
    {
        var query = $"{AcademicoEndpoints.Base}/enrollments/student-ids?academicYearId={monthlyAcademicYearId}";
        if (monthlyCampusId > 0)
        {
            query += $"&campusId={monthlyCampusId}";
        }

        if (monthlyGradeLevelId > 0)
        {
            query += $"&gradeLevelId={monthlyGradeLevelId}";
        }

        if (monthlySectionId > 0)
        {
            query += $"&sectionId={monthlySectionId}";
        }

        return query;
    }

    /// <summary>
    /// With no year, all three selections are cleared. Otherwise the lists are refreshed, and
    /// campus, grade and section are each chosen by matching the previous name, falling back to the
    /// first option and then to 0.
    /// </summary>
    private async Task LoadBillingEnrollmentOptionsAsync()
    {
        if (monthlyAcademicYearId <= 0)
        {
            monthlyCampusId = 0;
            monthlyGradeLevelId = 0;
            monthlySectionId = 0;
            return;
        }

        await LoadBillingAccessGridsAsync();
        // The names are read after LoadBillingAccessGridsAsync may have cleared ids; a cleared id
        // yields a null name, and the predicate then accepts the first option.
        var preferredCampusName = FeeLookup(monthlyCampuses, monthlyCampusId)?.Name;
        var preferredGradeName = FeeGradeLookup(monthlyGrades, monthlyGradeLevelId)?.Name;
        var preferredSectionName = FeeSectionLookup(monthlySections, monthlySectionId)?.Name;
        var campusOptions = FeeCampusPreviewOptions(monthlyCampuses, monthlyCampusId);
        monthlyCampusId = campusOptions
            .Select(option => (long?)option.Id)
            .FirstOrDefault(id => preferredCampusName is null || string.Equals(FeeLookup(monthlyCampuses, id)?.Name, preferredCampusName, StringComparison.OrdinalIgnoreCase))
            ?? campusOptions.Select(option => (long?)option.Id).FirstOrDefault()
            ?? 0;
        if (monthlyCampusId <= 0)
        {
            monthlyGradeLevelId = 0;
            monthlySectionId = 0;
            return;
        }
        // Read after monthlyCampusId is set, so the grade list is the new campus's list.
        var gradeOptions = MonthlyGradeOptions;
        monthlyGradeLevelId = gradeOptions
            .Select(option => (long?)option.Id)
            .FirstOrDefault(id => preferredGradeName is null || string.Equals(FeeGradeLookup(monthlyGrades, id)?.Name, preferredGradeName, StringComparison.OrdinalIgnoreCase))
            ?? gradeOptions.Select(option => (long?)option.Id).FirstOrDefault()
            ?? 0;
        if (monthlyGradeLevelId <= 0)
        {
            monthlySectionId = 0;
            return;
        }
        var sectionOptions = MonthlySectionOptions;
        monthlySectionId = sectionOptions
            .Select(option => (long?)option.Id)
            .FirstOrDefault(id => preferredSectionName is null || string.Equals(FeeSectionLookup(monthlySections, id)?.Name, preferredSectionName, StringComparison.OrdinalIgnoreCase))
            ?? sectionOptions.Select(option => (long?)option.Id).FirstOrDefault()
            ?? 0;
    }

    /// <summary>
    /// Guardians and parent are cleared first, so a failed load leaves no parent selected. The
    /// primary payer becomes the default, otherwise the first guardian. Errors go into
    /// monthlyCollectionStatus, not quickReceiveStatus.
    /// </summary>
    private async Task LoadParentsForSelectedStudentAsync()
    {
        quickReceiveGuardians = [];
        quickReceiveParentId = null;
        if (quickReceiveStudentId <= 0)
        {
            return;
        }

        try
        {
            quickReceiveGuardians = await Http.GetFromJsonAsync<List<ParentGuardianResponse>>(AcademicoEndpoints.Family.ParentsForStudent(quickReceiveStudentId)) ?? [];
            var defaultParent = quickReceiveGuardians.FirstOrDefault(parent => parent.IsPrimaryPayer)
                ?? quickReceiveGuardians.FirstOrDefault();
            // With no guardian, defaultParent is null, the lifted comparison is false, and the
            // parent id stays null.
            quickReceiveParentId = defaultParent?.ParentId > 0 ? defaultParent.ParentId : null;
        }
        catch (Exception ex)
        {
            monthlyCollectionStatus = $"Unable to load parents/guardians. {ex.Message}";
        }
    }

    /// <summary>
    /// Checks input in order: a student, an invoice in manual mode, then an amount above zero. On
    /// success it reloads payments and collections, closes the editor, and refreshes defaulters
    /// when that workflow is active.
    /// </summary>
    private async Task RunQuickReceiveAsync()
    {
        if (quickReceiveStudentId <= 0)
        {
            quickReceiveStatus = "Select a student.";
            return;
        }

        if (receiveEntryMode == "manual" && targetInvoiceId is null)
        {
            quickReceiveStatus = "Select an invoice from the monthly grid before receiving manually.";
            return;
        }

        if (quickReceiveAmount <= 0)
        {
            quickReceiveStatus = targetInvoiceId is null
                ? "Enter a payment amount greater than 0."
                : "Enter a payment amount for the selected invoice.";
            return;
        }

        isRunningQuickReceive = true;
        quickReceiveStatus = "";
        lastQuickReceive = null;
        try
        {
            // When no positive parent is set, guardians are reloaded so that the primary payer can
            // be filled in before the request.
            if (quickReceiveParentId is null or <= 0)
            {
                await LoadParentsForSelectedStudentAsync();
            }

            var payload = new FeeQuickReceiveRequest
            {
                StudentId = quickReceiveStudentId,
                ParentId = quickReceiveParentId,
                TargetInvoiceId = receiveEntryMode == "manual" ? targetInvoiceId : null,
                PaymentMode = quickReceivePaymentMode,
                Amount = quickReceiveAmount,
                ReferenceNumber = quickReceiveReference,
                Notes = quickReceiveNotes,
                PaidOn = quickReceivePaidOn,
                AllocateOldestFirst = quickReceiveAllocateOldestFirst,
                MaxInvoices = quickReceiveMaxInvoices,
                ActorUserId = Auth.Current?.Id
            };
            var response = await Http.PostAsJsonAsync($"{FeesEndpoints.Base}/payments/quick-receive", payload);
            if (!response.IsSuccessStatusCode)
            {
                quickReceiveStatus = await HttpError.GetMessageAsync(response, $"Receive Fee request failed ({(int)response.StatusCode}).");
                return;
            }

            lastQuickReceive = await response.Content.ReadFromJsonAsync<FeeQuickReceiveResponse>();
            // The success message is read from the same response through
            // HttpError.GetMessageAsync.
            quickReceiveStatus = await HttpError.GetMessageAsync(response);
            AudioCues.PlayFeeSaved();
            await LoadMonthlyPaymentsAsync();
            await LoadMonthlyCollectionsAsync();
            showReceiveEditor = false;
            if (activeWorkflow == "defaulters")
            {
                await LoadDefaultersAsync();
            }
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

    private void PrepareReceiveFee(FeeInvoiceGridRowResponse invoice)
    {
        OpenMonthlyFilteredInvoice(invoice);
    }

    /// <summary>
    /// Formats the amount with two decimals under the en-PK culture and adds the prefix, so 250.5
    /// becomes "PKR 250.50".
    /// </summary>
    private static string FormatMoney(decimal value) => "PKR " + value.ToString("N2", CultureInfo.GetCultureInfo("en-PK"));

    /// <summary>
    /// Fills the detail list in a fixed label order, with dates as yyyy-MM-dd and amounts through
    /// FormatMoney.
    /// </summary>
    private void ShowInvoiceDetail(FeeInvoiceGridRowResponse invoice)
    {
        selectedFeeDetails =
        [
            new("Invoice", invoice.InvoiceNumber),
            new("Student", invoice.StudentName),
            new("Student ID", invoice.AdmissionNumber),
            new("Campus", invoice.CampusName),
            new("Grade", invoice.GradeName),
            new("Section", invoice.SectionName),
            new("Month", invoice.InvoiceMonth),
            new("Invoice date", invoice.InvoiceDate.ToString("yyyy-MM-dd")),
            new("Due date", invoice.DueDate.ToString("yyyy-MM-dd")),
            new("Total", FormatMoney(invoice.TotalAmount)),
            new("Paid", FormatMoney(invoice.PaidAmount)),
            new("Outstanding", FormatMoney(invoice.OutstandingAmount)),
            new("Status", invoice.Status),
            new("Guardian", invoice.GuardianName),
            new("Guardian phone", invoice.GuardianPhone)
        ];
    }

    private void ShowDefaulterDetail(FeeStudentDueSummaryResponse defaulter)
    {
        selectedFeeDetails =
        [
            new("Student", defaulter.StudentName),
            new("Student ID", defaulter.AdmissionNumber),
            new("Campus", defaulter.CampusName),
            new("Grade", defaulter.GradeName),
            new("Section", defaulter.SectionName),
            new("Open invoices", defaulter.OpenInvoices.ToString("N0")),
            new("Invoiced", FormatMoney(defaulter.TotalInvoiced)),
            new("Paid", FormatMoney(defaulter.TotalPaid)),
            new("Outstanding", FormatMoney(defaulter.OutstandingAmount)),
            new("Oldest due", defaulter.OldestDueDate is null ? "-" : defaulter.OldestDueDate.Value.ToString("yyyy-MM-dd")),
            new("Parent", defaulter.ParentName),
            new("Primary phone", defaulter.GuardianPhone),
            new("Other phone", defaulter.GuardianOtherPhone)
        ];
    }

    private void CloseFeeDetail()
    {
        selectedFeeDetails = null;
    }

    private void CloseBillingEditor()
    {
        showBillingEditor = false;
    }

    private void CloseReceiveEditor()
    {
        showReceiveEditor = false;
    }

    /// <summary>
    /// One label and value pair in the detail list that the Show…Detail methods fill.
    /// </summary>
    private sealed record DetailField(string Label, string Value);
}
