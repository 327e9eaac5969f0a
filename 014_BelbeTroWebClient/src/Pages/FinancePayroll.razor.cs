/*
 * Code-behind for a payroll page. The View parameter selects a dashboard, a component setup view,
 * a records view or a runs view. After the first render the page initializes the API client and
 * loads data for the current view, and later parameter changes reload it. LoadAsync turns API
 * error strings into exceptions, and LoadCurrentViewAsync catches them into loadError. Computed
 * properties rebuild dashboard figures, action lists and pipeline counts from the shared runs and
 * dashboard fields on every read. Action handlers call the API, report the outcome through
 * SetMessage, and refetch the affected list only when the call returns a result.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class FinancePayroll
{
	/// <summary>
	/// Set once on the first render. OnParametersSetAsync checks it so it does not load data before
	/// that point.
	/// </summary>
	private bool initialized;
	private bool isLoading = true;
	private bool isSaving;
	private bool isError;
	private string? message;
	private string? loadError;
	private PayrollDashboardResponse? dashboard;
	private PayrollRunDetailResponse? selectedRun;
	private IReadOnlyCollection<PayrollRunSummaryResponse> runs = Array.Empty<PayrollRunSummaryResponse>();
	private IReadOnlyCollection<PayrollComponentResponse> components = Array.Empty<PayrollComponentResponse>();
	private IReadOnlyCollection<FinanceCampusAccessResponse> campuses = Array.Empty<FinanceCampusAccessResponse>();
	private PayrollRunForm runForm = new();
	private PayrollComponentForm componentForm = new();

	[Inject]
	private BelbeTroApiClient ApiClient { get; set; } = default!;

	[Parameter]
	public string? View { get; set; }
	/// <summary>
	/// An empty or whitespace View means dashboard. A non-empty value other than setup, records or
	/// runs sets none of these flags, so it gets the "Payroll Management" heading but loads data
	/// through the runs branch of LoadAsync.
	/// </summary>
	private bool IsDashboard => string.IsNullOrWhiteSpace(View);
	private bool IsSetup
		=> View?.Equals("setup", StringComparison.OrdinalIgnoreCase) == true;

	private bool IsRecords
		=> View?.Equals("records", StringComparison.OrdinalIgnoreCase) == true;

	private bool IsRuns
		=> View?.Equals("runs", StringComparison.OrdinalIgnoreCase) == true;

	private string PageHeading
		=> IsSetup
			? "Payroll Setup"
			: IsRecords
				? "Payroll Records"
			: IsRuns
				? "Payroll Runs"
			: "Payroll Management";

	/// <summary>
	/// The setup view is checked against the setup route. Every other view, including records and
	/// runs, is checked against the base payroll route.
	/// </summary>
	private bool HasAccess
		=> RoleAccessMatrix.CanAccessRoute(
			IsSetup ? "/finance/payroll/setup" : "/finance/payroll",
			ApiClient.Session?.Roles,
			ApiClient.Session?.Permissions);

	/// <summary>
	/// The SuperAdmin role grants this capability, as it does CanSetup and CanApprove, whatever
	/// permissions the session holds.
	/// </summary>
	private bool CanProcess
		=> RoleAccessMatrix.HasAnyRole(
			ApiClient.Session?.Roles,
			"SuperAdmin")
		|| RoleAccessMatrix.HasAnyPermission(
			ApiClient.Session?.Permissions,
			"Finance.Payroll.Process");

	private bool CanSetup
		=> RoleAccessMatrix.HasAnyRole(
			ApiClient.Session?.Roles,
			"SuperAdmin")
		|| RoleAccessMatrix.HasAnyPermission(
			ApiClient.Session?.Permissions,
			"Finance.Payroll.Setup");

	private bool CanApprove
		=> RoleAccessMatrix.HasAnyRole(
			ApiClient.Session?.Roles,
			"SuperAdmin")
		|| RoleAccessMatrix.HasAnyPermission(
			ApiClient.Session?.Permissions,
			"Finance.Payroll.Approve");

	private string CurrentPayrollMonth
		=> DateTime.Today.ToString("MMMM yyyy");

	/// <summary>
	/// Compares the year and month of each run with today's local date. The array is rebuilt on
	/// every read, so the properties built on it each refilter runs.
	/// </summary>
	private IReadOnlyCollection<PayrollRunSummaryResponse> CurrentMonthRuns
		=> runs.Where(run =>
				run.PayrollMonth.Year == DateTime.Today.Year
				&& run.PayrollMonth.Month == DateTime.Today.Month)
			.ToArray();

	private IReadOnlyCollection<PayrollRunSummaryResponse> RecentRuns
		=> runs.OrderByDescending(run => run.PayrollMonth)
			.ThenByDescending(run => run.CreatedAt)
			.Take(5)
			.ToArray();

	/// <summary>
	/// Keeps runs in the four listed statuses plus any run with exceptions, even an approved one.
	/// Sorting the boolean in descending order puts runs with exceptions first, then newest
	/// created, capped at six.
	/// </summary>
	private IReadOnlyCollection<PayrollRunSummaryResponse> ActionRuns
		=> runs.Where(run =>
				run.Status is "Draft" or "Calculated" or "Returned" or "Submitted"
					|| run.ExceptionCount > 0)
			.OrderByDescending(run => run.ExceptionCount > 0)
			.ThenByDescending(run => run.CreatedAt)
			.Take(6)
			.ToArray();

	private int CurrentMonthCampusCount
		=> CurrentMonthRuns.Select(run => run.CampusId).Distinct().Count();

	private int CompletedCurrentMonthRuns
		=> CurrentMonthRuns.Count(run => run.Status == "Approved");

	private int AttentionCount
		=> dashboard is null
			? 0
			: dashboard.PendingApprovalRuns + dashboard.ExceptionRuns;

	/// <summary>
	/// The zero check avoids dividing by zero. For example, a net of 500000 over 4 employees gives
	/// 125000.
	/// </summary>
	private decimal AverageNetPay
		=> dashboard is null || dashboard.EmployeesCalculated == 0
			? 0m
			: dashboard.CurrentMonthNet / dashboard.EmployeesCalculated;

	private decimal DeductionRate
		=> Percentage(
			dashboard?.CurrentMonthDeductions ?? 0m,
			dashboard?.CurrentMonthGross ?? 0m);

	private decimal NetToGrossPercent
		=> Percentage(
			dashboard?.CurrentMonthNet ?? 0m,
			dashboard?.CurrentMonthGross ?? 0m);

	/// <summary>
	/// Exceptions as a share of employees across this month's runs. For example, 3 exceptions over
	/// 60 employees gives 5.0.
	/// </summary>
	private decimal ExceptionRate
		=> Percentage(
			CurrentMonthRuns.Sum(run => run.ExceptionCount),
			Math.Max(CurrentMonthRuns.Sum(run => run.EmployeeCount), 0));

	/// <summary>
	/// Draft also counts Returned runs, and Approved reuses CompletedCurrentMonthRuns. A run in any
	/// other status falls into no stage.
	/// </summary>
	private IReadOnlyCollection<PayrollPipelineStage> PayrollPipeline
		=>
		[
			new(
				"Draft",
				CurrentMonthRuns.Count(run => run.Status is "Draft" or "Returned"),
				"bi-pencil-square",
				"draft"),
			new(
				"Calculated",
				CurrentMonthRuns.Count(run => run.Status == "Calculated"),
				"bi-calculator",
				"calculated"),
			new(
				"In approval",
				CurrentMonthRuns.Count(run => run.Status == "Submitted"),
				"bi-hourglass-split",
				"submitted"),
			new(
				"Approved",
				CompletedCurrentMonthRuns,
				"bi-check2-circle",
				"approved"),
		];

	/// <summary>
	/// Acts only on the first render. The flag is set before the awaits, and the client is
	/// initialized before the first data load.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (!firstRender || initialized)
		{
			return;
		}

		initialized = true;
		await ApiClient.InitializeAsync();
		await LoadCurrentViewAsync();
	}

	/// <summary>
	/// Before initialization, parameter changes do nothing, because the first load comes from
	/// OnAfterRenderAsync.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		if (initialized)
		{
			await LoadCurrentViewAsync();
		}
	}

	/// <summary>
	/// Clears earlier messages and the open run detail, then renders to show the loading state. If
	/// the user is unauthenticated or lacks access, nothing is fetched and the lists keep their
	/// previous values. The finally block ends loading even when the load fails.
	/// </summary>
	private async Task LoadCurrentViewAsync()
	{
		isLoading = true;
		loadError = null;
		message = null;
		selectedRun = null;
		StateHasChanged();

		try
		{
			if (ApiClient.IsAuthenticated && HasAccess)
			{
				await LoadAsync();
			}
		}
		catch (Exception exception)
		{
			loadError = exception.Message;
		}
		finally
		{
			isLoading = false;
			StateHasChanged();
		}
	}

	private async Task LoadAsync()
	{
		// The setup view needs only the component list, so it returns without fetching runs.
		if (IsSetup)
		{
			var (loadedComponents, error) = await ApiClient.GetPayrollComponentsResultAsync();
			if (error is not null)
			{
				throw new InvalidOperationException(error);
			}

			components = loadedComponents;
			return;
		}

		// The runs request starts before branching so it overlaps with the dashboard or campus
		// request.
		var runsTask = ApiClient.GetPayrollRunsResultAsync();
		if (IsDashboard)
		{
			var dashboardTask = ApiClient.GetPayrollDashboardResultAsync();
			await Task.WhenAll(runsTask, dashboardTask);

			// Both tasks have finished by now. The dashboard error is checked first, so when both
			// fail only that message surfaces, and neither field is updated. A null dashboard with
			// no error also counts as a failure.
			var (dashboardResponse, dashboardError) = await dashboardTask;
			var (loadedRuns, runError) = await runsTask;
			if (dashboardError is not null)
			{
				throw new InvalidOperationException(dashboardError);
			}
			if (runError is not null)
			{
				throw new InvalidOperationException(runError);
			}

			dashboard = dashboardResponse
				?? throw new InvalidOperationException(
					"Payroll dashboard returned no data.");
			runs = loadedRuns;
			return;
		}

		// Campuses are fetched only for users who can process runs. With exactly one campus, it is
		// preselected in the run form.
		if (CanProcess)
		{
			var campusTask = ApiClient.GetFinanceCampusesAsync();
			await Task.WhenAll(runsTask, campusTask);
			campuses = await campusTask;
			if (campuses.Count == 1)
			{
				runForm.CampusId = campuses.Single().CampusId;
			}
		}

		// In the records, runs and other non-dashboard views, the run list replaces runs only when
		// it comes back without an error.
		var (loaded, runsError) = await runsTask;
		if (runsError is not null)
		{
			throw new InvalidOperationException(runsError);
		}

		runs = loaded;
	}

	/// <summary>
	/// Pins the chosen month to day 1, so a value on day 15 becomes the first of that month. On
	/// success the page refetches runs and clears only the notes, keeping campus and month for the
	/// next run.
	/// </summary>
	private async Task CreateRunAsync()
	{
		isSaving = true;
		message = null;
		var month = new DateOnly(
			runForm.PayrollMonth.Year,
			runForm.PayrollMonth.Month,
			1);
		var (run, error) = await ApiClient.CreatePayrollRunAsync(
			new CreatePayrollRunRequest(
				runForm.CampusId,
				month,
				runForm.Notes));
		SetMessage(
			run is not null,
			error,
			run is null ? null : $"Payroll run {run.RunNumber} created.");
		if (run is not null)
		{
			runs = await ApiClient.GetPayrollRunsAsync();
			runForm.Notes = null;
		}
		isSaving = false;
	}

	/// <summary>
	/// On success the returned detail becomes the open run and the run list is refetched. This
	/// handler does not touch isSaving.
	/// </summary>
	private async Task CalculateAsync(long payrollRunId)
	{
		message = null;
		var (run, error) = await ApiClient.CalculatePayrollRunAsync(
			payrollRunId);
		SetMessage(
			run is not null,
			error,
			run is null
				? null
				: $"{run.Run.RunNumber} calculated for {run.Run.EmployeeCount} employees with {run.Run.ExceptionCount} exceptions.");
		if (run is not null)
		{
			selectedRun = run;
			runs = await ApiClient.GetPayrollRunsAsync();
		}
	}

	/// <summary>
	/// On success the message reports the approval request number and its current stage, and the
	/// run list is refetched to show the new status.
	/// </summary>
	private async Task SubmitAsync(long payrollRunId)
	{
		message = null;
		var (approval, error) = await ApiClient.SubmitPayrollRunAsync(
			payrollRunId);
		SetMessage(
			approval is not null,
			error,
			approval is null
				? null
				: $"Payroll submitted as approval request #{approval.ApprovalRequestId} to {approval.CurrentStageName}.");
		if (approval is not null)
		{
			runs = await ApiClient.GetPayrollRunsAsync();
		}
	}

	/// <summary>
	/// Replaces whatever detail is open with the freshly fetched run.
	/// </summary>
	private async Task SelectRunAsync(long payrollRunId)
	{
		selectedRun = await ApiClient.GetPayrollRunAsync(payrollRunId);
	}

	private void CloseRunDetail()
	{
		selectedRun = null;
	}

	private async Task SaveComponentAsync()
	{
		isSaving = true;
		message = null;
		var (component, error) = await ApiClient.SavePayrollComponentAsync(
			componentForm.PayrollComponentId,
			new SavePayrollComponentRequest(
				componentForm.ComponentCode,
				componentForm.ComponentName,
				componentForm.ComponentType,
				componentForm.CalculationType,
				componentForm.DefaultValue,
				componentForm.ApplyByDefault,
				componentForm.IsTaxable,
				componentForm.IsActive));
		SetMessage(
			component is not null,
			error,
			component is null
				? null
				: $"Payroll component {component.ComponentName} saved.");
		if (component is not null)
		{
			components = await ApiClient.GetPayrollComponentsAsync();
			ResetComponent();
		}
		isSaving = false;
	}

	/// <summary>
	/// Copies the values into a new form so edits do not change the listed response. The copied id
	/// distinguishes an edit from a new form, whose id is null.
	/// </summary>
	private void EditComponent(PayrollComponentResponse component)
	{
		componentForm = new PayrollComponentForm
		{
			PayrollComponentId = component.PayrollComponentId,
			ComponentCode = component.ComponentCode,
			ComponentName = component.ComponentName,
			ComponentType = component.ComponentType,
			CalculationType = component.CalculationType,
			DefaultValue = component.DefaultValue,
			ApplyByDefault = component.ApplyByDefault,
			IsTaxable = component.IsTaxable,
			IsActive = component.IsActive,
		};
	}

	private void ResetComponent()
	{
		componentForm = new PayrollComponentForm();
	}

	/// <summary>
	/// The flag and the text move together. A failure shows the error text, which may be null.
	/// </summary>
	private void SetMessage(
		bool success,
		string? error,
		string? successMessage)
	{
		isError = !success;
		message = success ? successMessage : error;
	}

	/// <summary>
	/// Any CalculationType other than "PercentOfBasic" is labelled as a fixed amount.
	/// </summary>
	private static string CalculationLabel(PayrollComponentResponse component)
		=> component.CalculationType == "PercentOfBasic"
			? "Percent of basic"
			: "Fixed amount";

	/// <summary>
	/// A percent component shows as, for example, "12.50%". Any other component is formatted as
	/// money.
	/// </summary>
	private static string ComponentValue(PayrollComponentResponse component)
		=> component.CalculationType == "PercentOfBasic"
			? $"{component.DefaultValue:N2}%"
			: Money(component.DefaultValue);

	/// <summary>
	/// Exceptions take precedence over status. Statuses not listed, such as Draft, fall to the
	/// calculator icon.
	/// </summary>
	private static string ActionIcon(PayrollRunSummaryResponse run)
		=> run.ExceptionCount > 0
			? "bi-exclamation-triangle"
			: run.Status switch
			{
				"Submitted" => "bi-check2-square",
				"Returned" => "bi-arrow-return-left",
				"Calculated" => "bi-send",
				_ => "bi-calculator",
			};

	/// <summary>
	/// Uses the same precedence as ActionIcon. A run with 2 exceptions reads "Resolve 2 payroll
	/// exception(s)" whatever its status.
	/// </summary>
	private static string ActionDescription(PayrollRunSummaryResponse run)
		=> run.ExceptionCount > 0
			? $"Resolve {run.ExceptionCount} payroll exception(s)"
			: run.Status switch
			{
				"Submitted" => "Awaiting approval decision",
				"Returned" => "Returned for correction and recalculation",
				"Calculated" => "Calculated and ready to submit for approval",
				_ => $"Draft run for {run.PayrollMonth:MMMM yyyy}",
			};

	/// <summary>
	/// A zero or negative total gives 0. Otherwise the result rounds to one decimal, so 1250 of
	/// 10000 gives 12.5. Math.Round rounds midpoints to even by default.
	/// </summary>
	private static decimal Percentage(decimal value, decimal total)
		=> total <= 0 ? 0m : Math.Round((value / total) * 100, 1);

	/// <summary>
	/// N2 gives two decimals with the current culture's group separators, for example "PKR
	/// 1,500.00".
	/// </summary>
	private static string Money(decimal value)
		=> $"PKR {value:N2}";

	/// <summary>
	/// CampusId stays 0 until the user picks a campus or LoadAsync preselects the only one. The
	/// month defaults to the first day of the current month.
	/// </summary>
	private sealed class PayrollRunForm
	{
		public long CampusId { get; set; }
		public DateOnly PayrollMonth { get; set; } = new(
			DateTime.Today.Year,
			DateTime.Today.Month,
			1);
		public string? Notes { get; set; }
	}

	/// <summary>
	/// A new form is an active, fixed-amount earning with no id and a zero value.
	/// </summary>
	private sealed class PayrollComponentForm
	{
		public long? PayrollComponentId { get; set; }
		public string ComponentCode { get; set; } = string.Empty;
		public string ComponentName { get; set; } = string.Empty;
		public string ComponentType { get; set; } = "Earning";
		public string CalculationType { get; set; } = "Fixed";
		public decimal DefaultValue { get; set; }
		public bool ApplyByDefault { get; set; }
		public bool IsTaxable { get; set; }
		public bool IsActive { get; set; } = true;
	}

	/// <summary>
	/// One stage in the pipeline display, pairing a label and count with an icon and a CSS class.
	/// </summary>
	private sealed record PayrollPipelineStage(
		string Label,
		int Count,
		string Icon,
		string CssClass);
}
