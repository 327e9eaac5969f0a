/*
 * Declares the view state of the fees entry page component, including which editors are open, grid
 * filter text, and the campus, grade and section ids chosen for the payment, monthly billing,
 * defaulter and cashier views. It also holds busy flags, status messages and the last responses
 * received.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Pages;

public partial class FeesEntry : ComponentBase, IDisposable
{
    private bool initialized;
    private bool showBillingEditor;
    private bool showReceiveEditor;
    private string invoiceGridFilter = string.Empty;
    /// <summary>
    /// These ids are plain longs that start at zero, while the nullable ids further down start as
    /// null and so can tell "nothing chosen" apart from an id of zero.
    /// </summary>
    private long paymentBatchId;
    private long paymentCampusId;
    private long paymentGradeLevelId;
    private long paymentSectionId;
    private string batchGridFilter = string.Empty;
    private string defaulterGridFilter = string.Empty;
    /// <summary>
    /// Starts with one placeholder entry instead of an empty list, so the details panel has a row
    /// to show before any fee is selected.
    /// </summary>
    private IReadOnlyList<DetailField> selectedFeeDetails = new[] { new DetailField("Status", "Statewise data pending") };
    private long monthlyAcademicYearId;
    private long monthlyCampusId;
    private long monthlyGradeLevelId;
    private long monthlySectionId;
    /// <summary>
    /// Nullable, unlike the other monthly ids, so it can hold no route at all, which a
    /// zero-defaulted id cannot express.
    /// </summary>
    private long? monthlyRouteId;
    private bool isRunningMonthlyBilling;
    private bool isLoadingBillingPreview;
    private string? monthlyBillingStatus;
    private FeeBillingPreviewResponse? billingPreview;
    private BulkFeeInvoiceGenerationResponse? lastMonthlyRun;
    private FeeInvoiceBatchResponse? batchDeleteCandidate;
    private bool isUpdatingBatch;
    private string? batchActionStatus;
    private long? openBatchMenuId;
    private double batchMenuLeft;
    private double batchMenuTop;
    private long quickReceiveStudentId;
    private long? quickReceiveParentId;
    private string? quickReceiveReference;
    /// <summary>
    /// Uses decimal and starts at zero, so no amount is entered until one is set.
    /// </summary>
    private decimal quickReceiveAmount;
    private string? quickReceiveNotes;
    private bool isRunningQuickReceive;
    private string? quickReceiveStatus;
    private FeePaymentResponse? lastQuickReceive;
    private long? targetInvoiceId;
    private string? targetInvoiceNumber;
    private FeeInvoiceGridRowResponse? badDebtInvoice;
    private string? badDebtReason;
    private string? badDebtStatus;
    private bool isWritingOffBadDebt;
    private bool showDefaulterEditor;
    private long defaulterCampusId;
    private long defaulterGradeLevelId;
    private long defaulterSectionId;
    private string defaulterSearch = string.Empty;
    private decimal defaulterMinOutstanding;
    private bool filterReminderByDate;
    private bool isLoadingDefaulters;
    private string? defaulterStatus;
    private string? defaulterCsvHref;
    private long cashierCampusId;
    private string? cashierPaymentMode;
    private bool isLoadingCashierSummary;
    private string? cashierStatus;
    private FeeCollectionSummaryResponse? cashierSummary;
    private bool showReconEditor;
    private string reconciliationGridFilter = string.Empty;
}
