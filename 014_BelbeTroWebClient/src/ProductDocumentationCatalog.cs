/*
 * Holds a fixed, in-memory catalog of product modules, guided journeys and package entries for the
 * web client, along with route constants and helpers that build and resolve tour paths. Two module
 * ids, "academics" and "inventory", appear in tour paths under different slugs. ToTourSlug maps an
 * id to its path form, and FromTourSlug maps either form back to the id. FindModule applies that
 * reverse mapping and then matches ids ignoring case. FindWorkflow searches only inside the module
 * it is given, so the usual lookup is FindModule followed by FindWorkflow on a non-null result.
 * The three lists are static readonly fields built once through small private factories. Journey
 * steps and package entries refer to modules only through string ids or literal tour paths, never
 * through object references.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Central product and safe route references for implementer choices. No secrets
/// or live credentials are stored here.
/// </summary>
public static class ProductDocumentationCatalog
{
    /// <summary>
    /// Site-relative paths, each starting with "/", used as link targets. Because they are const,
    /// their values are copied into any calling assembly at compile time, so code that depends on
    /// them must be rebuilt after a change here.
    /// </summary>
    public const string TourHomePath = "/school-management-software";
    public const string SisPath = "/sis-systems-for-schools";
    public const string LoginPath = "/school-management-software-login";
    public const string TrialPath = "/trial-implementer";
    /// <summary>
    /// Alias of TrialPath rather than a separate literal, so both names always resolve to the same
    /// route, and changing TrialPath moves both.
    /// </summary>
    public const string TrialImplementerPath = TrialPath;
    public const string OverviewPath = "/";

    /// <summary>
    /// Converts an internal module id into the segment used in tour paths. Only two ids differ
    /// between the forms: "academics" becomes "academic-operations" and "inventory" becomes
    /// "purchase-store-shop". Every other id, including unknown ones, is returned unchanged.
    /// Matching is case-sensitive, so "Academics" is not translated. A null id matches no constant
    /// arm, falls to the discard arm and comes back as null.
    /// </summary>
    public static string ToTourSlug(string moduleId) => moduleId switch
    {
        "academics" => "academic-operations",
        "inventory" => "purchase-store-shop",
        _ => moduleId
    };

    /// <summary>
    /// Inverse of ToTourSlug that accepts either the slug or the internal id, so repeated calls
    /// give the same result: "academic-operations" and "academics" both yield "academics". Anything
    /// else passes through unchanged, and null becomes an empty string, so callers always receive a
    /// non-null value. Like ToTourSlug, it matches case-sensitively. When a module gets a slug that
    /// differs from its id, both methods need a matching arm, or the id-to-slug round trip no
    /// longer returns the id.
    /// </summary>
    public static string FromTourSlug(string slug) => slug switch
    {
        "academic-operations" or "academics" => "academics",
        "purchase-store-shop" or "inventory" => "inventory",
        _ => slug ?? string.Empty
    };

    /// <summary>
    /// Builds a tour path from an internal module id by converting it with ToTourSlug first. A slug
    /// also works, because ToTourSlug leaves it unchanged. A null, empty or whitespace workflow id
    /// yields the module-level path, so TourPath("inventory") and TourPath("inventory", " ") both
    /// give "/tour/purchase-store-shop". TourPath("academics", "timetable") gives
    /// "/tour/academic-operations/timetable". The workflow id is inserted verbatim, without
    /// escaping or trimming, so it must already be a valid path segment.
    /// </summary>
    public static string TourPath(string moduleId, string? workflowId = null) =>
        string.IsNullOrWhiteSpace(workflowId) ? $"/tour/{ToTourSlug(moduleId)}" : $"/tour/{ToTourSlug(moduleId)}/{workflowId}";

    /// <summary>
    /// Resolves a module from either its id or its tour slug. The input is normalised through
    /// FromTourSlug, then compared with each Modules id ignoring case, and the first match or null
    /// is returned. Because FromTourSlug is case-sensitive, "ACADEMICS" still matches through the
    /// case-insensitive comparison, but "ACADEMIC-OPERATIONS" passes through untranslated and finds
    /// nothing. A null id becomes an empty string, which matches none of the ids listed in Modules,
    /// so the result is null. The normalised value is recomputed for each module visited.
    /// </summary>
    public static ProductModule? FindModule(string id) =>
        Modules.FirstOrDefault(module => module.Id.Equals(FromTourSlug(id), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Searches only the given module's Workflows, compares ids ignoring case, and returns the
    /// first match or null. The same workflow id can therefore exist in different modules without
    /// conflict, as "records" and "transfers" do in both admissions and students. The module
    /// argument is dereferenced directly, so a null result from FindModule has to be checked before
    /// calling this.
    /// </summary>
    public static ProductWorkflow? FindWorkflow(ProductModule module, string id) =>
        module.Workflows.FirstOrDefault(workflow => workflow.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Private shorthand that keeps the catalog entries readable by forwarding its arguments, in
    /// the same order, to the ProductModule constructor. The params array lets each workflow be
    /// written as a trailing argument instead of inside an explicit array. Most parameters are
    /// strings, so swapping two of them, such as title and category, still compiles and only shows
    /// up as wrong text.
    /// </summary>
    private static ProductModule Module(
        string id,
        string title,
        string category,
        string icon,
        string summary,
        string outcome,
        IReadOnlyList<string> roles,
        params ProductWorkflow[] workflows) =>
        new(id, title, category, icon, summary, outcome, roles, workflows);

    /// <summary>
    /// Forwards its arguments in parameter order to the ProductWorkflow constructor. Neither route
    /// nor screenshotKey has to be unique. The admissions "records" and "admission-form" workflows
    /// share one route, and "allocation", "period-crossover" and "free-period" all reuse the
    /// "teacher-subject-crosstab" key. helpRoute defaults to null, and in this catalog only the
    /// admissions "admission-form" workflow sets it.
    /// </summary>
    private static ProductWorkflow Workflow(
        string id,
        string title,
        string route,
        string purpose,
        IReadOnlyList<string> benefits,
        string screenshotKey,
        string? helpRoute = null) =>
        new(id, title, route, purpose, benefits, screenshotKey, helpRoute);

    /// <summary>
    /// Forwards its arguments to the ProductJourney constructor. Steps arrive as trailing params
    /// arguments and keep the order in which they are written, which is the order the journey walks
    /// through. duration is free text such as "8 min", not a parsed time span.
    /// </summary>
    private static ProductJourney Journey(
        string id,
        string title,
        string icon,
        string problem,
        string outcome,
        string duration,
        IReadOnlyList<string> roles,
        params ProductJourneyStep[] steps) =>
        new(id, title, icon, problem, outcome, duration, roles, steps);

    /// <summary>
    /// Records a journey step as a module id and a workflow id, plus an outcome line. Nothing here
    /// checks that the ids exist. A step naming a missing module or workflow is only noticed when a
    /// caller resolves it through FindModule and FindWorkflow and gets null back. Steps below use
    /// internal ids such as "academics", though FindModule would accept the slug forms too.
    /// </summary>
    private static ProductJourneyStep Step(string moduleId, string workflowId, string outcome) =>
        new(moduleId, workflowId, outcome);

    /// <summary>
    /// Builds a package entry whose tourPath is stored as a literal string rather than computed
    /// with TourPath, so the entries must be kept in step with ToTourSlug by hand.
    /// "/tour/academic-operations" and "/tour/purchase-store-shop" are the slug forms of
    /// "academics" and "inventory". componentKey is an upper-case key separate from module ids.
    /// Several keys share one path: FEES, ACCOUNTING, EXPENSES and PAYROLL all point at
    /// "/tour/finance".
    /// </summary>
    private static PremiumPackageModule Premium(
        string componentKey,
        string title,
        string category,
        string icon,
        string summary,
        string tourPath) =>
        new(componentKey, title, category, icon, summary, tourPath);

    /// <summary>
    /// Six journeys, each an ordered walk through workflows that may cross modules; for example,
    /// academic-delivery moves from academics into exams. Every step in this list names a module id
    /// and a workflow id that exist in Modules. Static field initializers run in declaration order,
    /// so this list is built while Modules is still null. That works because Step only stores
    /// strings. A FindModule or FindWorkflow call added here would read the null Modules and fail
    /// during type initialization.
    /// </summary>
    public static readonly IReadOnlyList<ProductJourney> Journeys =
    [
        Journey(
            "student-lifecycle",
            "Student intake and lifecycle",
            "bi-person-vcard",
            "Admissions, enrolment, and placement changes are split across files and teams.",
            "One traceable student journey from first inquiry to an active, correctly placed learner.",
            "8 min",
            ["Admissions", "Administrator", "Principal"],
            Step("admissions", "pipeline", "See demand and prioritize the next action."),
            Step("admissions", "inquiries", "Capture and qualify the family enquiry."),
            Step("admissions", "registration", "Create the complete student and enrolment record."),
            Step("admissions", "records", "Verify, correct, and print the authoritative record."),
            Step("admissions", "promotions", "Advance the learner without losing placement history."),
            Step("admissions", "transfers", "Move the learner with a complete audit trail.")),

        Journey(
            "academic-delivery",
            "Academic delivery",
            "bi-journal-bookmark",
            "Teacher allocation, schedules, learning resources, and assessments are managed separately.",
            "A connected academic cycle from teacher coverage to marks and learner results.",
            "7 min",
            ["Academic coordinator", "Teacher", "Examiner"],
            Step("academics", "allocation", "Confirm every class and subject has an accountable teacher."),
            Step("academics", "timetable", "Publish usable class and teacher schedules."),
            Step("academics", "materials", "Deliver the right learning content to each class."),
            Step("exams", "management", "Coordinate terms, papers, progress, and publication."),
            Step("exams", "marks", "Enter and validate marks against controlled papers."),
            Step("exams", "online", "Deliver and score timed digital assessments.")),

        Journey(
            "attendance-leave",
            "Attendance and leave",
            "bi-calendar2-check",
            "Daily presence and approved absence are difficult to reconcile across staff and students.",
            "Reliable registers, visible exceptions, and auditable leave decisions.",
            "4 min",
            ["Teacher", "Administrator", "Principal"],
            Step("attendance", "dashboard", "Identify attendance exceptions before they grow."),
            Step("attendance", "register", "Record an accurate section register quickly."),
            Step("leave-management", "leave", "Review leave position, evidence, and approvals.")),

        Journey(
            "finance-control",
            "Fees, finance, and payroll",
            "bi-cash-stack",
            "Collections, expenses, salaries, and accounting entries do not reconcile easily.",
            "A controlled financial trail from operational transaction to ledger and management view.",
            "6 min",
            ["Accountant", "Finance manager", "Approver"],
            Step("finance", "overview", "See receivables, expenses, approvals, and exceptions."),
            Step("finance", "fees", "Generate invoices and receive traceable payments."),
            Step("finance", "payroll", "Calculate and approve auditable salary runs."),
            Step("finance", "accounting", "Inspect balanced journals and posted balances.")),

        Journey(
            "community-engagement",
            "Communication and engagement",
            "bi-chat-square-text",
            "Notices, assignments, broadcasts, and family conversations lack one accountable channel.",
            "Targeted communication with delivery visibility and protected family-teacher contact.",
            "4 min",
            ["Administrator", "Teacher", "Parent"],
            Step("communication", "portal", "Coordinate communication channels and delivery activity."),
            Step("communication", "notices", "Publish role- and class-targeted notices."),
            Step("communication", "parent-teacher", "Continue secure student-linked conversations.")),

        Journey(
            "resource-governance",
            "Resources and governance",
            "bi-box-seam",
            "Purchasing, stock, institutional data, and access control are maintained in disconnected registers.",
            "Accountable resources and dependable master data with clear role separation.",
            "6 min",
            ["Administrator", "Store manager", "Security administrator"],
            Step("inventory", "purchase", "Order and receive products into controlled stock."),
            Step("inventory", "store", "Approve, issue, and audit internal resources."),
            Step("inventory", "shop", "Sell stocked products with payment and stock visibility."),
            Step("administration", "master-data", "Maintain the structures every workflow depends on."),
            Step("security", "permissions", "Apply least-privilege roles and permissions."))
    ];

    /// <summary>
    /// Eleven modules, each with a distinct lower-case id. FindModule returns the first id match,
    /// so a duplicate id would hide the later entry. Ids are referenced as plain strings by the
    /// journey steps above and by the slug arms in ToTourSlug and FromTourSlug. They also appear
    /// inside the literal tour paths in PremiumPackageModules, so renaming an id means updating all
    /// of these. Workflow ids only need to be unique within their own module, because FindWorkflow
    /// never searches across modules.
    /// </summary>
    public static readonly IReadOnlyList<ProductModule> Modules =
    [
        Module(
            "admissions",
            "Admissions",
            "Student lifecycle",
            "bi-person-vcard",
            "Move prospective learners from first inquiry through registration, record verification, promotion, and transfer.",
            "A documented admission lifecycle with traceable decisions, complete student records, and controlled placement changes.",
            ["Admissions team", "Administrator", "Principal"],
            Workflow(
                "pipeline",
                "Admissions dashboard",
                "/admissions",
                "Prioritize new inquiries, overdue follow-up, qualified applicants, and the next admission task.",
                ["Live pipeline totals", "Officer action queue", "Direct links to every admission workspace"],
                "admissions-dashboard"),
            Workflow(
                "inquiries",
                "Student inquiries",
                "/admissions/inquiries",
                "Capture family interest, desired placement, contact details, and follow-up status before creating a student record.",
                ["Prospect capture", "Follow-up status tracking", "One-click conversion to registration"],
                "admissions-inquiries"),
            Workflow(
                "registration",
                "Student registration",
                "/student-admin/onboarding",
                "Create the authoritative student, family, placement, health, and document record after an inquiry qualifies.",
                ["Complete admission profile", "Validated academic placement", "Supporting-document upload"],
                "admissions-registration"),
            Workflow(
                "records",
                "Student records",
                "/student-admin/onboarding/records",
                "Find registered students, filter by placement, review details, edit records, and open the printable admission form.",
                ["Searchable student register", "Campus and class filters", "View, edit, and print actions"],
                "admissions-student-records"),
            Workflow(
                "admission-form",
                "Printed admission form",
                "/student-admin/onboarding/records",
                "Produce the official admission form for review, signature, filing, or handover after registration details are verified.",
                ["Consistent school-branded output", "Printable student and family profile", "Permanent admission evidence"],
                "admissions-form-printout",
                "/tour-help/admission-form"),
            Workflow(
                "promotions",
                "Student promotions",
                "/student-admin/promotion",
                "Advance an enrolled student into the next academic year, campus, grade, and section while preserving placement history.",
                ["Controlled annual progression", "New placement validation", "Auditable promotion history"],
                "admissions-promotions"),
            Workflow(
                "transfers",
                "Student transfers",
                "/student-admin/transfer",
                "Move an active student between campuses, grades, or sections without losing the previous enrolment context.",
                ["Traceable campus movement", "Validated destination placement", "Reason and effective-date history"],
                "admissions-transfers")),

        Module(
            "students",
            "Students",
            "Student lifecycle",
            "bi-mortarboard",
            "Maintain the authoritative student profile, enrolment, family, and placement history.",
            "One dependable student record shared by every academic and administrative workflow.",
            ["Administrator", "Admissions team", "Class coordinator"],
            Workflow(
                "onboarding",
                "Student onboarding",
                "/student-admin/onboarding",
                "Create the complete student, family, and enrolment record.",
                ["Single guided workflow", "Connected guardian records", "Class placement validation"],
                "student-onboarding"),
            Workflow(
                "records",
                "Student records",
                "/student-admin/onboarding/records",
                "Find and inspect registered students and their current state.",
                ["Searchable register", "Complete profile access", "Clear registration status"],
                "admissions-student-records"),
            Workflow(
                "transfers",
                "Student transfers",
                "/student-transfers/entry",
                "Move a learner between campuses, grades, or sections with history preserved.",
                ["Auditable movements", "Safe placement changes", "No lost history"],
                "admissions-transfers")),

        Module(
            "attendance",
            "Attendance",
            "Daily operations",
            "bi-calendar2-check",
            "Record and review daily student attendance by campus, grade, section, and status.",
            "Reliable registers and clearer attendance accountability.",
            ["Teacher", "Administrator", "Principal", "Staff"],
            Workflow(
                "dashboard",
                "Attendance dashboard",
                "/attendance",
                "Review daily, monthly, and annual attendance position.",
                ["Immediate attendance pulse", "Class comparisons", "Exception visibility"],
                "attendance-dashboard"),
            Workflow(
                "register",
                "Attendance register",
                "/attendance/entry",
                "Mark a section register using a focused student roster.",
                ["Fast per-student marking", "Late and absence status", "Existing register reload"],
                "attendance-entry")),

        Module(
            "leave-management",
            "Leave Management",
            "Daily operations",
            "bi-calendar2-heart",
            "Manage staff and student leave through dedicated request, balance, evidence, and approval workflows.",
            "Clear leave position, controlled approvals, and auditable absence decisions.",
            ["Teacher", "Administrator", "Principal", "Staff"],
            Workflow(
                "leave",
                "Leave management dashboard",
                "/leave-management",
                "Open staff and student leave operations from one module dashboard.",
                ["Separate staff and student workflows", "Approval history", "Balance visibility"],
                "leave-dashboard")),

        Module(
            "academics",
            "Academic Operations",
            "Teaching and learning",
            "bi-journal-bookmark",
            "Coordinate timetables, teacher-subject allocation, notices, and learning resources.",
            "Teachers and learners receive the right academic information at the right time.",
            ["Teacher", "Academic coordinator", "Student", "Parent"],
            Workflow(
                "timetable",
                "Timetable",
                "/timetable",
                "Publish class and teacher schedules from validated subject allocations.",
                ["Conflict-aware scheduling", "Teacher workload visibility", "Role-specific timetables"],
                "timetable-dashboard"),
            Workflow(
                "allocation",
                "Teacher subject allocation",
                "/timetable/teacher-subject-crosstab",
                "Assign teachers to subjects and sections using a visual matrix.",
                ["Direct and inherited allocation", "Fewer missing teachers", "Shared exam ownership"],
                "teacher-subject-crosstab"),
            Workflow(
                "period-crossover",
                "Teacher period crossover",
                "/timetable/teacher-period-crossover",
                "See each teacher’s P1–P8 classes and free periods in one matrix.",
                ["Teacher × period view", "Free slot visibility", "Day filter"],
                "teacher-subject-crosstab"),
            Workflow(
                "free-period",
                "Free period assignment",
                "/timetable/free-period-assignment",
                "Match grade-wise unassigned subjects to teachers who still have free periods.",
                ["Free capacity visibility", "Manual gap filling", "Primary-subject suggestions"],
                "teacher-subject-crosstab"),
            Workflow(
                "planner",
                "Lesson planner",
                "/lesson-planner",
                "Write measurable class roadmaps with timed phases, assessment, and academic review.",
                ["SMART objectives", "Time-blocked procedure", "Principal review queue"],
                "timetable-dashboard"),
            Workflow(
                "materials",
                "Study materials",
                "/study",
                "Publish files and links to the correct academic audience.",
                ["Class and subject targeting", "Student self-service", "Publication control"],
                "study-dashboard")),

        Module(
            "exams",
            "Exams and Assessment",
            "Teaching and learning",
            "bi-clipboard2-check",
            "Plan examinations, enter marks, publish results, and deliver timed online assessments.",
            "A connected assessment lifecycle from paper setup to learner result.",
            ["Examiner", "Teacher", "Administrator", "Student"],
            Workflow(
                "management",
                "Exam management",
                "/exams",
                "Monitor terms, papers, marks progress, and publication status.",
                ["Unified exam overview", "Workflow visibility", "Publication readiness"],
                "exam-dashboard"),
            Workflow(
                "grading",
                "Marks grading",
                "/exams/grading",
                "Set letter grades, percentage bands, and pass or fail status for result cards.",
                ["Complete percentage coverage", "No overlapping bands", "Result conversion"],
                "exam-dashboard"),
            Workflow(
                "marks",
                "Marks entry",
                "/exams/manage/marks",
                "Enter, validate, lock, and submit marks for assigned papers.",
                ["Maximum-mark validation", "Teacher-scoped papers", "Result calculation input"],
                "exam-marks"),
            Workflow(
                "online",
                "Online assessments",
                "/online-assessments",
                "Create, publish, attempt, and score online tests.",
                ["Timed questions", "Document import", "Automatic scoring"],
                "online-assessments")),

        Module(
            "finance",
            "Finance and Payroll",
            "Financial control",
            "bi-cash-stack",
            "Connect fee billing, payments, expenses, accounting, approvals, and payroll.",
            "A traceable financial position from operational transaction to ledger impact.",
            ["Accountant", "Finance manager", "Administrator", "Approver"],
            Workflow(
                "overview",
                "Finance dashboard",
                "/finance",
                "Review receivables, expenses, approvals, and accounting readiness.",
                ["Consolidated finance pulse", "Actionable exceptions", "Cross-workflow navigation"],
                "finance-dashboard"),
            Workflow(
                "fees",
                "Fees and payments",
                "/fees/entry",
                "Generate invoices and receive payments against student balances.",
                ["Structured billing", "Invoice allocation", "Receipt traceability"],
                "fees-entry"),
            Workflow(
                "payroll",
                "Payroll management",
                "/finance/payroll",
                "Configure components and process auditable salary runs.",
                ["Deterministic calculations", "Approval workflow", "Employee breakdowns"],
                "payroll-management"),
            Workflow(
                "accounting",
                "Accounting workspace",
                "/finance/accounting/workspace",
                "Create balanced journals and inspect posted entries.",
                ["Balanced postings", "Period controls", "Operational traceability"],
                "accounting-workspace")),

        Module(
            "communication",
            "Communication",
            "Community engagement",
            "bi-chat-square-text",
            "Bring notices, broadcasts, assignments, delivery reporting, and family conversations together.",
            "Targeted, accountable communication without exposing personal teacher contact details.",
            ["Administrator", "Teacher", "Parent", "Student", "Principal"],
            Workflow(
                "portal",
                "Communication portal",
                "/communication",
                "Open each communication channel and monitor delivery activity.",
                ["One communication workspace", "Audience-aware channels", "Provider visibility"],
                "communication-portal"),
            Workflow(
                "parent-teacher",
                "Parent-Teacher Connect",
                "/parent-engagement",
                "Use secure student and subject-linked conversations.",
                ["Protected contact details", "Conversation history", "School WhatsApp integration"],
                "parent-teacher-connect"),
            Workflow(
                "notices",
                "Notice board",
                "/notices",
                "Publish targeted, time-bounded notices and track reach.",
                ["Role and class targeting", "Seen-state tracking", "Scheduled visibility"],
                "notices-dashboard")),

        Module(
            "inventory",
            "Purchase, Store and Shop",
            "Resource management",
            "bi-box-seam",
            "Manage purchasing, receiving, internal stock, and school-shop sales as connected workflows.",
            "Clear stock movement and responsibility from supplier order to issue or sale.",
            ["Store manager", "Purchasing team", "Shop operator", "Administrator"],
            Workflow(
                "purchase",
                "Purchase management",
                "/purchase",
                "Create orders and receive products into campus warehouses.",
                ["Supplier ordering", "Goods receipt", "Expected stock visibility"],
                "purchase-management"),
            Workflow(
                "store",
                "Store management",
                "/store",
                "Request, approve, and issue internal stock.",
                ["Controlled requisitions", "Warehouse balances", "Auditable issue"],
                "store-management"),
            Workflow(
                "shop",
                "Shop management",
                "/shop",
                "Sell stocked products through a focused school point of sale.",
                ["Fast sales basket", "Stock-aware quantity", "Payment status"],
                "shop-management")),

        Module(
            "administration",
            "Administration and Master Data",
            "Platform foundation",
            "bi-sliders",
            "Maintain the school structure and lookup records that every workflow depends on.",
            "Consistent campuses, classes, subjects, staff, products, and institutional identity.",
            ["Super administrator", "Administrator"],
            Workflow(
                "master-data",
                "Master Data",
                "/master-data",
                "Manage authoritative operational lookup registers.",
                ["Shared source of truth", "Dependency guidance", "Safe deactivation"],
                "master-data-dashboard"),
            Workflow(
                "teacher",
                "Teacher registration",
                "/master-data/teacher-registration",
                "Register teaching staff for academics, communication, and payroll.",
                ["Connected staff identity", "Teaching designation", "Payroll-ready profile"],
                "teacher-registration"),
            Workflow(
                "settings",
                "School settings",
                "/settings",
                "Maintain branding, numbering, and core institution configuration.",
                ["Institution identity", "Controlled student codes", "Central configuration"],
                "settings-dashboard")),

        Module(
            "security",
            "Security and Role Experiences",
            "Platform governance",
            "bi-shield-check",
            "Give each user a focused experience based on role, permission, and campus scope.",
            "Strong separation of duties with practical tools for verification and support.",
            ["Super administrator", "Security administrator", "Auditor"],
            Workflow(
                "permissions",
                "User permissions",
                "/security/user-permissions",
                "Grant precise roles and capabilities using least privilege.",
                ["Role and direct permissions", "Campus scope", "Effective-access review"],
                "user-permissions"),
            Workflow(
                "personas",
                "Role experience testing",
                "/security/test-users",
                "Verify seeded role experiences through controlled impersonation.",
                ["Safe persona switching", "Recommended route", "Return to administrator"],
                "test-user-personas"),
            Workflow(
                "profile",
                "School profile",
                "/settings/school-profile",
                "Control the institution identity used across screens and documents.",
                ["Official branding", "Contact consistency", "Report identity"],
                "school-profile"))
    ];

    /// <summary>
    /// Commercial package-entitlement module catalog, each entry linked to its
    /// guided tour path.
    /// </summary>
    public static readonly IReadOnlyList<PremiumPackageModule> PremiumPackageModules =
    [
        Premium("CORE", "Core Platform", "Platform foundation", "bi-cpu", "Authentication, dashboard, school identity, security, and essential platform services.", "/tour/security"),
        Premium("MASTER_DATA", "Master Data", "Platform foundation", "bi-sliders", "Campus, academic, student, and staff reference data used by every operational module.", "/tour/administration"),
        Premium("ADMISSIONS", "Admissions", "Student lifecycle", "bi-person-vcard", "Student inquiries, registration, onboarding, promotion, and transfer.", "/tour/admissions"),
        Premium("ATTENDANCE", "Attendance", "Daily operations", "bi-calendar2-check", "Attendance entry, records, analytics, and reports.", "/tour/attendance"),
        Premium("LEAVE", "Leave Management", "Daily operations", "bi-calendar2-heart", "Student and staff leave policies, requests, balances, and reports.", "/tour/leave-management"),
        Premium("DOCUMENTS", "Documents and Certificates", "Daily operations", "bi-file-earmark-text", "School certificates, leaving certificates, staff letters, and student identity cards.", "/tour/administration"),
        Premium("TIMETABLE", "Timetable", "Teaching and learning", "bi-calendar3", "Timetable construction, assignment, and reporting.", "/tour/academic-operations"),
        Premium("LESSON_PLANNER", "Lesson Planner", "Teaching and learning", "bi-journal-text", "Teacher lesson plans with measurable objectives, time blocks, differentiation, and review.", "/tour/academic-operations"),
        Premium("EXAMS", "Exams", "Teaching and learning", "bi-clipboard2-check", "Exam setup, marks entry, grading, results, and report cards.", "/tour/exams"),
        Premium("ONLINE_ASSESSMENT", "Online Assessment", "Teaching and learning", "bi-laptop", "Online papers, learner attempts, analytics, and reports.", "/tour/exams"),
        Premium("ASSESSMENT_INTELLIGENCE", "Assessment Intelligence", "Teaching and learning", "bi-graph-up-arrow", "Question bank, blueprints, moderation, remediation, monitoring, and item quality.", "/tour/exams"),
        Premium("FEES", "Fee Management", "Financial control", "bi-receipt", "Fee structures, invoices, receipts, records, and reports.", "/tour/finance"),
        Premium("ACCOUNTING", "General Ledger", "Financial control", "bi-journal-text", "Chart of accounts, journals, ledgers, and financial statements.", "/tour/finance"),
        Premium("EXPENSES", "Expense Management", "Financial control", "bi-wallet2", "Expense entry, approval, payment, and reporting.", "/tour/finance"),
        Premium("PAYROLL", "Payroll Management", "Financial control", "bi-cash-coin", "Payroll configuration, processing, payslips, and reports.", "/tour/finance"),
        Premium("COMMUNICATION", "Communication Portal", "Community engagement", "bi-chat-square-text", "Messaging, broadcasts, recipient groups, and engagement analytics.", "/tour/communication"),
        Premium("STUDY_MATERIALS", "Study Materials", "Teaching and learning", "bi-journal-bookmark", "Learning-resource publishing and controlled learner access.", "/tour/academic-operations"),
        Premium("NOTICES", "News and Notices", "Community engagement", "bi-megaphone", "Targeted notices, seen state, and notice reporting.", "/tour/communication"),
        Premium("PARENT_ENGAGEMENT", "Parent Engagement", "Community engagement", "bi-people", "Parent-teacher communication, meetings, and engagement records.", "/tour/communication"),
        Premium("PURCHASE", "Purchase Management", "Resource management", "bi-cart-check", "Suppliers, purchasing, receiving, and procurement reports.", "/tour/purchase-store-shop"),
        Premium("SHOP", "Shop Management", "Resource management", "bi-shop", "School shop catalog, sales, returns, and reports.", "/tour/purchase-store-shop"),
        Premium("STORE", "Store Management", "Resource management", "bi-box-seam", "Warehouse inventory, stock movement, issue, and reporting.", "/tour/purchase-store-shop")
    ];
}
