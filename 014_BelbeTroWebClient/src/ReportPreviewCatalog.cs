/*
 * Builds a single static catalog of report preview definitions covering fourteen school-management
 * modules, from shop sales and purchasing through fees, payroll, communication and master data.
 * Each entry comes from a private helper for its module. The helper supplies that module's fixed
 * identifiers, display label and report route, then stamps the entry with the current value of the
 * module's own counter and advances that counter. The catalog array is built once, during the
 * type's static initialization, and the position of each entry in it fixes every sequence number.
 * Two lookup methods filter the catalog by identifier, ignoring case, and return new arrays in
 * catalog order. Master-data entries differ from the rest: their owner label and route depend on
 * the report's category.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// ReportPreviewCatalog keeps every exposed report preview in one deterministic list, numbered in order within each module.
/// </summary>
public static class ReportPreviewCatalog
{
    /// <summary>
    /// Next sequence number to hand to a Shop entry. It has no initializer, so it holds the default
    /// 0 when the catalog is built, and the Shop helper reads it and then increments it. Shop
    /// contributes 40 entries, so sales-register receives 0, movement-mismatch (the last of the
    /// reconciliation group) receives 15 and reorder-risk receives 39. The field rests at 40
    /// afterwards. Each counter in this block is mutable static state that only its own helper
    /// touches, so its final value equals the number of entries that module added.
    /// </summary>
    private static int ShopIndex;
    /// <summary>
    /// Sequence counter for Purchase entries. Purchase entries come after all Shop entries in the
    /// list, but this counter is separate, so their numbering starts again at 0 instead of
    /// continuing from 40. The module has 31 entries: register gets 0, top-orders 22 and
    /// commitment-summary 30, and the counter ends at 31.
    /// </summary>
    private static int PurchaseIndex;
    /// <summary>
    /// Sequence counter for Store entries, which run 0 to 39 across 40 entries. The groups start at
    /// fixed points: requisition-register is 0, stock-position 11, movement-register 22 and
    /// demand-coverage 31. Store reuses keys that Shop or Purchase also use, such as low-stock,
    /// stale, partial and status-summary. Two entries therefore differ only by module and number,
    /// so the key alone does not identify a report.
    /// </summary>
    private static int StoreIndex;
    /// <summary>
    /// Sequence counter for Admissions entries. The 22 entries run from inquiry-register at 0
    /// through registration-register at 14 to admission-trend at 21, leaving the field at 22.
    /// </summary>
    private static int AdmissionsIndex;
    /// <summary>
    /// Sequence counter for Attendance entries. This is the smallest module in the list, with 14
    /// entries: daily is 0, low is 10 and range is 13, so the field ends at 14.
    /// </summary>
    private static int AttendanceIndex;
    /// <summary>
    /// Sequence counter for Leave entries. The module's 32 entries run from request-register at 0
    /// through staff-balance at 19 to section-usage at 31. The order of its groups (request
    /// reports, workflow controls, balances, student usage) decides those numbers.
    /// </summary>
    private static int LeaveIndex;
    /// <summary>
    /// Sequence counter for Timetable entries. There are 37 of them: timetable-register gets 0,
    /// teacher-conflict 12 and publication-analysis 36. Moving a conflict or coverage report to
    /// another group would renumber every Timetable entry that follows it.
    /// </summary>
    private static int TimetableIndex;
    /// <summary>
    /// Sequence counter for Exams entries. The module has 39 entries, from schedule-register at 0
    /// through marks-register at 10 to result-publication at 38.
    /// </summary>
    private static int ExamsIndex;
    /// <summary>
    /// Sequence counter for Fees entries. Fees contributes 42 entries, from invoice-register at 0
    /// to family-exposure at 41. Both Fees and Accounting have a student-ledger key, yet they get
    /// unrelated numbers (29 here, 17 in Accounting), because each module counts on its own.
    /// </summary>
    private static int FeesIndex;
    /// <summary>
    /// Sequence counter for Accounting entries. The 42 entries run from trial-balance at 0 through
    /// student-ledger at 17 to student-balance-analysis at 41. Accounting shares keys such as
    /// audit-trail, journal-lines and unbalanced-journals with Expenses, and audit-trail with
    /// Payroll as well.
    /// </summary>
    private static int AccountingIndex;
    /// <summary>
    /// Sequence counter for Expenses entries. The module has 46 entries, from expense-register at 0
    /// through approval-register at 16 to top-spend at 45, after which the field stands at 46.
    /// </summary>
    private static int ExpensesIndex;
    /// <summary>
    /// Sequence counter for Payroll entries, which also total 46. Payroll repeats many of Expenses'
    /// approval keys and titles, but at different positions. For example, approval-sla is 20 in
    /// Expenses and 28 here, and approval-register is 16 there and 24 here. Run-register is 0 and
    /// approval-turnaround-trend is 45.
    /// </summary>
    private static int PayrollIndex;
    /// <summary>
    /// Sequence counter for Communication entries. The 41 entries run from broadcast-register at 0
    /// through delivery-ledger at 10 and executive-summary at 34 to high-volume-audiences at 40.
    /// </summary>
    private static int CommunicationIndex;
    /// <summary>
    /// Sequence counter for master-data entries. The MasterData helper advances it only after
    /// choosing the entry's owner and route. Numbering follows list order, whatever owner an entry
    /// is routed to. Category-register gets 13 and warehouse-register 16 even though both belong to
    /// the inventory scope, because the supplier entries sit between them. The module has 17
    /// entries in all.
    /// </summary>
    private static int MasterDataIndex;

    /// <summary>
    /// An array initializer evaluates its element expressions from left to right. Each helper call
    /// therefore sees its module counter exactly as the previous entry of that module left it, and
    /// entries of different modules could be interleaved without disturbing one another's numbers.
    /// Adding an entry at the end of a module's block keeps every existing number. Inserting,
    /// deleting or reordering lines inside a block renumbers every later entry of that module.
    /// Static field initializers run in declaration order, so any initial value given to a counter
    /// only takes effect if that counter is declared above this field. The finished array is
    /// wrapped in ReadOnlyItems and exposed as an IReadOnlyList. That interface has no members that
    /// add or remove entries, and readonly stops the reference itself from being replaced.
    /// </summary>
    public static readonly IReadOnlyList<ReportPreviewDefinition> Reports = new ReadOnlyItems<ReportPreviewDefinition>(new ReportPreviewDefinition[]
    {
        Shop("sales-register", "Shop Sales Register", "Sales flow and operations", "Audit every sale line with buyer, payment, price, cost, and margin."),
        Shop("invoice-register", "Sales Invoice Register", "Sales flow and operations", "Review one reconciled row per invoice, including basket totals and seller."),
        Shop("daily-trend", "Daily Sales Flow", "Sales flow and operations", "Track daily invoice volume, revenue, cost, margin, and basket value."),
        Shop("monthly-trend", "Monthly Sales Trend", "Sales flow and operations", "See monthly seasonality in sales, margin, quantity, and average invoice."),
        Shop("campus-summary", "Campus Sales Performance", "Sales flow and operations", "Compare sales and profitability across accessible campuses."),
        Shop("warehouse-summary", "Warehouse Sales Performance", "Sales flow and operations", "Compare revenue, stock outflow, cost, and margin by selling location."),
        Shop("seller-summary", "Seller Performance", "Sales flow and operations", "Review operator workload, revenue, discounts, and margin contribution."),
        Shop("high-value-invoices", "High-value Invoice Register", "Sales flow and operations", "Identify invoices above the school shop's materiality threshold."),

        Shop("payment-summary", "Payment Method Reconciliation", "Revenue and reconciliation", "Reconcile cash, card, bank, online, fee-bill, and legacy sales."),
        Shop("status-summary", "Payment Status Control", "Revenue and reconciliation", "Monitor invoice value and volume by payment state."),
        Shop("payment-exceptions", "Payment Status Exceptions", "Revenue and reconciliation", "Expose invoices that are not in a final Paid or Completed state."),
        Shop("discount-invoices", "Discounted Invoice Register", "Revenue and reconciliation", "Review every discounted invoice with buyer, seller, and margin impact."),
        Shop("discount-lines", "Product Discount Detail", "Revenue and reconciliation", "See which sold products absorbed discount value."),
        Shop("legacy-invoices", "Legacy Sales Exceptions", "Revenue and reconciliation", "Find older sales missing modern buyer, warehouse, or payment classification."),
        Shop("movement-ledger", "Sale Stock Movement Ledger", "Revenue and reconciliation", "Trace checkout stock deductions back to invoice and product."),
        Shop("movement-mismatch", "Sale Movement Link Exceptions", "Revenue and reconciliation", "Detect sale movements without a matching invoice product line."),

        Shop("buyer-summary", "Buyer Type Analysis", "Buyer analysis", "Compare student, staff, walk-in, and legacy sales behavior."),
        Shop("customer-summary", "Customer Sales Analysis", "Buyer analysis", "Measure revenue, discount, basket value, and margin by customer."),
        Shop("top-customers", "Top Customers by Revenue", "Buyer analysis", "Rank the highest-value recorded customers."),
        Shop("multi-item-baskets", "Multi-item Basket Register", "Buyer analysis", "Study bulk purchases and cross-sell behavior in larger baskets."),
        Shop("student-sales", "Student Sales Register", "Buyer analysis", "Review detailed student purchases and their payment methods."),
        Shop("staff-sales", "Staff Sales Register", "Buyer analysis", "Review detailed staff purchases and payment treatment."),

        Shop("product-summary", "Product Sales Performance", "Product and category performance", "Measure revenue, quantity, cost, margin, and basket reach by product."),
        Shop("category-summary", "Category Sales Performance", "Product and category performance", "Compare sales mix and profitability across product categories."),
        Shop("top-products", "Top Products by Revenue", "Product and category performance", "Rank products by net revenue with quantity and margin context."),
        Shop("high-value-lines", "High-value Sale Lines", "Product and category performance", "Identify individual sale lines above a selected value."),
        Shop("fast-moving", "Fast-moving Products", "Product and category performance", "Connect top selling quantities with current stock cover."),
        Shop("slow-moving", "Slow-moving Products", "Product and category performance", "Find stocked products with weak sales velocity."),
        Shop("non-moving", "Non-moving Shop Stock", "Product and category performance", "Expose positive stock with no sales in the selected period."),

        Shop("margin-leaders", "Top Margin Contributors", "Margin and pricing", "Rank products by gross margin contribution."),
        Shop("negative-margin", "Negative Margin Sales", "Margin and pricing", "Flag sales where net revenue fell below estimated cost."),
        Shop("price-exceptions", "Sale Price Variance", "Margin and pricing", "Compare transaction prices with the current configured sale price."),
        Shop("discount-impact", "Discount Impact by Product", "Margin and pricing", "Assess how product discounts affect revenue and margin."),
        Shop("gross-margin-summary", "Gross Margin by Category", "Margin and pricing", "Compare revenue, cost, and gross margin percentage by category."),

        Shop("stock-position", "Shop Stock Position", "Stock and replenishment", "See stock, reorder level, cost, price, value, expiry, and availability."),
        Shop("stock-valuation", "Shop Stock Valuation", "Stock and replenishment", "Value current shop inventory using weighted batch cost."),
        Shop("low-stock", "Low Stock Report", "Stock and replenishment", "Identify positive stock at or below reorder level."),
        Shop("out-of-stock", "Out-of-stock Report", "Stock and replenishment", "Identify selling items with no available quantity."),
        Shop("high-value-stock", "High-value Stock Holdings", "Stock and replenishment", "Prioritize custody and counts for material stock holdings."),
        Shop("reorder-risk", "Sales Velocity Reorder Risk", "Stock and replenishment", "Find products below reorder level or minimum days of cover."),

        Purchase("register", "Purchase Order Register", "Order registers", "Audit purchase orders by supplier, destination, product, quantity, value, status, and approval stage."),
        Purchase("supplier-register", "Purchase Orders by Supplier", "Order registers", "Review supplier-focused order detail, fulfillment, and commitments."),
        Purchase("campus-register", "Purchase Orders by Campus", "Order registers", "Review campus and warehouse scoped purchase activity."),
        Purchase("product-register", "Purchase Orders by Product", "Order registers", "Inspect product and SKU purchase history with quantities and unit costs."),
        Purchase("outstanding", "Outstanding Purchase Commitments", "Order registers", "Track approved or partially received orders with remaining quantity and value."),
        Purchase("partial", "Partially Received Orders", "Order registers", "Investigate supplier backorders and pending receipt quantities."),
        Purchase("high-value", "High-value Purchase Orders", "Order registers", "Identify orders above the school's procurement review threshold."),
        Purchase("lifecycle-flow", "Purchase Order Lifecycle Flow", "Flow and fulfillment", "See order volume and value across draft, approval, receipt, and completion states."),
        Purchase("approval-flow", "Procurement Approval Status Flow", "Flow and fulfillment", "Compare submitted, approved, pending, returned, and rejected procurement movement."),
        Purchase("approval-aging", "Pending Approval Aging", "Flow and fulfillment", "Prioritize submitted purchase orders still awaiting approval."),
        Purchase("approval-lead", "Order Approval Lead Time", "Flow and fulfillment", "Measure elapsed time from submission to completed approval decisions."),
        Purchase("receipt-register", "Goods Receipt Register", "Flow and fulfillment", "Audit receipts with order, supplier, product, batch, expiry, receiver, and value."),
        Purchase("delivery-lead", "Supplier Delivery Lead Time", "Flow and fulfillment", "Measure elapsed days from purchase approval to latest receipt."),
        Purchase("expiry", "Received Batch Expiry Watch", "Flow and fulfillment", "Identify received batches approaching expiry within the selected horizon."),
        Purchase("supplier-spend", "Supplier Spend Analysis", "Spend and supplier analysis", "Compare order volume, quantities, value, average cost, and spend share by supplier."),
        Purchase("product-spend", "Product Purchase Analysis", "Spend and supplier analysis", "Compare purchase volume, fulfillment, value, and average unit cost by product."),
        Purchase("campus-spend", "Campus Purchase Comparison", "Spend and supplier analysis", "Compare purchase value and fulfillment across accessible campuses."),
        Purchase("warehouse-spend", "Warehouse Purchase Analysis", "Spend and supplier analysis", "Review order value, quantities, and receipt completion by warehouse."),
        Purchase("destination-mix", "Shop vs Store Purchase Mix", "Spend and supplier analysis", "Explain how shared procurement serves Shop and Store demand."),
        Purchase("supplier-performance", "Supplier Performance Scorecard", "Spend and supplier analysis", "Assess supplier spend, fill rate, lead time, completed orders, and commitments."),
        Purchase("price-variance", "Product Purchase Price Variance", "Spend and supplier analysis", "Expose material minimum-to-maximum product cost differences by supplier."),
        Purchase("monthly-trend", "Monthly Purchase Trend", "Spend and supplier analysis", "Track monthly orders, suppliers, products, quantities, value, and fill rate."),
        Purchase("top-orders", "Largest Purchase Orders", "Spend and supplier analysis", "Rank the largest purchase commitments for management review."),
        Purchase("drafts", "Unsubmitted and Returned Orders", "Controls and exceptions", "Find draft or returned purchase orders requiring correction or submission."),
        Purchase("stale", "Stale Outstanding Orders", "Controls and exceptions", "Identify unfulfilled orders beyond the acceptable open-order age."),
        Purchase("missing-notes", "Purchase Documentation Exceptions", "Controls and exceptions", "Find purchase orders without explanatory notes or source context."),
        Purchase("duplicate", "Possible Duplicate Purchase Orders", "Controls and exceptions", "Detect same-date supplier, product, quantity, and unit-cost matches for review."),
        Purchase("supplier-master", "Supplier Master Register", "Controls and exceptions", "Review supplier contacts, state, order count, and purchase value."),
        Purchase("supplier-contacts", "Supplier Contact Completeness", "Controls and exceptions", "Find suppliers with incomplete phone, email, contact, or address details."),
        Purchase("status-summary", "Purchase Workflow Status Summary", "Controls and exceptions", "Summarize order count, quantities, value, and share by workflow state."),
        Purchase("commitment-summary", "Open Commitment Analysis", "Controls and exceptions", "Reconcile outstanding quantity and order value by workflow status."),

        Store("requisition-register", "Store Requisition Register", "Requisitions and issue flow", "Audit internal demand, issues, outstanding quantities, requesters, and purpose."),
        Store("pending", "Pending Store Requisitions", "Requisitions and issue flow", "Prioritize draft and other unissued requisitions requiring Store action."),
        Store("issued", "Issued Requisition Register", "Requisitions and issue flow", "Review completed material issues with requester, product, quantity, and value."),
        Store("partial", "Partially Fulfilled Requisitions", "Requisitions and issue flow", "Find requests with some quantity issued and a remaining balance."),
        Store("stale", "Aged Pending Requisitions", "Requisitions and issue flow", "Identify unissued requisitions beyond the acceptable pending age."),
        Store("high-quantity", "High-quantity Requisitions", "Requisitions and issue flow", "Expose material-quantity requests for management review."),
        Store("requisition-flow", "Requisition-to-Issue Flow", "Requisitions and issue flow", "Track demand, value, and fulfillment across requisition workflow states."),
        Store("status-summary", "Requisition Status Summary", "Requisitions and issue flow", "Summarize demand, fulfillment, outstanding quantity, and value by status."),
        Store("requester-summary", "Requester Demand Analysis", "Requisitions and issue flow", "Compare requisition volume, quantity, fulfillment, and products by requester."),
        Store("requisition-product", "Product Requisition Analysis", "Requisitions and issue flow", "Connect requested, issued, and outstanding product demand to replenishment."),
        Store("requisition-warehouse", "Warehouse Requisition Analysis", "Requisitions and issue flow", "Compare internal demand and fulfillment across Store warehouses."),

        Store("stock-position", "Store Stock Position", "Stock and batch controls", "See current stock, reorder level, average cost, value, and availability."),
        Store("stock-valuation", "Store Stock Valuation", "Stock and batch controls", "Value Store inventory by product and warehouse using weighted batch cost."),
        Store("low-stock", "Low Stock Report", "Stock and batch controls", "Identify products at or below reorder level with positive stock."),
        Store("out-of-stock", "Out-of-stock Report", "Stock and batch controls", "Identify products with no current quantity in an accessible warehouse."),
        Store("excess-stock", "Excess Stock Review", "Stock and batch controls", "Find stock positions above the selected storage or usage threshold."),
        Store("high-value-stock", "High-value Stock Holdings", "Stock and batch controls", "Prioritize custody and cycle counts for material inventory holdings."),
        Store("batch-register", "Stock Batch Register", "Stock and batch controls", "Audit batch opening, current and consumed quantity, cost, expiry, and state."),
        Store("expiring", "Expiring Stock Report", "Stock and batch controls", "Identify positive stock approaching expiry for FEFO action."),
        Store("expired", "Expired Stock Exception", "Stock and batch controls", "Expose expired batches that still hold positive quantity and value."),
        Store("depleted", "Depleted Batch Register", "Stock and batch controls", "Review batches with zero or negative current quantity."),
        Store("batch-loss", "Batch Consumption Variance", "Stock and batch controls", "Find batches with material depletion from opening quantity."),

        Store("movement-register", "Stock Movement Ledger", "Movement and consumption", "Audit chronological stock movements with value, reference, actor, and notes."),
        Store("issues", "Store Issue Movement Register", "Movement and consumption", "Review outbound Store issues and sales with quantities and references."),
        Store("receipts", "Store Inbound Movement Register", "Movement and consumption", "Reconcile opening, purchase receipt, return, and other inbound flows."),
        Store("movement-type", "Movement Type Summary", "Movement and consumption", "Explain stock change through inbound, outbound, and net flow by movement type."),
        Store("movement-product", "Product Movement Analysis", "Movement and consumption", "Compare inbound, outbound, and net stock flow by product."),
        Store("movement-warehouse", "Warehouse Movement Analysis", "Movement and consumption", "Compare stock flow, value, and workload across warehouses."),
        Store("monthly-flow", "Monthly Stock Flow Trend", "Movement and consumption", "Track monthly inbound, outbound, net quantity, value, and product coverage."),
        Store("top-issued", "Top Issued Stock Movements", "Movement and consumption", "Rank material outbound movements by issued quantity."),
        Store("high-value-movement", "High-value Stock Movements", "Movement and consumption", "Identify movements above the Store's monetary materiality threshold."),

        Store("demand-coverage", "Demand vs Stock Coverage", "Analysis and exceptions", "Compare available stock with requisition demand and expose shortfalls."),
        Store("top-consumption", "Top Consumed Products", "Analysis and exceptions", "Rank products by outbound quantity with stock and demand context."),
        Store("fast-moving", "Fast-moving Stock Analysis", "Analysis and exceptions", "Compare the highest issue velocity with current stock on hand."),
        Store("abc-value", "ABC Stock Value Analysis", "Analysis and exceptions", "Rank inventory positions by value for custody and count control."),
        Store("inactive-stock", "Non-moving Stock Report", "Analysis and exceptions", "Find positive stock without movement inside the inactivity horizon."),
        Store("cost-variance", "Batch Cost Variance Analysis", "Analysis and exceptions", "Compare minimum, maximum, and average batch cost by product."),
        Store("missing-reference", "Movement Reference Exceptions", "Analysis and exceptions", "Find stock movements without a complete source-document reference."),
        Store("missing-notes", "Movement Documentation Exceptions", "Analysis and exceptions", "Find stock movements without explanatory notes."),
        Store("missing-purpose", "Requisition Purpose Exceptions", "Analysis and exceptions", "Find Store requisitions without a recorded business purpose."),

        Admissions("inquiry-register", "Inquiry Register", "Inquiry pipeline", "Review the complete inquiry register by period and desired placement."),
        Admissions("new", "New Inquiry Report", "Inquiry pipeline", "Identify newly received inquiries awaiting initial action."),
        Admissions("open", "Open Inquiry Pipeline", "Inquiry pipeline", "Manage all inquiries that have not been closed."),
        Admissions("contacted", "Contacted Inquiry Report", "Inquiry pipeline", "Review contacted prospects requiring follow-up or qualification."),
        Admissions("qualified", "Qualified Prospect Report", "Inquiry pipeline", "Prioritize qualified inquiries for student registration."),
        Admissions("closed", "Closed Inquiry Report", "Inquiry pipeline", "Review closed inquiry volume for the selected period."),
        Admissions("status-funnel", "Inquiry Status Funnel", "Demand analysis", "Compare inquiry counts across pipeline statuses."),
        Admissions("campus-demand", "Campus Demand Summary", "Demand analysis", "Compare prospective-student demand by desired campus."),
        Admissions("grade-demand", "Grade Demand Summary", "Demand analysis", "Analyze inquiry demand by campus and desired grade."),
        Admissions("section-demand", "Section Demand Summary", "Demand analysis", "Identify section-level pressure in prospective demand."),
        Admissions("inquiry-trend", "Monthly Inquiry Trend", "Demand analysis", "Track monthly inquiry volumes and demand movement."),
        Admissions("stale", "Aged Open Inquiry Report", "Follow-up controls", "Find open prospects that have exceeded the follow-up age."),
        Admissions("missing-contact", "Missing Contact Information", "Follow-up controls", "Find inquiries with incomplete guardian phone or email details."),
        Admissions("unassigned", "Incomplete Placement Inquiry", "Follow-up controls", "Find inquiries without desired campus or grade assignment."),
        Admissions("registration-register", "Student Registration Register", "Registration reports", "Review registered students admitted in the selected period."),
        Admissions("active-students", "Active Admission Register", "Registration reports", "Verify active registered students by admission period and placement."),
        Admissions("inactive-students", "Inactive Admission Register", "Registration reports", "Review inactive registered students before reactivation or archival action."),
        Admissions("unsectioned", "Students Without Section", "Registration reports", "Find registered students who still require section assignment."),
        Admissions("campus-intake", "Campus Admission Intake", "Intake analysis", "Compare registered-student intake by campus."),
        Admissions("grade-intake", "Grade Admission Intake", "Intake analysis", "Analyze admission intake by campus and grade."),
        Admissions("section-intake", "Section Admission Intake", "Intake analysis", "Review actual admission pressure by section placement."),
        Admissions("admission-trend", "Monthly Admission Trend", "Intake analysis", "Track completed registrations by admission month."),

        Attendance("daily", "Daily Attendance Position", "Daily reports", "Review section-wise attendance status for one date."),
        Attendance("campus", "Campus Attendance Summary", "Summary reports", "Compare attendance status totals across campuses."),
        Attendance("grade", "Grade Attendance Summary", "Summary reports", "Review attendance position for each grade and section in a campus."),
        Attendance("section", "Section Attendance Summary", "Summary reports", "Inspect detailed attendance totals for a selected grade or section."),
        Attendance("status", "Attendance Status Distribution", "Analysis reports", "Analyze a configured attendance status across classes."),
        Attendance("absence", "Absence Type Analysis", "Analysis reports", "Identify sections containing non-present attendance records."),
        Attendance("present", "Present Attendance Analysis", "Analysis reports", "Compare recorded present counts and percentages by section."),
        Attendance("exceptions", "Attendance Exception Report", "Control reports", "Provide a daily follow-up list of sections with attendance exceptions."),
        Attendance("unmarked", "Unmarked Section Report", "Control reports", "Find active sections with no saved attendance in the selected period."),
        Attendance("perfect", "Perfect Attendance Sections", "Performance reports", "Identify sections whose recorded attendance contains only Present statuses."),
        Attendance("low", "Low Attendance Sections", "Performance reports", "Find sections below the selected recorded-present percentage."),
        Attendance("month", "Month-to-Date Attendance Position", "Period reports", "Review current-month attendance totals by campus, grade, and section."),
        Attendance("year", "Year-to-Date Attendance Position", "Period reports", "Review management-level attendance totals for the current year."),
        Attendance("range", "Custom Date-Range Attendance Position", "Period reports", "Generate an attendance crosstab for a custom date range."),

        Leave("request-register", "Leave Request Register", "Request reports", "Review the complete staff and student leave request register."),
        Leave("staff-register", "Staff Leave Request Register", "Request reports", "Review staff leave requests with workflow and proxy details."),
        Leave("student-register", "Student Leave Request Register", "Request reports", "Review student leave requests by type and decision state."),
        Leave("pending", "Pending Leave Requests", "Workflow controls", "Manage requests waiting at an approval or proxy stage."),
        Leave("approved", "Approved Leave Report", "Workflow controls", "Review confirmed staff and student leave for the selected period."),
        Leave("rejected", "Rejected Leave Report", "Workflow controls", "Audit rejected leave requests and recurring policy issues."),
        Leave("returned", "Returned Leave Requests", "Workflow controls", "Follow up requests requiring correction or resubmission."),
        Leave("proxy-pending", "Proxy Pending Requests", "Workflow controls", "Resolve staff requests awaiting proxy coverage acceptance."),
        Leave("upcoming", "Upcoming Approved/Pending Leave", "Operational controls", "Plan for approved or pending leave starting within 30 days."),
        Leave("current", "Currently On Leave", "Operational controls", "Review approved leave covering the current date."),
        Leave("long", "Long Duration Leave", "Operational controls", "Identify requests meeting the selected duration threshold."),
        Leave("proxy", "Proxy Coverage Report", "Operational controls", "Review staff requests with assigned proxy coverage."),
        Leave("evidence", "Leave Evidence Register", "Evidence controls", "Review leave requests containing supporting documents."),
        Leave("missing-evidence", "Missing Required Evidence", "Evidence controls", "Find requests requiring evidence that has not been attached."),
        Leave("status-summary", "Leave Status Summary", "Analysis reports", "Compare request counts and days by workflow status."),
        Leave("type-summary", "Leave Type Summary", "Analysis reports", "Compare leave demand across configured categories."),
        Leave("stage-summary", "Approval Stage Summary", "Analysis reports", "Locate leave approval workflow bottlenecks."),
        Leave("population-summary", "Staff vs Student Leave Summary", "Analysis reports", "Compare staff and student leave volume."),
        Leave("monthly-trend", "Monthly Leave Trend", "Analysis reports", "Review leave seasonality by request start month."),
        Leave("staff-balance", "Staff Leave Balance Register", "Staff balances", "Review staff entitlement, usage, reservations, and available days."),
        Leave("low-balance", "Low Staff Leave Balance", "Staff balances", "Identify staff balances at or below the available-day threshold."),
        Leave("exhausted", "Exhausted Staff Leave Balance", "Staff balances", "Find tracked staff balances with no available days."),
        Leave("reserved", "Reserved Staff Leave Balance", "Staff balances", "Reconcile staff days reserved by pending requests."),
        Leave("no-entitlement", "Missing Staff Entitlement", "Staff balances", "Find balance-tracked leave types with zero staff entitlement."),
        Leave("unused", "Unused Staff Entitlement", "Staff balances", "Find staff entitlement with no approved usage."),
        Leave("staff-type-utilization", "Staff Leave Type Utilization", "Staff balances", "Compare staff utilization across leave types."),
        Leave("designation-utilization", "Staff Designation Leave Summary", "Staff balances", "Compare leave usage across workforce designations."),
        Leave("student-usage", "Student Leave Usage Register", "Student usage", "Review student leave usage by grade, section, and type."),
        Leave("high-usage", "High Student Leave Usage", "Student usage", "Identify students meeting the approved-day threshold."),
        Leave("student-type-utilization", "Student Leave Type Summary", "Student usage", "Compare student approved and pending days by leave type."),
        Leave("grade-usage", "Grade Leave Usage Summary", "Student usage", "Compare student leave usage across grades."),
        Leave("section-usage", "Section Leave Usage Summary", "Student usage", "Compare student leave usage across grades and sections."),

        Timetable("timetable-register", "Timetable Register", "Operational reports", "Audit timetable structures, publication state, and assignment completeness."),
        Timetable("daily-class", "Daily Class Schedule", "Operational reports", "Review a selected class section period by period for one day."),
        Timetable("weekly-class", "Weekly Class Timetable", "Operational reports", "Review the full weekly schedule for a selected class section."),
        Timetable("teacher-daily", "Teacher Daily Schedule", "Operational reports", "Review one teacher's classes, subjects, rooms, and period times."),
        Timetable("room-daily", "Room Daily Schedule", "Operational reports", "Review classes occupying a selected room by day and period."),
        Timetable("period-allocation", "Period-wise Allocation", "Operational reports", "Review classes, teachers, subjects, and rooms assigned to each period."),
        Timetable("published", "Published Timetable Schedule", "Operational reports", "Inspect timetable slots released for portal use."),
        Timetable("class-day-flow", "Class Day Flow Report", "Flow reports", "Trace a class through subjects, teachers, and rooms chronologically."),
        Timetable("teacher-movement", "Teacher Movement Flow", "Flow reports", "Review teacher room and class transitions between successive periods."),
        Timetable("room-transition", "Room Transition Flow", "Flow reports", "Review successive room occupants and turnover gaps."),
        Timetable("subject-learning-flow", "Subject Learning Flow", "Flow reports", "Trace a subject's chronological placement across classes and periods."),
        Timetable("consecutive-teaching", "Consecutive Teaching Flow", "Flow reports", "Identify back-to-back teaching transitions affecting workload."),
        Timetable("teacher-conflict", "Teacher Double-Booking", "Conflict controls", "Find teachers assigned to multiple classes in the same period."),
        Timetable("room-conflict", "Room Double-Booking", "Conflict controls", "Find rooms assigned to multiple classes in the same period."),
        Timetable("section-conflict", "Section Period Collision", "Conflict controls", "Find sections represented by multiple timetable structures in one period."),
        Timetable("time-overlap", "Teacher Time Overlap Analysis", "Conflict controls", "Find teacher allocations whose actual times overlap."),
        Timetable("invalid-duration", "Invalid Slot Duration", "Conflict controls", "Find slots whose end time is not later than the start time."),
        Timetable("unassigned", "Unassigned Timetable Slots", "Coverage controls", "Find slots missing a subject or resolved teacher."),
        Timetable("missing-subject", "Missing Subject Assignments", "Coverage controls", "Find timetable slots without subject assignments."),
        Timetable("missing-teacher", "Missing Teacher Assignments", "Coverage controls", "Find subject slots without teacher allocations."),
        Timetable("missing-room", "Missing Room Assignments", "Coverage controls", "Find allocated teaching slots without room values."),
        Timetable("incomplete", "Incomplete Timetables", "Coverage controls", "Find timetable structures containing incomplete slots."),
        Timetable("unpublished", "Draft and Unpublished Timetables", "Coverage controls", "Review timetable structures not released for portal visibility."),
        Timetable("teacher-load", "Teacher Teaching Load", "Workload reports", "Compare teaching periods and hours across teachers."),
        Timetable("teacher-day-balance", "Teacher Daily Load Balance", "Workload reports", "Compare daily period spans and subject mixes by teacher."),
        Timetable("teacher-concentration", "Teacher Load Concentration", "Workload reports", "Identify teachers with concentrated periods in a day."),
        Timetable("designation-load", "Designation Workload Summary", "Workload reports", "Compare teaching workload across staff designations."),
        Timetable("room-occupancy", "Room Occupancy Report", "Resource and subject reports", "Measure room usage across days, sections, subjects, and periods."),
        Timetable("practical-room", "Practical and Lab Allocation", "Resource and subject reports", "Review practical subjects with assigned teachers, classes, and rooms."),
        Timetable("subject-allocation", "Subject Allocation Summary", "Resource and subject reports", "Compare subject distribution across the timetable."),
        Timetable("section-subject-coverage", "Section Subject Coverage", "Resource and subject reports", "Audit scheduled subject breadth and teaching coverage by section."),
        Timetable("period-utilization", "Period Utilization Analysis", "Analysis reports", "Compare allocated slots and utilization by period number."),
        Timetable("day-utilization", "Day Utilization Analysis", "Analysis reports", "Compare schedule density and teaching hours by weekday."),
        Timetable("grade-density", "Grade Schedule Density", "Analysis reports", "Compare average periods and hours across grades."),
        Timetable("section-completeness", "Section Timetable Completeness", "Analysis reports", "Review assignment completeness for every section timetable."),
        Timetable("subject-balance", "Subject Distribution Analysis", "Analysis reports", "Compare the relative period share and breadth of subjects."),
        Timetable("publication-analysis", "Timetable Publication Analysis", "Analysis reports", "Compare published and draft timetable readiness."),

        Exams("schedule-register", "Exam Schedule Register", "Operational reports", "Review the complete term examination schedule."),
        Exams("published-datesheet", "Published Datesheet", "Operational reports", "Review the authoritative released examination schedule."),
        Exams("term-register", "Exam Term Register", "Operational reports", "Review exam coverage and dates by class."),
        Exams("teacher-assignment", "Teacher Assignment Crosscheck", "Operational reports", "Cross-check exam responsibilities by teacher."),
        Exams("hall-inventory", "Exam Hall Inventory", "Operational reports", "Review hall capacity, allocation, and utilization."),
        Exams("marks-submission", "Marks Submission Flow", "Flow and workflow reports", "Track mark sheets from entry through approval."),
        Exams("unlocked-marks", "Marks Lock Audit", "Flow and workflow reports", "Find student marks that remain unlocked."),
        Exams("approval-pending", "Result Approval Pending", "Flow and workflow reports", "Find submitted marks awaiting approval."),
        Exams("report-publication", "Report Card Publication Flow", "Flow and workflow reports", "Compare generated and published result cards."),
        Exams("draft-schedule", "Draft Datesheet Flow", "Flow and workflow reports", "Find examination schedules not yet released."),
        Exams("marks-register", "Student Marks Register", "Marks and performance reports", "Review detailed student marks and grades."),
        Exams("subject-performance", "Subject-wise Performance", "Marks and performance reports", "Compare subject averages and pass rates."),
        Exams("class-performance", "Class-wise Performance", "Marks and performance reports", "Compare performance across classes."),
        Exams("grade-distribution", "Grade Distribution", "Marks and performance reports", "Review marks distributed across grade bands."),
        Exams("high-performers", "High Performers", "Marks and performance reports", "Identify top-ranked report-card outcomes."),
        Exams("low-performers", "Students Requiring Support", "Marks and performance reports", "Identify low outcomes requiring intervention."),
        Exams("marks-anomalies", "Marks Anomaly Report", "Marks and performance reports", "Find missing or out-of-range marks."),
        Exams("student-progress", "Student Progress Register", "Marks and performance reports", "Review ranked student result-card progress."),
        Exams("grade-scheme", "Grade Scheme Configuration", "Grading reports", "Review configured grade bands and points."),
        Exams("grade-coverage", "Grade Scale Coverage", "Grading reports", "Verify percentage coverage of grading scales."),
        Exams("grade-point-distribution", "Grade Point Distribution", "Grading reports", "Review awarded marks by grade point."),
        Exams("eligibility-rules", "Eligibility Rule Configuration", "Eligibility reports", "Review configured examination eligibility rules."),
        Exams("eligibility-summary", "Subject Eligibility Summary", "Eligibility reports", "Compare eligible and ineligible students by subject."),
        Exams("ineligible-students", "Ineligible Student Register", "Eligibility reports", "Review students failing eligibility checks."),
        Exams("attendance-ineligible", "Attendance-based Ineligibility", "Eligibility reports", "Find students below attendance requirements."),
        Exams("fee-clearance", "Fee Clearance Exceptions", "Eligibility reports", "Find eligibility evaluations with outstanding fees."),
        Exams("manual-overrides", "Manual Eligibility Overrides", "Eligibility reports", "Audit manually overridden eligibility decisions."),
        Exams("seating-plan", "Seating Plan Verification", "Seating and hall reports", "Verify student hall and seat assignments."),
        Exams("hall-utilization", "Hall Capacity Compliance", "Seating and hall reports", "Compare hall capacity with allocated seats."),
        Exams("seat-register", "Student Seat Register", "Seating and hall reports", "Review searchable examination seating assignments."),
        Exams("exam-publishing", "Exam Publishing Status", "Publication and controls", "Monitor published and draft examinations."),
        Exams("data-lock", "Marks Data Lock Status", "Publication and controls", "Review locked and approved mark rows."),
        Exams("teacher-gaps", "Unassigned Exam Responsibility", "Publication and controls", "Find scheduled exams without assigned teachers."),
        Exams("marks-entry-load", "Marks Entry Workload", "Publication and controls", "Compare marks-entry workload by teacher."),
        Exams("term-performance", "Term Performance Analysis", "Analysis and trends", "Compare class performance across a term."),
        Exams("exam-difficulty", "Exam Difficulty Index", "Analysis and trends", "Use averages and pass rates to assess difficulty."),
        Exams("attendance-performance", "Attendance vs Performance", "Analysis and trends", "Compare result performance by attendance band."),
        Exams("subject-popularity", "Subject Examination Coverage", "Analysis and trends", "Compare examination volume by subject."),
        Exams("result-publication", "Result Publication Analysis", "Analysis and trends", "Monitor published and draft result-card proportions."),

        Fees("invoice-register", "Fee Invoice Register", "Billing and invoicing", "Complete student invoice register with billed, paid, discount, and balance values."),
        Fees("monthly-billing", "Monthly Billing Summary", "Billing and invoicing", "Monthly invoice, student, discount, collection, and outstanding totals."),
        Fees("class-billing", "Class-wise Billing Summary", "Billing and invoicing", "Billed demand and collection performance by grade and section."),
        Fees("fee-head-billing", "Fee Head Billing Analysis", "Billing and invoicing", "Gross, discount, and net billing grouped by fee head."),
        Fees("category-analysis", "Fee Category Billing Analysis", "Billing and invoicing", "Billing contribution grouped by configured fee category."),
        Fees("discounted-invoices", "Discounted Invoice Register", "Billing and invoicing", "Invoices containing a billing discount before payment."),
        Fees("daily-collection", "Daily Fee Collection", "Collections and receipts", "Daily receipt, student, paid, allocation, and mode totals."),
        Fees("receipt-register", "Fee Receipt Register", "Collections and receipts", "Receipt-level collection register with allocation and receiver details."),
        Fees("mode-summary", "Payment Mode Summary", "Collections and receipts", "Collection and allocation totals by cash, bank, card, or configured mode."),
        Fees("collector-summary", "Cashier Collection Summary", "Collections and receipts", "Receipt volume and allocation performance by receiving staff member."),
        Fees("large-payments", "High-value Payment Register", "Collections and receipts", "Payments at or above a selected monetary threshold."),
        Fees("billing-flow", "Invoice Batch Flow", "Flow and workflow", "Monthly invoice batches from generation through their current workflow state."),
        Fees("status-summary", "Invoice Status Flow", "Flow and workflow", "Invoice counts, amounts, balances, and collection rates by workflow state."),
        Fees("allocation-flow", "Payment Allocation Flow", "Flow and workflow", "Receipt-level paid, allocated, and unallocated amounts."),
        Fees("unallocated", "Unallocated Payment Exceptions", "Flow and workflow", "Payments retaining an amount not applied to an invoice."),
        Fees("reversed", "Reversed Payment Audit", "Flow and workflow", "Reversed receipts with original collection and receiver details."),
        Fees("outstanding-summary", "Outstanding Fee Summary", "Dues and arrears", "Outstanding demand and collection performance by class."),
        Fees("overdue", "Overdue Student Register", "Dues and arrears", "Past-due student invoices that still carry a balance."),
        Fees("unpaid-invoices", "Fully Unpaid Invoice Register", "Dues and arrears", "Invoices with no payment and a remaining balance."),
        Fees("aging-summary", "Receivables Aging Summary", "Dues and arrears", "Outstanding balances grouped into current, 30, 60, 90, and over-90-day bands."),
        Fees("aging-detail", "Receivables Aging Detail", "Dues and arrears", "Invoice-level past-due detail for collection action."),
        Fees("high-value-dues", "High-value Defaulter Register", "Dues and arrears", "Outstanding invoices at or above the selected amount."),
        Fees("concession-register", "Student Concession Register", "Concessions and discounts", "Student concessions with fee head, value type, approver, and active state."),
        Fees("concession-summary", "Concession Type Summary", "Concessions and discounts", "Concession records and values grouped by type and value method."),
        Fees("concession-approval", "Concession Approval Review", "Concessions and discounts", "Concessions with approving staff and activation state."),
        Fees("structure-register", "Fee Structure Register", "Fee structures", "Configured fee heads, amounts, frequencies, classes, and effective periods."),
        Fees("structure-category", "Fee Structure by Category", "Fee structures", "Structure counts and amounts grouped by fee category."),
        Fees("frequency-analysis", "Fee Frequency Analysis", "Fee structures", "Configured amounts summarized by monthly, annual, or other frequency."),
        Fees("effective-structure", "Effective Fee Structure Control", "Fee structures", "Effective-from, effective-to, and active status for every structure."),
        Fees("student-ledger", "Student Fee Ledger", "Student and family ledgers", "Chronological debit and credit entries with source references."),
        Fees("ledger-control", "Ledger Entry Control Summary", "Student and family ledgers", "Ledger debits, credits, and net movement by entry type."),
        Fees("family-account", "Family Account Summary", "Student and family ledgers", "Family-level student count, credit limit, billed, paid, and outstanding values."),
        Fees("family-outstanding", "Family Outstanding Analysis", "Student and family ledgers", "Family accounts ranked by outstanding amount."),
        Fees("batch-control", "Billing Batch Control Totals", "Controls and reconciliation", "Generated batch student, invoice, and monetary control totals."),
        Fees("collection-reconciliation", "Collection Allocation Reconciliation", "Controls and reconciliation", "Paid amounts compared with invoice allocations and unapplied balances."),
        Fees("ledger-reconciliation", "Ledger Debit Credit Reconciliation", "Controls and reconciliation", "Ledger debit and credit movement by transaction type."),
        Fees("receipt-sequence", "Receipt Control Register", "Controls and reconciliation", "Chronological receipt register for sequence and reference review."),
        Fees("collection-trend", "Collection Trend Analysis", "Analysis and trends", "Daily collection, allocation, student, and payment-mode trends."),
        Fees("collection-efficiency", "Class Collection Efficiency", "Analysis and trends", "Billed, paid, outstanding, and collection percentage by class."),
        Fees("fee-mix", "Fee Revenue Mix Analysis", "Analysis and trends", "Net billed contribution and share by fee head."),
        Fees("discount-impact", "Discount and Concession Impact", "Analysis and trends", "Discounted invoices for analysis of gross-to-net demand impact."),
        Fees("family-exposure", "Family Credit Exposure", "Analysis and trends", "Family credit limits, current balances, and outstanding exposure."),

        Accounting("trial-balance", "Trial Balance", "Financial statements", "Debit, credit, and normal-balance position for every transacting account."),
        Accounting("balance-sheet", "Balance Sheet Account Schedule", "Financial statements", "Asset, liability, and equity account balances for the selected period."),
        Accounting("income-statement", "Income Statement Account Schedule", "Financial statements", "Revenue and expense account balances for the selected period."),
        Accounting("revenue-statement", "Revenue Account Statement", "Financial statements", "Revenue account movement and contribution to recorded income."),
        Accounting("expense-statement", "Expense Account Statement", "Financial statements", "Expense account movement and contribution to recorded expenditure."),
        Accounting("revenue-expense", "Revenue and Expense Comparison", "Financial statements", "Detailed revenue and expense account balances in one schedule."),
        Accounting("journal-register", "General Journal Register", "Journals and books", "Journal-level register with source, line count, debit, credit, variance, and state."),
        Accounting("journal-lines", "Detailed Journal Lines", "Journals and books", "Account-by-account debit and credit lines with source and student context."),
        Accounting("daily-book", "Daily Journal Book", "Journals and books", "Daily journal volume, line count, debit, credit, and source coverage."),
        Accounting("cash-book", "Cash Book", "Journals and books", "Journal lines posted to configured cash accounts."),
        Accounting("bank-book", "Bank Book", "Journals and books", "Journal lines posted to configured bank accounts."),
        Accounting("student-journal", "Student-linked Journal Register", "Journals and books", "Journal lines carrying a student accounting dimension."),
        Accounting("high-value-journals", "High-value Journal Register", "Journals and books", "Journal lines belonging to entries above the selected debit threshold."),
        Accounting("account-ledger", "General Ledger by Account", "Ledgers and balances", "Debit, credit, and normal balance summarized by account."),
        Accounting("account-type-movement", "Account Type Movement", "Ledgers and balances", "Movements summarized across asset, liability, equity, revenue, and expense accounts."),
        Accounting("top-accounts", "Largest Account Balances", "Ledgers and balances", "Accounts ranked by absolute normal-balance movement."),
        Accounting("dormant-accounts", "Dormant Account Register", "Ledgers and balances", "Chart accounts with no journal movement in the selected period."),
        Accounting("student-ledger", "Student Accounting Ledger", "Ledgers and balances", "Chronological student charges, credits, references, and running balance."),
        Accounting("student-balance", "Student Balance Summary", "Ledgers and balances", "Student-level charges, credits, and outstanding accounting balance."),
        Accounting("student-credit-balances", "Student Credit Balance Register", "Ledgers and balances", "Students whose ledger credits exceed charges in the selected period."),
        Accounting("high-student-balances", "High Student Balance Register", "Ledgers and balances", "Student ledger balances at or above the selected threshold."),
        Accounting("ledger-entry-summary", "Student Ledger Entry Summary", "Ledgers and balances", "Ledger debit, credit, and net movement grouped by entry type."),
        Accounting("posting-status-flow", "Source Posting Status Flow", "Flow and workflow", "Operational sources grouped by transaction type and posting state."),
        Accounting("source-posting-summary", "Source-to-Journal Posting Summary", "Flow and workflow", "Invoice, receipt, and expense posting counts, amounts, and completion rates."),
        Accounting("unposted-sources", "Unposted Source Exceptions", "Flow and workflow", "Operational transactions that do not yet reference a posted journal."),
        Accounting("high-value-unposted", "High-value Unposted Sources", "Flow and workflow", "Unposted operational transactions above the selected amount."),
        Accounting("journal-status-flow", "Journal Status Flow", "Flow and workflow", "Journal volume, lines, values, and reversals by status."),
        Accounting("reversal-register", "Journal Reversal Flow", "Flow and workflow", "Original and reversal journal lines with source and account detail."),
        Accounting("period-status", "Accounting Period Status", "Flow and workflow", "Open, closed, and locked periods with closure metadata."),
        Accounting("unbalanced-journals", "Unbalanced Journal Exceptions", "Controls and reconciliation", "Journal entries where total debit and credit do not agree."),
        Accounting("duplicate-source", "Duplicate Source Posting Review", "Controls and reconciliation", "Operational source identifiers linked to more than one journal."),
        Accounting("posting-profile", "Posting Profile Configuration", "Controls and reconciliation", "Operational profile keys mapped to accounts by global or campus scope."),
        Accounting("source-control", "Source Posting Control Register", "Controls and reconciliation", "Source transactions with amount, state, and posted journal reference."),
        Accounting("debit-credit-control", "Debit Credit Control by Account", "Controls and reconciliation", "Account-level debit, credit, and normal-balance movement."),
        Accounting("student-gl-control", "Student Ledger to GL Control", "Controls and reconciliation", "Student-linked journal lines for comparison with student ledger entries."),
        Accounting("audit-trail", "Finance Audit Trail", "Controls and reconciliation", "Finance entity changes with action, actor, timestamp, campus, and details."),
        Accounting("monthly-movement", "Monthly Accounting Movement", "Analysis and trends", "Monthly journal, account, debit, credit, and source movement."),
        Accounting("source-monthly-trend", "Source Posting Trend", "Analysis and trends", "Monthly source amount and posting completion by transaction type."),
        Accounting("source-volume", "Journal Source Analysis", "Analysis and trends", "Journal values and reversal counts grouped by source type."),
        Accounting("campus-journals", "Campus Accounting Analysis", "Analysis and trends", "Journal volume, lines, values, sources, and reversals by campus."),
        Accounting("account-concentration", "Account Balance Concentration", "Analysis and trends", "Largest account balances ranked by absolute movement."),
        Accounting("student-balance-analysis", "Student Balance Exposure", "Analysis and trends", "Student balances ranked by accounting exposure."),

        Expenses("expense-register", "Expense Transaction Register", "Expense registers", "Complete expense register with category, campus, vendor, amount, payment mode, reference, and posting state."),
        Expenses("category-register", "Expense Register by Category", "Expense registers", "Expense-level activity focused on one or all configured categories."),
        Expenses("vendor-register", "Expense Register by Vendor", "Expense registers", "Vendor-specific expense transactions and payment references."),
        Expenses("payment-register", "Expense Register by Payment Mode", "Expense registers", "Expense detail grouped through cash, bank, and configured payment channels."),
        Expenses("high-value", "High-value Expense Register", "Expense registers", "Expenses at or above the selected review threshold."),
        Expenses("missing-reference", "Missing Reference Register", "Expense registers", "Expenses without a payment or source reference number."),
        Expenses("missing-vendor", "Unspecified Vendor Register", "Expense registers", "Expenses recorded without a vendor name."),
        Expenses("unposted", "Unposted Expense Register", "Expense registers", "Expense transactions without a linked accounting journal."),
        Expenses("daily-summary", "Daily Expense Summary", "Summaries and analysis", "Daily transaction count, spend, average, range, and posting completion."),
        Expenses("monthly-summary", "Monthly Expense Summary", "Summaries and analysis", "Monthly expense totals and posting coverage."),
        Expenses("category-summary", "Expense Category Analysis", "Summaries and analysis", "Spend, transaction range, posting count, and contribution by category."),
        Expenses("campus-summary", "Campus Expense Comparison", "Summaries and analysis", "Expense volume, averages, range, and share across campuses."),
        Expenses("vendor-summary", "Vendor Spend Summary", "Summaries and analysis", "Vendor transaction volume, total, average, range, and spend contribution."),
        Expenses("payment-mix", "Payment Mode Mix", "Summaries and analysis", "Expense distribution and contribution by payment channel."),
        Expenses("staff-summary", "Expense Creator Summary", "Summaries and analysis", "Expense volume and value by creating staff member."),
        Expenses("posting-status", "Expense Posting Status Summary", "Summaries and analysis", "Expense counts and amounts grouped by accounting posting state."),
        Expenses("approval-register", "Expense Approval Register", "Approval flow", "All expense approval requests with policy, stage, status, amount, and elapsed days."),
        Expenses("pending-approvals", "Pending Expense Approvals", "Approval flow", "Requests still waiting at an approval stage."),
        Expenses("approved-approvals", "Approved Expense Requests", "Approval flow", "Completed approved requests and their turnaround."),
        Expenses("rejected-returned", "Rejected and Returned Expenses", "Approval flow", "Requests rejected or returned for correction."),
        Expenses("approval-sla", "Approval SLA Exceptions", "Approval flow", "Requests whose elapsed approval time meets or exceeds the selected days."),
        Expenses("multi-stage", "Multi-stage Expense Approvals", "Approval flow", "Requests routed through more than one approval stage."),
        Expenses("stage-progress", "Approval Stage Progress", "Approval flow", "Request value and outcomes grouped by the current or completed stage."),
        Expenses("approval-status-flow", "Expense Approval Status Flow", "Approval flow", "Counts and amounts across pending, approved, rejected, and returned states."),
        Expenses("decision-register", "Approval Decision Register", "Approval flow", "Stage-level decisions with approver, permission, amount, date, and remarks."),
        Expenses("approver-activity", "Expense Approver Activity", "Approval flow", "Decision volume, outcomes, covered value, and permissions by approver."),
        Expenses("policy-utilization", "Approval Policy Utilization", "Approval flow", "Request counts, values, outcomes, and turnaround by policy."),
        Expenses("posting-flow", "Expense-to-Journal Posting Flow", "Posting and reconciliation", "Expense source values reconciled to linked accounting journals."),
        Expenses("journal-reconciliation", "Expense Journal Reconciliation", "Posting and reconciliation", "Journal debit-credit totals compared with each expense source amount."),
        Expenses("journal-lines", "Expense Journal Line Register", "Posting and reconciliation", "Account-level debit and credit lines for expense-sourced journals."),
        Expenses("gl-impact", "GL Account Expense Impact", "Posting and reconciliation", "Expense journal count, debit, credit, net, and contribution by account."),
        Expenses("unbalanced-journals", "Unbalanced Expense Journal Exceptions", "Posting and reconciliation", "Expense journals where debit and credit totals do not agree."),
        Expenses("multi-line-journals", "Multi-line Expense Journal Review", "Posting and reconciliation", "Expense journals at or above a selected line-count threshold."),
        Expenses("posting-lag", "Expense Posting Delay Exceptions", "Posting and reconciliation", "Expense journals posted at or beyond the selected elapsed days."),
        Expenses("category-account", "Category to Account Mapping", "Posting and reconciliation", "Expense category account mappings with active state and posting readiness."),
        Expenses("duplicate-expenses", "Possible Duplicate Expenses", "Controls and compliance", "Same-date, same-vendor, same-amount groups requiring review."),
        Expenses("data-quality", "Expense Data Quality Exceptions", "Controls and compliance", "Expenses missing vendor, reference, or description fields."),
        Expenses("audit-trail", "Expense Workflow Audit Trail", "Controls and compliance", "Submitted and decision events with actor, time, campus, and payload detail."),
        Expenses("high-cash", "High-value Cash Expense Review", "Controls and compliance", "Cash expenses at or above the selected control threshold."),
        Expenses("policy-register", "Expense Approval Policy Register", "Controls and compliance", "Policy scope, value bands, stages, state, and actual utilization."),
        Expenses("posting-queue", "Outstanding Expense Posting Queue", "Controls and compliance", "Approved expense transactions not yet linked to a journal."),
        Expenses("category-trend", "Expense Category Trend", "Management trends", "Monthly count, spend, average, vendor coverage, and posting rate by category."),
        Expenses("campus-trend", "Campus Expense Trend", "Management trends", "Monthly expense movement and posting rate by campus."),
        Expenses("expense-growth", "Overall Expense Movement", "Management trends", "Monthly expense volume, spend, averages, vendor count, and posting rate."),
        Expenses("vendor-concentration", "Vendor Concentration Analysis", "Management trends", "Top vendors ranked by spend with category, campus, and total-spend concentration."),
        Expenses("top-spend", "Largest Expense Transactions", "Management trends", "Top N individual expenses ranked by amount."),

        Payroll("run-register", "Payroll Run Register", "Payroll run registers", "Complete payroll run register with campus, month, status, employee count, exceptions, and totals."),
        Payroll("run-by-status", "Payroll Runs by Status", "Payroll run registers", "Payroll runs filtered to a single workflow status."),
        Payroll("run-by-campus", "Payroll Runs by Campus", "Payroll run registers", "Payroll runs scoped to one or all campuses."),
        Payroll("high-value-runs", "High-Value Payroll Runs", "Payroll run registers", "Payroll runs at or above the selected net payable threshold."),
        Payroll("draft-runs", "Draft Payroll Runs Register", "Payroll run registers", "Payroll runs still in draft and not yet calculated."),
        Payroll("pending-submission", "Calculated Awaiting Submission", "Payroll run registers", "Calculated payroll runs not yet submitted for approval."),
        Payroll("exception-runs", "Payroll Exception Register", "Payroll run registers", "Payroll runs with one or more unresolved employee exceptions."),
        Payroll("empty-runs", "Empty Payroll Run Register", "Payroll run registers", "Payroll runs with zero employees calculated."),
        Payroll("employee-register", "Employee Payroll Register", "Employee payroll registers", "Complete employee-level payroll register with basic, gross, deductions, and net pay."),
        Payroll("employee-by-designation", "Employee Payroll by Designation", "Employee payroll registers", "Employee payroll results grouped through one or all designations."),
        Payroll("employee-by-campus", "Employee Payroll by Campus", "Employee payroll registers", "Employee payroll results scoped to one or all campuses."),
        Payroll("high-salary", "High-Salary Employee Register", "Employee payroll registers", "Employees whose net pay is at or above the selected threshold."),
        Payroll("exception-detail", "Payroll Exception Detail", "Employee payroll registers", "Employee payroll lines with an unresolved calculation exception."),
        Payroll("zero-net", "Zero or Negative Net Pay Register", "Employee payroll registers", "Employee payroll lines where net pay is zero or negative."),
        Payroll("earning-detail", "Earning Component Detail Register", "Employee payroll registers", "Employee-level earning component amounts with source description."),
        Payroll("deduction-detail", "Deduction Component Detail Register", "Employee payroll registers", "Employee-level deduction component amounts with source description."),
        Payroll("monthly-summary", "Monthly Payroll Summary", "Summaries and analysis", "Monthly run count, employee count, and payroll totals."),
        Payroll("campus-summary", "Campus Payroll Comparison", "Summaries and analysis", "Payroll run volume, employees, and totals across campuses."),
        Payroll("designation-analysis", "Designation-wise Payroll Analysis", "Summaries and analysis", "Employee count and payroll totals grouped by designation."),
        Payroll("component-contribution", "Component Contribution Analysis", "Summaries and analysis", "Occurrence count, total amount, and contribution share by salary component."),
        Payroll("average-salary", "Average Salary Analysis", "Summaries and analysis", "Average basic, gross, deduction, and net pay by campus."),
        Payroll("gross-net-ratio", "Gross-to-Net Ratio Analysis", "Summaries and analysis", "Monthly gross and net payroll totals with the net-to-gross ratio."),
        Payroll("deduction-ratio", "Deduction Ratio Analysis", "Summaries and analysis", "Monthly deduction totals as a percentage of gross payroll."),
        Payroll("status-summary", "Status-wise Payroll Summary", "Summaries and analysis", "Run count, employees, and totals grouped by workflow status."),
        Payroll("approval-register", "Payroll Approval Register", "Approval flow", "All payroll approval requests with policy, stage, status, amount, and elapsed days."),
        Payroll("pending-approvals", "Pending Payroll Approvals", "Approval flow", "Requests still waiting at an approval stage."),
        Payroll("approved-runs", "Approved Payroll Runs", "Approval flow", "Completed approved payroll requests and their turnaround."),
        Payroll("rejected-returned", "Rejected and Returned Payroll Runs", "Approval flow", "Requests rejected or returned for correction."),
        Payroll("approval-sla", "Approval SLA Exceptions", "Approval flow", "Requests whose elapsed approval time meets or exceeds the selected days."),
        Payroll("multi-stage", "Multi-stage Payroll Approvals", "Approval flow", "Requests routed through more than one approval stage."),
        Payroll("stage-progress", "Approval Stage Progress", "Approval flow", "Request value and outcomes grouped by the current or completed stage."),
        Payroll("approval-status-flow", "Payroll Approval Status Flow", "Approval flow", "Counts and amounts across pending, approved, rejected, and returned states."),
        Payroll("decision-register", "Approval Decision Register", "Approval flow", "Stage-level decisions with approver, permission, amount, date, and remarks."),
        Payroll("approver-activity", "Payroll Approver Activity", "Approval flow", "Decision volume, outcomes, covered value, and permissions by approver."),
        Payroll("policy-utilization", "Approval Policy Utilization", "Approval flow", "Request counts, values, outcomes, and turnaround by policy."),
        Payroll("zero-salary", "Zero Basic Salary Exceptions", "Controls and compliance", "Employee payroll lines calculated from a zero or missing base salary."),
        Payroll("missing-components", "Missing Component Configuration Register", "Controls and compliance", "Employee payroll lines with no salary component applied."),
        Payroll("duplicate-runs", "Duplicate Active Run Detection", "Controls and compliance", "Same campus and month combinations with more than one active payroll run."),
        Payroll("stale-runs", "Unapproved Payroll Runs Aging", "Controls and compliance", "Draft, calculated, or returned runs open beyond the selected number of days."),
        Payroll("component-config", "Payroll Component Configuration Register", "Controls and compliance", "Salary component codes, calculation rules, default values, and active state."),
        Payroll("audit-trail", "Payroll Workflow Audit Trail", "Controls and compliance", "Created, calculated, submitted, and decision events with actor, time, campus, and payload detail."),
        Payroll("cost-trend", "Payroll Cost Trend", "Management trends", "Monthly run count, employees, gross, deductions, net, and net ratio."),
        Payroll("campus-share-trend", "Campus Payroll Share Trend", "Management trends", "Monthly employee count, net payroll, and campus share of total net payroll."),
        Payroll("component-cost-trend", "Component Cost Trend", "Management trends", "Monthly earning and deduction component totals and their share of payroll cost."),
        Payroll("headcount-trend", "Headcount Trend", "Management trends", "Monthly run count, employees calculated, exceptions, and exception rate."),
        Payroll("approval-turnaround-trend", "Approval Turnaround Trend", "Management trends", "Monthly approval request volume, outcomes, and average turnaround days."),

        Communication("broadcast-register", "Broadcast Register", "Broadcast workflow and controls", "Complete broadcast register with recipients, channels, workflow, attachments, and delivery outcomes."),
        Communication("broadcast-flow", "Broadcast Workflow Flow", "Broadcast workflow and controls", "Broadcast counts, audience, sent, failed, and approval timing across workflow stages."),
        Communication("draft-rework", "Draft and Rework Broadcasts", "Broadcast workflow and controls", "Campaigns requiring preparation or correction before submission."),
        Communication("pending-approval", "Pending Broadcast Approvals", "Broadcast workflow and controls", "Submitted broadcasts awaiting authorized review."),
        Communication("approved", "Approved Broadcast Register", "Broadcast workflow and controls", "Approved campaigns ready for queueing and controlled delivery."),
        Communication("queued-sent", "Queued and Sent Broadcasts", "Broadcast workflow and controls", "Campaigns progressed to provider queue or completed delivery."),
        Communication("type-analysis", "Broadcast Type Analysis", "Broadcast workflow and controls", "Campaign volume, audience, delivery, and failure grouped by broadcast type."),
        Communication("creator-analysis", "Broadcast Creator Analysis", "Broadcast workflow and controls", "Campaign workload, reach, delivery, and approval timing by creator."),
        Communication("approval-turnaround", "Broadcast Approval Turnaround", "Broadcast workflow and controls", "Submitted-to-reviewed timing and outcomes grouped by reviewer."),
        Communication("attachment-exceptions", "Attachment Review Exceptions", "Broadcast workflow and controls", "Broadcasts with pending or rejected student document attachments."),
        Communication("delivery-ledger", "Communication Delivery Ledger", "Delivery flow and channel performance", "Recipient-level queue ledger with channel, source, timing, status, and error."),
        Communication("delivery-flow", "Delivery Status Flow", "Delivery flow and channel performance", "Volume and recipients across pending, sent, delivered, and failed delivery states."),
        Communication("failed-deliveries", "Failed Delivery Register", "Delivery flow and channel performance", "Failed queue items with recipients, source workflows, and provider errors."),
        Communication("pending-deliveries", "Pending Delivery Queue", "Delivery flow and channel performance", "Pending and queued messages awaiting provider completion."),
        Communication("channel-performance", "Channel Performance Analysis", "Delivery flow and channel performance", "Success, failure, volume, recipients, and latency by channel."),
        Communication("daily-trend", "Daily Delivery Trend", "Delivery flow and channel performance", "Daily communication volume, success, failure, and latency trend."),
        Communication("monthly-trend", "Monthly Delivery Trend", "Delivery flow and channel performance", "Monthly channel traffic and delivery outcomes for capacity planning."),
        Communication("source-analysis", "Delivery Source Module Analysis", "Delivery flow and channel performance", "Queue volume and outcomes grouped by originating BelbeTros365 workflow."),
        Communication("recipient-analysis", "Recipient Type Delivery Analysis", "Delivery flow and channel performance", "Delivery outcomes for students, parents, staff, and person-level recipients."),
        Communication("latency-exceptions", "Delivery Latency Exceptions", "Delivery flow and channel performance", "Messages whose scheduled-to-sent minutes meet the selected threshold."),
        Communication("audience-directory", "Recipient Group Directory", "Audience and notice engagement", "Reusable audience groups with scope, composition, contactability, and activity."),
        Communication("audience-composition", "Audience Composition Analysis", "Audience and notice engagement", "Student, parent, staff, contact, and contactability mix for each recipient group."),
        Communication("inactive-audiences", "Inactive Recipient Groups", "Audience and notice engagement", "Inactive reusable groups retained for history but unavailable to new workflows."),
        Communication("contactability-exceptions", "Audience Contactability Exceptions", "Audience and notice engagement", "Groups where total contactable membership is below total membership."),
        Communication("notice-register", "Notice Publication Register", "Audience and notice engagement", "Notice schedule, audience, publication, pinned state, views, and lifecycle."),
        Communication("published-notices", "Published Notice Register", "Audience and notice engagement", "Published school notices with audience and recorded engagement."),
        Communication("notice-reach", "Notice Reach Analysis", "Audience and notice engagement", "Notice counts and views grouped by target audience."),
        Communication("notice-lifecycle", "Notice Lifecycle Analysis", "Audience and notice engagement", "Live, upcoming, expired, and unpublished notice control details."),
        Communication("conversation-register", "Communication Conversation Register", "Conversations and response service", "Parent-teacher and public inquiry threads with activity and response timing."),
        Communication("parent-teacher", "Parent-Teacher Conversation Report", "Conversations and response service", "Subject-linked parent-teacher conversation activity and response timing."),
        Communication("public-inquiries", "Public Inquiry Register", "Conversations and response service", "Public portal inquiries with sender, subject, status, replies, and response time."),
        Communication("open-inquiries", "Open Public Inquiries", "Conversations and response service", "Public inquiries still open for school response or closure."),
        Communication("unanswered", "Unanswered Conversation Exceptions", "Conversations and response service", "Threads without recorded message or reply activity."),
        Communication("response-exceptions", "Response Time Exceptions", "Conversations and response service", "Threads whose first-response minutes meet the selected threshold."),
        Communication("executive-summary", "Communication Executive Summary", "Analysis and governance", "Cross-channel workflow, reach, delivery, notice, audience, and conversation indicators."),
        Communication("broadcast-conversion", "Broadcast-to-Delivery Conversion", "Analysis and governance", "Per-campaign recipients compared with queued, sent, and failed delivery outcomes."),
        Communication("failure-channel", "Delivery Failure Rate by Channel", "Analysis and governance", "Channel-level failure concentration, success rate, and latency."),
        Communication("campaign-reach", "Campaign Reach Analysis", "Analysis and governance", "Audience, sent, failed, and workflow outcomes grouped by campaign subject."),
        Communication("stale-workflow", "Stale Broadcast Workflow", "Analysis and governance", "Unfinished broadcasts not updated within the selected number of days."),
        Communication("scheduled-exceptions", "Missed Schedule Exceptions", "Analysis and governance", "Past-scheduled broadcasts that have not reached queued or sent status."),
        Communication("high-volume-audiences", "High-volume Audience Control", "Analysis and governance", "Recipient groups meeting the selected membership threshold."),

        MasterData("campus-register", "Campus Location Register", "Campus and sites", "Review configured school campuses with location and activity state."),
        MasterData("campus-summary", "Campus Master Summary", "Campus and sites", "Compare section, staff, warehouse, and configured capacity totals by campus."),
        MasterData("academic-year-register", "Academic Year Register", "Academic structure", "Review current and historical academic-year date ranges and lifecycle state."),
        MasterData("grade-register", "Grade Level Register", "Academic structure", "Review grade ordering, section coverage, capacity, and activity state."),
        MasterData("section-register", "Section Register", "Academic structure", "Audit campus and grade section setup with configured capacity."),
        MasterData("section-capacity", "Section Capacity Analysis", "Academic structure", "Compare configured section and seat capacity by campus and grade."),
        MasterData("subject-register", "Subject Curriculum Register", "Curriculum", "Review subject codes, marks configuration, practical classification, and state."),
        MasterData("subject-type-analysis", "Subject Type Analysis", "Curriculum", "Compare theory and practical subject counts with marks ranges."),
        MasterData("designation-register", "Staff Designation Register", "Staffing", "Review designation categories, teaching classification, and staff utilization."),
        MasterData("staff-register", "Staff Directory", "Staffing", "Review staff identity, campus, designation, employment, and activity state."),
        MasterData("teaching-staff", "Teaching Staff Register", "Staffing", "Review teaching staff contact and assignment-ready directory data."),
        MasterData("staff-designation-analysis", "Staff by Designation", "Staffing", "Compare headcount and salary basis grouped by designation."),
        MasterData("staff-campus-analysis", "Staff Distribution by Campus", "Staffing", "Compare teaching and non-teaching headcount across campuses."),
        MasterData("category-register", "Inventory Category Register", "Inventory setup", "Review category hierarchy, child categories, and activity state."),
        MasterData("supplier-register", "Supplier Directory", "Procurement setup", "Review supplier contacts and activity state before procurement."),
        MasterData("supplier-contact", "Supplier Contact Completeness", "Procurement setup", "Identify missing contact person, phone, or email details by supplier."),
        MasterData("warehouse-register", "Warehouse and Storage Register", "Inventory setup", "Review campus warehouse locations and activity state.")
    });

    /// <summary>
    /// Keeps the entries whose ModuleId equals the argument under an ordinal, case-insensitive
    /// comparison, so an argument that differs from a stored identifier only in letter case still
    /// matches. Where preserves catalog order, and every module's entries are numbered in that
    /// order, so the result comes out in ascending sequence number. Each call scans the whole
    /// catalog and returns a new array; nothing is cached. An identifier that matches nothing
    /// produces an empty array rather than null. Provided each entry's ModuleId is non-null, a null
    /// argument also matches nothing.
    /// </summary>
    public static IReadOnlyList<ReportPreviewDefinition> ForModule(string moduleId) => Reports.Where(report => report.ModuleId.Equals(moduleId, StringComparison.OrdinalIgnoreCase)).ToArray();
    /// <summary>
    /// Works like ForModule but compares ProductModuleId, again ordinal and ignoring case,
    /// returning a new array in catalog order on every call and an empty one when nothing matches.
    /// If several modules share a ProductModuleId, the result holds each module's entries as a
    /// consecutive block in list order, and each block restarts its numbering at 0. Sequence
    /// numbers alone are then not unique within the result, so callers grouping or sorting it need
    /// the module identifier as well.
    /// </summary>
    public static IReadOnlyList<ReportPreviewDefinition> ForProductModule(string productModuleId) => Reports.Where(report => report.ProductModuleId.Equals(productModuleId, StringComparison.OrdinalIgnoreCase)).ToArray();

    /// <summary>
    /// Creates a Shop entry through target-typed new, with nine positional arguments: the fixed
    /// identifiers "shop" and "inventory", the label "Shop Management", the shared route
    /// "/shop/reports", the caller's four strings, and the counter value. The postfix increment
    /// passes the value from before the increment. The first call gets 0 and the second,
    /// invoice-register, gets 1 and leaves ShopIndex at 2. Every Shop entry shares the same route,
    /// so the key is what tells them apart.
    /// </summary>
    private static ReportPreviewDefinition Shop(string key, string name, string category, string purpose) => new("shop", "inventory", "Shop Management", "/shop/reports", key, name, category, purpose, ShopIndex++);
    /// <summary>
    /// Same pattern as the Shop helper, with "purchase", the label "Purchase Management" and the
    /// route "/purchase/reports". Its second fixed identifier, "inventory", is the same one Shop
    /// and Store pass. Example: outstanding is the fifth Purchase call, so it receives 4 and leaves
    /// PurchaseIndex at 5.
    /// </summary>
    private static ReportPreviewDefinition Purchase(string key, string name, string category, string purpose) => new("purchase", "inventory", "Purchase Management", "/purchase/reports", key, name, category, purpose, PurchaseIndex++);
    /// <summary>
    /// Builds Store entries with "store", "inventory", the label "Store Management" and the route
    /// "/store/reports". The same label also appears as the owner of master-data entries in the
    /// "Inventory setup" category. Example: stock-position is the twelfth Store call, so it
    /// receives 11.
    /// </summary>
    private static ReportPreviewDefinition Store(string key, string name, string category, string purpose) => new("store", "inventory", "Store Management", "/store/reports", key, name, category, purpose, StoreIndex++);
    /// <summary>
    /// Builds Admissions entries. Here the two fixed identifiers are the same value, "admissions",
    /// and the route is "/admissions/reports". Example: stale is the twelfth call in this module
    /// and receives 11.
    /// </summary>
    private static ReportPreviewDefinition Admissions(string key, string name, string category, string purpose) => new("admissions", "admissions", "Admissions", "/admissions/reports", key, name, category, purpose, AdmissionsIndex++);
    /// <summary>
    /// Builds Attendance entries, with "attendance" for both identifiers and the route
    /// "/attendance/reports". Example: low is the eleventh Attendance call and receives 10.
    /// </summary>
    private static ReportPreviewDefinition Attendance(string key, string name, string category, string purpose) => new("attendance", "attendance", "Attendance", "/attendance/reports", key, name, category, purpose, AttendanceIndex++);
    /// <summary>
    /// Builds Leave entries. Both identifiers are "leave-management", and the route
    /// "/leave-management/reports" mirrors them. Example: upcoming is the ninth Leave call, so it
    /// receives 8 and leaves LeaveIndex at 9.
    /// </summary>
    private static ReportPreviewDefinition Leave(string key, string name, string category, string purpose) => new("leave-management", "leave-management", "Leave Management", "/leave-management/reports", key, name, category, purpose, LeaveIndex++);
    /// <summary>
    /// Builds Timetable entries with "timetable" as the first identifier but "academics" as the
    /// second. This pairing differs from the modules whose two identifiers match. "Timetable" is
    /// also the owner label that master-data entries in the academic-structure and curriculum
    /// categories receive. Example: teacher-conflict receives 12.
    /// </summary>
    private static ReportPreviewDefinition Timetable(string key, string name, string category, string purpose) => new("timetable", "academics", "Timetable", "/timetable/reports", key, name, category, purpose, TimetableIndex++);
    /// <summary>
    /// Builds Exams entries with "exams" for both identifiers and the route "/exams/reports".
    /// Example: seating-plan is the twenty-eighth Exams call, so it receives 27.
    /// </summary>
    private static ReportPreviewDefinition Exams(string key, string name, string category, string purpose) => new("exams", "exams", "Exams", "/exams/reports", key, name, category, purpose, ExamsIndex++);
    /// <summary>
    /// Builds Fees entries with "fees" and "finance". The route "/fees/reports" sits at the top
    /// level, whereas Accounting, Expenses and Payroll, which also pass "finance", use routes under
    /// "/finance/". Example: aging-summary receives 19.
    /// </summary>
    private static ReportPreviewDefinition Fees(string key, string name, string category, string purpose) => new("fees", "finance", "Fee Management", "/fees/reports", key, name, category, purpose, FeesIndex++);
    /// <summary>
    /// Builds Accounting entries with "accounting", "finance" and the nested route
    /// "/finance/accounting/reports". Example: trial-balance is the first Accounting call, so it
    /// receives 0 and moves AccountingIndex to 1.
    /// </summary>
    private static ReportPreviewDefinition Accounting(string key, string name, string category, string purpose) => new("accounting", "finance", "Accounting", "/finance/accounting/reports", key, name, category, purpose, AccountingIndex++);
    /// <summary>
    /// Builds Expenses entries with "expenses", "finance" and "/finance/expenses/reports". Example:
    /// top-spend is the forty-sixth and last call, so it receives 45 and leaves ExpensesIndex at
    /// 46.
    /// </summary>
    private static ReportPreviewDefinition Expenses(string key, string name, string category, string purpose) => new("expenses", "finance", "Expense Management", "/finance/expenses/reports", key, name, category, purpose, ExpensesIndex++);
    /// <summary>
    /// Builds Payroll entries with "payroll", "finance" and "/finance/payroll/reports". "Payroll
    /// Management" is also the owner label given to master-data entries in the "Staffing" category.
    /// Example: duplicate-runs receives 37.
    /// </summary>
    private static ReportPreviewDefinition Payroll(string key, string name, string category, string purpose) => new("payroll", "finance", "Payroll Management", "/finance/payroll/reports", key, name, category, purpose, PayrollIndex++);
    /// <summary>
    /// Builds Communication entries with "communication" for both identifiers, the label
    /// "Communication Portal" and "/communication/reports". Example: executive-summary is the
    /// thirty-fifth call and receives 34.
    /// </summary>
    private static ReportPreviewDefinition Communication(string key, string name, string category, string purpose) => new("communication", "communication", "Communication Portal", "/communication/reports", key, name, category, purpose, CommunicationIndex++);
    /// <summary>
    /// Unlike the other helpers, this one does not fix the owner label and route. It picks them
    /// from the category, while the identifiers "master-data" and "administration" stay the same
    /// for every entry. The choice has no side effects, so reading the counter after it gives the
    /// same numbering as reading it first.
    /// </summary>
    private static ReportPreviewDefinition MasterData(string key, string name, string category, string purpose)
    {
        // String constant patterns match exactly and are case-sensitive. "Academic structure" and
        // "Curriculum" share one arm. "Procurement setup", used by the supplier entries, is not
        // named, so it falls to the discard arm. Any other unlisted or misspelled category would
        // land there too. Example: "Staffing" yields ("Payroll Management",
        // "/master-data/reports?scope=staffing"). Every arm uses the same path, and the arms
        // differ only in owner and scope value.
        var (owner, ownerRoute) = category switch
        {
            "Campus and sites" => ("Settings", "/master-data/reports?scope=campus"),
            "Academic structure" or "Curriculum" => ("Timetable", "/master-data/reports?scope=academics"),
            "Staffing" => ("Payroll Management", "/master-data/reports?scope=staffing"),
            "Inventory setup" => ("Store Management", "/master-data/reports?scope=inventory"),
            _ => ("Purchase Management", "/master-data/reports?scope=procurement")
        };

        // The chosen owner and route go into the two slots that the other helpers fill with their
        // fixed label and module route. The key, name, category and purpose follow, and the
        // counter value comes last. Example: supplier-contact is the sixteenth master-data call,
        // so it receives 15 and is routed to "Purchase Management" with the procurement scope
        // through the discard arm.
        return new("master-data", "administration", owner, ownerRoute, key, name, category, purpose, MasterDataIndex++);
    }
}
