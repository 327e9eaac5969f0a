/*
 * Defines the fixed list of trial modules together with their prerequisite keys and time
 * estimates, and groups the same modules into titled display rows. The mapper walks Modules to
 * decide step order, lock state and totals. Rows resolves its keys through Find when the class
 * initialises. Both lists are built once and are read-only afterwards.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Ordered Trial Journey modules shown on the dashboard.
/// </summary>
public static class TrialJourneyModuleCatalog
{
    /// <summary>
    /// There are 22 modules, listed in SortOrder from 1 to 22, and each prerequisite points to a
    /// module listed earlier, so completing them in list order never meets a locked step. For
    /// example, CORE unlocks MASTER_DATA and ACCOUNTING, while EXAMS needs both TIMETABLE and
    /// ADMISSIONS to be covered. The estimates add up to 144 minutes, which FormatMinutes shows as
    /// 2h 24m. Prerequisite keys are not checked against existing modules, so a misspelt key would
    /// leave its module locked permanently. This field must stay above Rows, because static
    /// initialisers run in textual order and Row reads Modules through Find.
    /// </summary>
    public static readonly IReadOnlyList<TrialJourneyModuleDefinition> Modules =
    [
        Module(
            "CORE",
            1,
            "foundation",
            "Start here",
            "Core Platform",
            "bi-cpu",
            "school-profile",
            "/app",
            4,
            [],
            "Sign in, read the school dashboard, and set the identity used on every screen and printed document.",
            "Core Platform is the operating shell of BelbeTros365. It authenticates staff, shows the daily command view, stores school branding, and applies role-based access so each person sees only their work. Complete this first so later modules inherit the correct school name, logo, and login.",
            [
                "Dashboard summary cards",
                "School profile and branding",
                "Secure login and trial session",
                "Role-aware navigation"
            ],
            ["Principal", "Administrator", "Every signed-in role"]),

        Module(
            "MASTER_DATA",
            2,
            "foundation",
            "Start here",
            "Master Data",
            "bi-sliders",
            "master-data-dashboard",
            "/master-data",
            12,
            ["CORE"],
            "Create the campuses, academic years, grades, sections, subjects, and staff that every other module attaches to.",
            "Master Data is the shared register of the institution. Attendance, fees, timetable, exams, and stores cannot run until campus, class, subject, and people records exist. Load a small sample from Excel in dependency order: campus, year, grade, section, subject, then staff.",
            [
                "Campuses and academic years",
                "Grades, sections, and subjects",
                "Staff and teaching designations",
                "Excel download, fill, and upload"
            ],
            ["Administrator", "Academic coordinator"]),

        Module(
            "ADMISSIONS",
            3,
            "people",
            "Bring learners in",
            "Admissions",
            "bi-person-vcard",
            "admissions-dashboard",
            "/admissions",
            10,
            ["MASTER_DATA"],
            "Capture family interest, register students, and keep promotion and transfer history on one record.",
            "Admissions turns demand into an enrolled learner. Inquiries stay in a follow-up pipeline until they convert to a complete student record. The same record later drives attendance, fees, exams, certificates, and parent contact, so this module is the gate for most student-facing work.",
            [
                "Inquiry pipeline and follow-up",
                "Student registration and onboarding",
                "Student records and admission form print",
                "Promotions and transfers"
            ],
            ["Admissions team", "Administrator", "Principal"]),

        Module(
            "ATTENDANCE",
            4,
            "daily",
            "Run the school day",
            "Attendance",
            "bi-calendar2-check",
            "attendance-dashboard",
            "/attendance/entry",
            5,
            ["ADMISSIONS"],
            "Mark the daily class register and see who is present, late, or absent.",
            "Attendance is the daily proof of presence. Teachers mark a section roster; leadership reads exceptions from the dashboard. It needs enrolled students in the correct campus, grade, and section, which is why Admissions must be covered first.",
            [
                "Section register marking",
                "Present, late, and absent status",
                "Daily and period dashboards",
                "Attendance reports"
            ],
            ["Teacher", "Administrator", "Principal"]),

        Module(
            "LEAVE",
            5,
            "daily",
            "Run the school day",
            "Leave Management",
            "bi-calendar2-heart",
            "leave-dashboard",
            "/leave-management",
            6,
            ["MASTER_DATA"],
            "Request, evidence, approve, and report staff and student leave against policy balances.",
            "Leave Management keeps approved absence separate from unmarked attendance. Staff and students follow dedicated request and approval paths with balances and documents. It needs people records from Master Data; student leave is more useful after Admissions, but staff leave can start once teachers exist.",
            [
                "Staff and student leave requests",
                "Policy balances",
                "Evidence and approvals",
                "Leave reports"
            ],
            ["Teacher", "Administrator", "Principal", "Staff"]),

        Module(
            "DOCUMENTS",
            6,
            "daily",
            "Run the school day",
            "Documents and Certificates",
            "bi-file-earmark-text",
            "admissions-form-printout",
            "/documents/certificates",
            5,
            ["ADMISSIONS"],
            "Print school-branded certificates, official letters, and student identity cards from verified student and staff records.",
            "Documents and Certificates produce leaving certificates, student leave certificates, teacher experience letters, and student identity cards from the live record rather than Word templates. Branding comes from Core Platform; the person being certified must already exist in Admissions or Master Data.",
            [
                "School leaving certificate",
                "Student leave certificate",
                "Teacher experience letter",
                "Student identity cards",
                "School-branded print output"
            ],
            ["Administrator", "Principal", "HR / office staff"]),

        Module(
            "TIMETABLE",
            7,
            "academics",
            "Teach and assess",
            "Timetable",
            "bi-calendar3",
            "timetable-dashboard",
            "/timetable/teacher-subject-crosstab",
            8,
            ["MASTER_DATA"],
            "Assign teachers to subjects and sections, then publish a usable class and teacher timetable.",
            "Timetable is how teaching actually happens. First allocate teachers to subjects and sections in the matrix, then publish periods. It needs campuses, grades, sections, subjects, and teachers from Master Data. Exams and study materials work better once this coverage exists.",
            [
                "Teacher-subject allocation matrix",
                "Class and teacher period sheets",
                "Conflict-aware scheduling",
                "Workload visibility"
            ],
            ["Academic coordinator", "Teacher", "Administrator"]),

        Module(
            "LESSON_PLANNER",
            8,
            "academics",
            "Teach and assess",
            "Lesson Planner",
            "bi-journal-text",
            "timetable-dashboard",
            "/lesson-planner",
            6,
            ["TIMETABLE"],
            "Write measurable class roadmaps, time each phase, and submit plans for academic review.",
            "Lesson Planner is the teacher's roadmap for a specific class: what students will do, how the period is taught, and how learning is checked. It needs subjects, grades, and teachers from Master Data. Timetable allocation makes it clear who owns which class. Study materials and exams work better when the lesson already names the objective and resources.",
            [
                "Class metadata and duration",
                "Curriculum standards and SMART objectives",
                "Timed hook, instruction, practice, and closure",
                "Assessment, differentiation, and review approval"
            ],
            ["Teacher", "Academic coordinator", "Principal"]),

        Module(
            "STUDY_MATERIALS",
            9,
            "academics",
            "Teach and assess",
            "Study Materials",
            "bi-journal-bookmark",
            "study-dashboard",
            "/study",
            5,
            ["TIMETABLE"],
            "Publish files and links to the right class, subject, and learner audience.",
            "Study Materials delivers learning content without WhatsApp file chaos. Resources are targeted by campus, class, and subject so students see only what belongs to them. Teacher allocation from Timetable tells the system who may publish to which class.",
            [
                "File and link publishing",
                "Class and subject targeting",
                "Learner self-service access",
                "Publication control"
            ],
            ["Teacher", "Student", "Academic coordinator"]),

        Module(
            "EXAMS",
            10,
            "academics",
            "Teach and assess",
            "Exams",
            "bi-clipboard2-check",
            "exam-dashboard",
            "/exams",
            8,
            ["TIMETABLE", "ADMISSIONS"],
            "Set exam terms and papers, enter marks, and prepare results for publication.",
            "Exams is the connected assessment lifecycle for written papers: terms, papers, marks entry, locking, and result cards. It needs students from Admissions and teacher-subject ownership from Timetable so the right teacher marks the right paper.",
            [
                "Exam terms and papers",
                "Marks entry and validation",
                "Result calculation and report cards",
                "Publication readiness"
            ],
            ["Examiner", "Teacher", "Administrator"]),

        Module(
            "ONLINE_ASSESSMENT",
            11,
            "academics",
            "Teach and assess",
            "Online Assessment",
            "bi-laptop",
            "online-assessments",
            "/online-assessments",
            8,
            ["EXAMS"],
            "Create timed digital papers, assign learners, collect attempts, and score automatically.",
            "Online Assessment extends Exams into the browser. Teachers build or import questions, publish a window, and students attempt under a timer. Scores feed the same academic story as written papers, so the exam structure should exist first.",
            [
                "Question papers and options",
                "Timed learner attempts",
                "Document import of questions",
                "Automatic scoring and reports"
            ],
            ["Teacher", "Examiner", "Student"]),

        Module(
            "ASSESSMENT_INTELLIGENCE",
            12,
            "academics",
            "Teach and assess",
            "Assessment Intelligence",
            "bi-graph-up-arrow",
            "online-assessments",
            "/online-assessments/intelligence",
            6,
            ["ONLINE_ASSESSMENT"],
            "Improve paper quality with a question bank, blueprints, moderation, and item analysis.",
            "Assessment Intelligence is the quality layer on top of online papers. It holds a reusable question bank, generates papers from blueprints, supports moderation, and shows which items are too hard or too easy. Use it after you have run at least one online assessment.",
            [
                "Question bank",
                "Assessment blueprints",
                "Moderation and remediation",
                "Item difficulty and monitoring"
            ],
            ["Examiner", "Academic coordinator", "Teacher"]),

        Module(
            "FEES",
            13,
            "finance",
            "Control the money",
            "Fee Management",
            "bi-receipt",
            "fees-entry",
            "/fees/entry",
            8,
            ["ADMISSIONS"],
            "Generate student invoices, receive payments, and keep a receipt trail against balances.",
            "Fee Management is the cash engine of the school. Structures, invoices, receipts, and defaulter views all hang off enrolled students. Complete Admissions first so you can raise a real invoice against a named learner and see the receipt.",
            [
                "Fee structures and invoices",
                "Payment receipting",
                "Student balances and defaulters",
                "Fee reports"
            ],
            ["Accountant", "Cashier", "Administrator"]),

        Module(
            "ACCOUNTING",
            14,
            "finance",
            "Control the money",
            "General Ledger",
            "bi-journal-text",
            "accounting-workspace",
            "/finance/accounting/workspace",
            8,
            ["CORE"],
            "Maintain the chart of accounts, post balanced journals, and read ledgers and statements.",
            "General Ledger is the financial book of record. Operational fees, expenses, and payroll should post into controlled accounts rather than living only in operational screens. You can open the workspace after Core Platform; posting from other finance modules is clearer once those modules are covered.",
            [
                "Chart of accounts",
                "Journal entry and posting",
                "Ledgers and trial balance",
                "Financial statements"
            ],
            ["Accountant", "Finance manager"]),

        Module(
            "EXPENSES",
            15,
            "finance",
            "Control the money",
            "Expense Management",
            "bi-wallet2",
            "finance-dashboard",
            "/finance/expenses",
            5,
            ["ACCOUNTING"],
            "Capture campus expenses, send them through approval, pay them, and post to the ledger.",
            "Expense Management records money leaving the school: vendor, category, amount, and evidence. Approval policy decides who signs off. It posts into General Ledger, so the chart of accounts should exist first.",
            [
                "Expense entry",
                "Approval workflow",
                "Payment and posting references",
                "Expense reports"
            ],
            ["Accountant", "Approver", "Campus administrator"]),

        Module(
            "PAYROLL",
            16,
            "finance",
            "Control the money",
            "Payroll Management",
            "bi-cash-coin",
            "payroll-management",
            "/finance/payroll",
            8,
            ["MASTER_DATA", "ACCOUNTING"],
            "Configure salary components, run payroll, issue payslips, and post salary journals.",
            "Payroll Management calculates staff pay from Master Data employment records and posts the result to the ledger. Complete staff setup and General Ledger before processing a sample run so designations, salaries, and accounts line up.",
            [
                "Payroll configuration",
                "Salary processing",
                "Payslips",
                "Payroll reports and posting"
            ],
            ["Accountant", "HR / administrator", "Approver"]),

        Module(
            "COMMUNICATION",
            17,
            "community",
            "Speak to families",
            "Communication Portal",
            "bi-chat-square-text",
            "communication-portal",
            "/communication",
            5,
            ["MASTER_DATA"],
            "Coordinate school messaging channels, broadcasts, and delivery activity from one workspace.",
            "The Communication Portal is the official outbound desk: who can be reached, which channel is used, and whether the message went out. Audiences are built from Master Data roles and classes. Notices and parent conversations sit on top of this channel discipline.",
            [
                "Messaging and broadcasts",
                "Recipient groups",
                "Delivery activity",
                "Channel visibility"
            ],
            ["Administrator", "Teacher", "Principal"]),

        Module(
            "NOTICES",
            18,
            "community",
            "Speak to families",
            "News and Notices",
            "bi-megaphone",
            "notices-dashboard",
            "/notices",
            5,
            ["COMMUNICATION"],
            "Publish targeted, time-bounded notices and see who has read them.",
            "News and Notices replaces mixed WhatsApp groups with an accountable school board. You choose role or class targeting and a visible-until date, then track seen state. It uses the communication audience model, so cover the Communication Portal first.",
            [
                "Targeted notice publishing",
                "Role and class audiences",
                "Seen-state tracking",
                "Notice reports"
            ],
            ["Administrator", "Teacher", "Parent", "Student"]),

        Module(
            "PARENT_ENGAGEMENT",
            19,
            "community",
            "Speak to families",
            "Parent Engagement",
            "bi-people",
            "parent-teacher-connect",
            "/parent-engagement",
            6,
            ["ADMISSIONS", "COMMUNICATION"],
            "Hold secure, student-linked conversations between teachers and families without sharing personal numbers.",
            "Parent Engagement (Parent-Teacher Connect) keeps family conversations inside the school record, tied to a student and subject. It needs enrolled students with guardians from Admissions and the communication channel from the portal, so families are not contacted on private teacher phones.",
            [
                "Student-linked threads",
                "Teacher and parent messaging",
                "Conversation history",
                "School WhatsApp integration where configured"
            ],
            ["Teacher", "Parent", "Administrator"]),

        Module(
            "PURCHASE",
            20,
            "resources",
            "Stock the school",
            "Purchase Management",
            "bi-cart-check",
            "purchase-management",
            "/purchase",
            6,
            ["MASTER_DATA"],
            "Raise supplier orders, receive goods into campus warehouses, and keep a procurement trail.",
            "Purchase Management is how stock enters the school. Suppliers, products, and warehouses come from Master Data. Goods receipt creates expected inventory that Store and Shop can later issue or sell.",
            [
                "Suppliers and purchase orders",
                "Goods receipt",
                "Warehouse destination",
                "Procurement reports"
            ],
            ["Purchasing team", "Store manager", "Administrator"]),

        Module(
            "STORE",
            21,
            "resources",
            "Stock the school",
            "Store Management",
            "bi-box-seam",
            "store-management",
            "/store",
            5,
            ["PURCHASE"],
            "Hold warehouse balances and issue internal stock against approved requisitions.",
            "Store Management is internal inventory after goods have been received. Departments requisition items; store staff approve and issue with an audit trail. Cover Purchase first so there is stock to issue.",
            [
                "Warehouse balances",
                "Requisitions and approvals",
                "Stock issue movements",
                "Store reports"
            ],
            ["Store manager", "Department requester", "Administrator"]),

        Module(
            "SHOP",
            22,
            "resources",
            "Stock the school",
            "Shop Management",
            "bi-shop",
            "shop-management",
            "/shop",
            5,
            ["STORE"],
            "Sell uniforms, books, and other stocked items through a school point of sale.",
            "Shop Management is the school counter: a catalog, a sales basket, payment status, and stock impact. It sells from warehouse quantities maintained in Store, so receiving and stocking should be covered first.",
            [
                "Shop catalog and pricing",
                "Point-of-sale basket",
                "Payments and returns",
                "Shop reports"
            ],
            ["Shop operator", "Store manager", "Accountant"])
    ];

    /// <summary>
    /// Each of the 22 modules appears in exactly one row. The row titles and orders differ from the
    /// stage data: ADMISSIONS sits under People and the school day, DOCUMENTS comes before LEAVE,
    /// and STUDY_MATERIALS is last in its row. A key that Find cannot resolve throws during type
    /// initialisation, which .NET surfaces as a TypeInitializationException the first time the
    /// class is used.
    /// </summary>
    public static IReadOnlyList<TrialJourneyModuleRow> Rows { get; } =
    [
        new("Start here", Row("CORE", "MASTER_DATA")),
        new("People and the school day", Row("ADMISSIONS", "ATTENDANCE", "DOCUMENTS", "LEAVE")),
        new("Teach and assess", Row("TIMETABLE", "LESSON_PLANNER", "EXAMS", "ONLINE_ASSESSMENT", "ASSESSMENT_INTELLIGENCE", "STUDY_MATERIALS")),
        new("Control the money", Row("FEES", "ACCOUNTING", "EXPENSES", "PAYROLL")),
        new("Speak to families", Row("COMMUNICATION", "NOTICES", "PARENT_ENGAGEMENT")),
        new("Stock the school", Row("PURCHASE", "STORE", "SHOP"))
    ];

    /// <summary>
    /// Linear scan that ignores case, so "core" finds CORE; returns null for a null or unknown key,
    /// since string.Equals with a null argument returns false.
    /// </summary>
    public static TrialJourneyModuleDefinition? Find(string stepKey) =>
        Modules.FirstOrDefault(module => module.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Materialised with ToArray, so an unknown key throws while the row is built rather than later
    /// when the row is enumerated.
    /// </summary>
    private static IReadOnlyList<TrialJourneyModuleDefinition> Row(params string[] stepKeys) =>
        stepKeys.Select(key => Find(key) ?? throw new InvalidOperationException($"Unknown trial module '{key}'."))
            .ToArray();

    /// <summary>
    /// Passes each argument positionally to the record constructor, so the same array instances
    /// become PrerequisiteKeys, Covers and UsedBy.
    /// </summary>
    private static TrialJourneyModuleDefinition Module(
        string stepKey,
        int sortOrder,
        string stageKey,
        string stageTitle,
        string title,
        string icon,
        string screenshotKey,
        string route,
        int estimatedMinutes,
        string[] prerequisiteKeys,
        string summary,
        string description,
        string[] covers,
        string[] usedBy) =>
        new(
            stepKey,
            sortOrder,
            stageKey,
            stageTitle,
            title,
            icon,
            screenshotKey,
            route,
            estimatedMinutes,
            prerequisiteKeys,
            summary,
            description,
            covers,
            usedBy);
}
