/*
 * Holds a fixed table of trial walkthrough items for each module and serves it to callers by
 * module key and item key. ForModule is the only lookup into the table. Find narrows its result to
 * one item, and GuideFor merges a found item with the contextual help page that
 * ContextualHelpCatalog resolves for that item's route. LiveRoute adds a fromJourney query
 * parameter holding the escaped module key, joining with "&" when the route already has a query,
 * so "/fees/entry?workflow=billing" with "FEES" becomes
 * "/fees/entry?workflow=billing&fromJourney=FEES". ModulePageRoute builds the hub path for a
 * module, and no code here changes the table after the static initializer builds it.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Module work lists for the trial journey: each row deep-links to the live screen
/// the user must touch, not a separate documentation site.
/// </summary>
public static class TrialJourneyWorkItemCatalog
{
    /// <summary>
    /// Maps a module key to its ordered list of work items. Keys are compared with
    /// OrdinalIgnoreCase, so "fees", "Fees" and "FEES" reach the same entry. The entries use
    /// indexer initializers, so a repeated module key would quietly replace the earlier list
    /// instead of throwing. Each value is an array, and callers of ForModule get its items in
    /// declaration order. Item keys such as "dashboard" and "reports" repeat across modules, so an
    /// item is identified only by its module key and item key together. Within one module the keys
    /// are distinct, which matters because Find returns the first match.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyList<TrialJourneyWorkItemDefinition>> Items =
        new Dictionary<string, IReadOnlyList<TrialJourneyWorkItemDefinition>>(StringComparer.OrdinalIgnoreCase)
        {
            ["CORE"] = new[]
            {
                Work("dashboard", "School dashboard", "bi-grid-1x2", "/app", "school-profile", 2,
                    "Read the daily command view: counts, alerts, and shortcuts that every later module feeds.",
                    "The dashboard is the school operations desk. After you sign in, use it to confirm that branding, campus scope, and role-aware tiles are working before you enter master data or student records.",
                    ["Summary cards", "Role-aware shortcuts", "School identity in the header"],
                    [
                        "Open the dashboard and read the summary cards.",
                        "Confirm the school name and your trial roles in the top bar.",
                        "Open one shortcut to see how navigation works, then return here.",
                        "Do not change operational data yet."
                    ]),
                Work("school-profile", "School profile and branding", "bi-building", "/settings/school-profile", "school-profile", 2,
                    "Set the official name, logo, address, and contacts used on every screen and printed document.",
                    "School profile is the identity layer of Core Platform. Certificates, invoices, result cards, and the top bar all read this record. Complete it first so later printouts look like this school.",
                    ["Official name", "Logo upload", "Address and contacts"],
                    [
                        "Open School profile.",
                        "Confirm or enter the official school name.",
                        "Upload a logo if one is missing.",
                        "Save, then check the header and a print preview later in Documents."
                    ]),
                Work("student-code", "Student code settings", "bi-upc-scan", "/settings/student-code", "school-profile", 1,
                    "Choose how registration numbers are generated so new students get a stable unique code.",
                    "Student code settings decide the prefix and sequence used at registration. Change the pattern only for new students; existing codes stay on the record.",
                    ["Prefix", "Sequence length", "Preview of next code"],
                    [
                        "Open Student code.",
                        "Review prefix and next number.",
                        "Preview an example code.",
                        "Save only if the pattern matches how this school numbers students."
                    ]),
                Work("settings", "Settings dashboard", "bi-gear", "/settings", "settings-dashboard", 1,
                    "See the other identity and configuration workspaces that sit under Core Platform.",
                    "The settings dashboard groups school profile, student numbering, and licensed application options. Trial administrators should stay on profile and numbering; package and security screens are reserved for the product owner.",
                    ["Settings shortcuts", "School identity links", "Configuration overview"],
                    [
                        "Open Settings.",
                        "Use School profile and Student code from this hub.",
                        "Skip sale-package and security screens on a trial login."
                    ])
            },
            ["MASTER_DATA"] = new[]
            {
                Work("dashboard", "Master Data dashboard", "bi-database", "/master-data", "master-data-dashboard", 2,
                    "See which structure tables exist and open Excel download, fill, and upload in dependency order.",
                    "Master Data is the shared register. Attendance, fees, timetable, and stores cannot run until campus, year, class, subject, and people records exist. Start on the dashboard so you see the recommended load order.",
                    ["Structure tables", "Excel templates", "Dependency order"],
                    [
                        "Open the Master Data dashboard.",
                        "Note the order: campus, academic year, grade, section, subject, then staff.",
                        "Download a template only after the parent table has a few rows."
                    ]),
                Work("campus", "Campuses", "bi-buildings", "/master-data/campus", "master-data-dashboard", 2,
                    "Create the physical or administrative sites that every class and warehouse belongs to.",
                    "Campus is the top of the structure tree. Grades, sections, staff, fees, and stores all select a campus. Add the trial campus first, even if the school has only one site.",
                    ["Campus name and code", "Active campus record", "Parent of class structure"],
                    [
                        "Open Campuses.",
                        "Add or confirm the main campus.",
                        "Keep it active.",
                        "Use this campus on every later class and staff row."
                    ]),
                Work("academic-year", "Academic year", "bi-calendar3", "/master-data/academic-year", "master-data-dashboard", 1,
                    "Define the current year used by enrolment, timetable, fees, and exams.",
                    "Academic year scopes almost every student and exam record. Create the current year and mark it as the working year before registering students.",
                    ["Year label", "Start and end dates", "Current-year flag"],
                    [
                        "Open Academic year.",
                        "Add the current year with start and end dates.",
                        "Mark it as the year you will use for the trial."
                    ]),
                Work("grade-level", "Grade levels", "bi-layers", "/master-data/grade-level", "master-data-dashboard", 2,
                    "Create the grades or classes that sit under a campus, such as Grade 1 or Class 9.",
                    "Grade levels are the academic stages used by admissions, attendance, and fees. They must belong to a campus.",
                    ["Grade name", "Campus link", "Sort order"],
                    [
                        "Open Grade level.",
                        "Choose the campus first.",
                        "Add two or three grades you will use in the trial."
                    ]),
                Work("section", "Sections", "bi-grid-3x3-gap", "/master-data/section", "master-data-dashboard", 2,
                    "Split each grade into sections such as A and B so registers and timetables have a roster.",
                    "Section is the teaching group. Attendance marking, timetable periods, and many reports run at section level.",
                    ["Section name", "Campus and grade", "Class roster grouping"],
                    [
                        "Open Section.",
                        "Select campus and grade.",
                        "Add section A (and B if you want two trial classes)."
                    ]),
                Work("subject", "Subjects", "bi-book", "/master-data/subject", "master-data-dashboard", 2,
                    "Name the subjects that teachers will be allocated and that exams will mark.",
                    "Subjects are shared across timetable, exams, and study materials. Create a short list such as English, Maths, and Science for the trial.",
                    ["Subject name and code", "Active subjects", "Used by timetable and exams"],
                    [
                        "Open Subject.",
                        "Add a few core subjects.",
                        "Keep codes short and unique."
                    ]),
                Work("teacher-registration", "Teacher registration", "bi-person-plus", "/master-data/teacher-registration", "teacher-registration", 3,
                    "Create teaching staff who can be allocated to subjects and who later appear in payroll.",
                    "Teacher registration is the people side of Master Data. Timetable allocation and payroll both need at least one teacher record.",
                    ["Teacher identity", "Employment details", "Teaching staff record"],
                    [
                        "Open Teacher registration.",
                        "Enter name and required employment fields.",
                        "Save, then confirm the teacher appears in Staff or the allocation matrix."
                    ]),
                Work("staff-designation", "Staff designations", "bi-person-badge", "/master-data/staff-designation", "master-data-dashboard", 1,
                    "Define job titles used by non-teaching and teaching staff records.",
                    "Designations label roles such as Clerk, Accountant, or Vice Principal. Payroll and staff leave read these titles.",
                    ["Designation name", "Staff role labels"],
                    [
                        "Open Staff designation.",
                        "Add a couple of titles you will use on staff rows."
                    ]),
                Work("staff", "Staff", "bi-people", "/master-data/staff", "master-data-dashboard", 2,
                    "Maintain the wider staff register used by leave, payroll, and store requisitions.",
                    "Staff holds employees who may not teach. Leave and payroll run against this register. Add at least one non-teaching row if you will try those modules.",
                    ["Staff list", "Designation and campus", "Employment status"],
                    [
                        "Open Staff.",
                        "Add or review a staff member.",
                        "Link campus and designation.",
                        "Keep the record active for leave and payroll trials."
                    ]),
                Work("reports", "Master Data reports", "bi-file-earmark-bar-graph", "/master-data/reports", "master-data-dashboard", 1,
                    "Print or export the structure you just loaded to confirm the school skeleton is complete.",
                    "Setup reports prove that campuses, classes, and staff exist before you move to Admissions.",
                    ["Structure reports", "Print and Excel export"],
                    [
                        "Open Master Data reports.",
                        "Run a campus or class listing.",
                        "Confirm the trial rows appear."
                    ])
            },
            ["ADMISSIONS"] = new[]
            {
                Work("dashboard", "Admissions dashboard", "bi-grid", "/admissions", "admissions-dashboard", 1,
                    "Watch inquiry follow-up, registrations, and intake totals from one admissions desk.",
                    "The admissions dashboard is the pipeline view. Use it to see what still needs contact, who is ready to register, and how many students are already on roll.",
                    ["Pipeline totals", "Follow-up priorities", "Intake shortcuts"],
                    [
                        "Open Admissions.",
                        "Read inquiry and registration cards.",
                        "Use a shortcut to the next form rather than hunting in the sidebar."
                    ]),
                Work("inquiries", "Student inquiries", "bi-person-lines-fill", "/admissions/inquiries", "admissions-inquiries", 3,
                    "Capture family interest without creating an incomplete student record.",
                    "Inquiries keep prospects separate from enrolled students. Qualify the family, then convert to registration so attendance and fees start from a complete profile.",
                    ["Parent contact", "Desired grade", "Qualify and convert"],
                    [
                        "Open Student inquiries.",
                        "Add an inquiry with parent phone and desired grade.",
                        "Move status to Qualified.",
                        "Use Convert to open registration with the inquiry linked."
                    ]),
                Work("registration", "Student registration", "bi-person-plus", "/student-admin/onboarding", "admissions-registration", 4,
                    "Create the official student and enrolment record used by every later module.",
                    "Registration is the gate for attendance, fees, exams, certificates, and parent contact. Complete identity, placement, and guardian details, then save.",
                    ["Student identity", "Class placement", "Guardian contacts"],
                    [
                        "Open Student registration.",
                        "Select academic year, campus, and grade first.",
                        "Enter name and guardian phone.",
                        "Save, then open Student records to confirm the new code."
                    ]),
                Work("records", "Student records", "bi-people", "/student-admin/onboarding/records", "admissions-student-records", 2,
                    "Find enrolled students, correct a profile, and print the admission form.",
                    "Student records is the operational register. Search, filter by class, view or edit the profile, and print the branded admission form for filing.",
                    ["Search and class filters", "View and edit", "Print admission form"],
                    [
                        "Open Student records.",
                        "Find the student you registered.",
                        "Use View to check the profile.",
                        "Print the admission form if you want a filing copy."
                    ]),
                Work("promotions", "Student promotions", "bi-mortarboard", "/student-admin/promotion", "admissions-promotions", 2,
                    "Advance a student to the next year or grade while keeping prior enrolment history.",
                    "Promotions create the next placement without deleting the old one. Use this after you have at least one enrolled student.",
                    ["Source student", "Destination year and class", "Promotion history"],
                    [
                        "Open Promotions.",
                        "Select an active student.",
                        "Choose the destination year, campus, and grade.",
                        "Save and confirm the new placement on Student records."
                    ]),
                Work("transfers", "Student transfers", "bi-arrow-left-right", "/student-admin/transfer", "admissions-transfers", 2,
                    "Move a student between campus or section and keep an auditable transfer reason.",
                    "Transfers preserve source placement. They are the correct way to change class mid-year instead of editing history away.",
                    ["Source placement", "Destination class", "Transfer date and reason"],
                    [
                        "Open Transfers.",
                        "Select the student.",
                        "Choose destination campus, grade, and section.",
                        "Enter date and reason, then save."
                    ]),
                Work("reports", "Admission reports", "bi-file-earmark-bar-graph", "/admissions/reports", "admissions-dashboard", 1,
                    "Run inquiry aging and registration listings to see the admissions pipeline on paper.",
                    "Admission reports turn the live pipeline into printable evidence for the principal or admissions officer.",
                    ["Inquiry reports", "Registration listings", "Print and export"],
                    [
                        "Open Admission reports.",
                        "Pick an inquiry or registration report.",
                        "Set campus or date parameters.",
                        "Run and print or export."
                    ])
            },
            ["ATTENDANCE"] = new[]
            {
                Work("dashboard", "Attendance dashboard", "bi-grid", "/attendance", "attendance-dashboard", 1,
                    "See today’s presence picture before you open a class register.",
                    "The attendance dashboard highlights missing registers and exception counts so a principal can chase unmarked classes.",
                    ["Today and period totals", "Missing registers", "Shortcuts to mark and reports"],
                    [
                        "Open Attendance.",
                        "Read today versus unmarked classes.",
                        "Open Mark attendance for a section that still needs a register."
                    ]),
                Work("entry", "Mark attendance", "bi-check2-square", "/attendance/entry", "attendance-entry", 3,
                    "Mark present, late, or absent for one section on one date.",
                    "Mark attendance is the daily register. Choose campus, grade, section, and date, then set each student’s status and save.",
                    ["Section roster", "Present late absent", "Save the daily register"],
                    [
                        "Open Mark attendance.",
                        "Select campus, grade, section, and date.",
                        "Mark a mix of present and one absent.",
                        "Save, then check Attendance position."
                    ]),
                Work("records", "Attendance position", "bi-table", "/attendance/records", "attendance-dashboard", 1,
                    "Compare saved registers by class, date, and status without changing marks.",
                    "Attendance position is the review grid. Use it to confirm the register you just saved and to spot gaps.",
                    ["Class and date filters", "Status columns", "Saved totals"],
                    [
                        "Open Attendance position.",
                        "Filter to the class and date you marked.",
                        "Confirm the absent student appears."
                    ]),
                Work("reports", "Attendance reports", "bi-file-earmark-bar-graph", "/attendance/reports", "attendance-dashboard", 1,
                    "Print daily or period attendance for a class or campus.",
                    "Attendance reports produce branded output for office files and parent queries.",
                    ["Daily and period reports", "Class parameters", "Print and Excel"],
                    [
                        "Open Attendance reports.",
                        "Choose a daily register or summary.",
                        "Set class and dates.",
                        "Run and print."
                    ])
            },
            ["LEAVE"] = new[]
            {
                Work("dashboard", "Leave dashboard", "bi-grid", "/leave-management", "leave-dashboard", 1,
                    "See staff and student leave balances and open the request or approval path you need.",
                    "Leave Management keeps approved absence separate from unmarked attendance. Start on the dashboard so you see both student and staff desks.",
                    ["Staff and student tiles", "Pending approvals", "Balance shortcuts"],
                    [
                        "Open Leave management.",
                        "Note student versus staff paths.",
                        "Open Policy and entitlements before entering a first request if balances are empty."
                    ]),
                Work("policy", "Policy and entitlements", "bi-sliders", "/staff-leave/setup", "leave-dashboard", 2,
                    "Set leave types and yearly entitlements so balances have something to deduct from.",
                    "Policy setup is the foundation of leave. Without types and entitlements, requests cannot calculate remaining days.",
                    ["Leave types", "Year entitlements", "Staff balances source"],
                    [
                        "Open Policy and entitlements.",
                        "Review or add a leave type such as Casual.",
                        "Assign a small entitlement for the trial year."
                    ]),
                Work("student-entry", "New student leave request", "bi-plus-circle", "/student-leave/entry", "leave-dashboard", 2,
                    "Raise a student absence request against a registered learner.",
                    "Student leave needs an enrolled student from Admissions. Enter dates, type, and reason, then submit for approval.",
                    ["Student search", "Dates and leave type", "Submit for approval"],
                    [
                        "Open New student request.",
                        "Search the trial student.",
                        "Enter dates and reason.",
                        "Submit, then open Student approvals."
                    ]),
                Work("student-approvals", "Student leave approvals", "bi-inbox", "/student-leave/approvals", "leave-dashboard", 1,
                    "Approve or reject pending student leave so the absence is official.",
                    "Approvals turn a request into an authorized absence. Rejected requests do not consume balance.",
                    ["Pending inbox", "Approve or reject", "Decision remarks"],
                    [
                        "Open Student approvals.",
                        "Open the request you submitted.",
                        "Approve it with a short remark."
                    ]),
                Work("student-records", "Student leave requests", "bi-list-check", "/student-leave/records", "leave-dashboard", 1,
                    "Search historical student leave by status, class, and date.",
                    "The request register is the audit list after approval.",
                    ["Status filters", "Student leave history"],
                    [
                        "Open Student requests.",
                        "Find the approved row.",
                        "Confirm dates and status."
                    ]),
                Work("student-balances", "Student leave balances", "bi-bar-chart", "/student-leave/balances", "leave-dashboard", 1,
                    "See remaining student leave days after approved requests.",
                    "Balances prove that policy and approvals are connected.",
                    ["Entitlement versus used", "Remaining days"],
                    [
                        "Open Student balances.",
                        "Find the trial student.",
                        "Confirm used days increased after approval."
                    ]),
                Work("staff-entry", "New staff leave request", "bi-plus-circle", "/staff-leave/entry", "leave-dashboard", 2,
                    "Raise a staff absence request against a Master Data employee.",
                    "Staff leave needs a staff or teacher record. Attach evidence if the policy asks for it.",
                    ["Staff search", "Leave type and dates", "Evidence upload"],
                    [
                        "Open New staff request.",
                        "Select a teacher or staff member.",
                        "Enter type and dates.",
                        "Submit for approval."
                    ]),
                Work("staff-approvals", "Staff leave approvals", "bi-inbox", "/staff-leave/approvals", "leave-dashboard", 1,
                    "Authorize workforce leave so payroll and attendance stay consistent.",
                    "Staff approval is the control point before leave is treated as official.",
                    ["Pending staff inbox", "Approve or reject"],
                    [
                        "Open Staff approvals.",
                        "Approve the trial request."
                    ]),
                Work("staff-records", "Staff leave requests", "bi-list-check", "/staff-leave/records", "leave-dashboard", 1,
                    "Review staff leave history and current workflow status.",
                    "Use the register to confirm the approved staff request is stored.",
                    ["Staff leave history", "Status filters"],
                    [
                        "Open Staff requests.",
                        "Confirm the approved row."
                    ]),
                Work("staff-balances", "Staff leave balances", "bi-bar-chart", "/staff-leave/balances", "leave-dashboard", 1,
                    "Check remaining staff entitlements after an approved request.",
                    "Balances should drop only after approval, not at draft.",
                    ["Staff entitlements", "Used and remaining"],
                    [
                        "Open Staff balances.",
                        "Confirm remaining days for the trial employee."
                    ]),
                Work("reports", "Leave reports", "bi-file-earmark-bar-graph", "/leave-management/reports", "leave-dashboard", 1,
                    "Print staff or student leave activity for the office file.",
                    "Leave reports are the auditable print of requests, balances, and approvals.",
                    ["Staff and student reports", "Date and type parameters"],
                    [
                        "Open Leave reports.",
                        "Run a request or balance report.",
                        "Print or export."
                    ])
            },
            ["DOCUMENTS"] = new[]
            {
                Work("dashboard", "Documents dashboard", "bi-grid", "/documents/certificates", "admissions-form-printout", 1,
                    "Choose the certificate or letter you need to print from live records.",
                    "Documents and Certificates never start from a blank Word file. Pick the document type, then select the student or teacher.",
                    ["Certificate shortcuts", "School-branded print"],
                    [
                        "Open Documents and certificates.",
                        "Pick School leaving, student leave, or teacher experience."
                    ]),
                Work("school-leaving", "School leaving certificate", "bi-mortarboard", "/documents/school-leaving-certificate", "admissions-form-printout", 2,
                    "Print a leaving certificate for a registered student using school branding.",
                    "The leaving certificate reads student identity, placement, and school profile. Register the student first.",
                    ["Student selection", "Certificate preview", "Print or PDF"],
                    [
                        "Open School leaving certificate.",
                        "Select a registered student.",
                        "Review the branded preview.",
                        "Print or save as PDF."
                    ]),
                Work("student-leave-cert", "Student leave certificate", "bi-file-earmark-text", "/documents/student-leave-certificate", "admissions-form-printout", 2,
                    "Print an official student leave certificate from an approved leave record where required.",
                    "This document is the paper counterpart of student leave. It uses the same branding as other school documents.",
                    ["Student and leave context", "Official print"],
                    [
                        "Open Student leave certificate.",
                        "Select the student.",
                        "Preview and print."
                    ]),
                Work("teacher-experience", "Teacher experience letter", "bi-person-vcard", "/documents/teacher-experience-letter", "teacher-registration", 2,
                    "Print an experience letter from a teacher’s Master Data employment record.",
                    "The letter is generated from teacher registration, not a local file, so dates and name stay consistent.",
                    ["Teacher selection", "Employment facts", "Branded letter"],
                    [
                        "Open Teacher experience letter.",
                        "Select a registered teacher.",
                        "Preview and print."
                    ]),
                Work("identity-cards", "Student identity cards", "bi-person-badge", "/documents/identity-cards", "admissions-form-printout", 2,
                    "Design a CR80 student card and print a class batch from live enrolment photos.",
                    "Identity cards use the same school logo and student picture as registration. Design the template once, then print fronts and reverse sides for a campus, grade, or section.",
                    ["Card design", "Class batch preview", "Front and reverse print"],
                    [
                        "Open Design ID Card and save a template.",
                        "Open Student identity cards.",
                        "Filter the class and preview.",
                        "Print fronts, then reverse if needed."
                    ])
            },
            ["TIMETABLE"] = new[]
            {
                Work("dashboard", "Timetable dashboard", "bi-grid", "/timetable", "timetable-dashboard", 1,
                    "See published schedules and open allocation or period tools from one academic desk.",
                    "Timetable is how teaching actually happens. The dashboard is the jump-off to allocation and period sheets.",
                    ["Schedule overview", "Allocation and period shortcuts"],
                    [
                        "Open Timetable.",
                        "Go to Teacher / Subject first if allocation is empty."
                    ]),
                Work("allocation", "Teacher and subject allocation", "bi-grid-3x3-gap", "/timetable/teacher-subject-crosstab", "teacher-subject-crosstab", 4,
                    "Assign teachers to subjects and sections in the matrix before you publish periods.",
                    "Allocation tells the system who may teach which class. Exams and study materials also use this ownership.",
                    ["Section columns", "Subject rows", "Teacher assignment"],
                    [
                        "Open Teacher / Subject.",
                        "Pick academic year and campus.",
                        "Assign a teacher to at least one subject in a trial section.",
                        "Save the matrix."
                    ]),
                Work("create", "Create timetable", "bi-calendar2-plus", "/timetable/entry?tab=timetable", "timetable-dashboard", 3,
                    "Build period structure for a class after teachers are allocated.",
                    "Create timetable defines days and periods. Do this after the allocation matrix has at least one teacher-subject pair.",
                    ["Period structure", "Class timetable", "Conflict checks"],
                    [
                        "Open Create timetable.",
                        "Select the trial class.",
                        "Add or review periods.",
                        "Save the structure."
                    ]),
                Work("assign", "View and assign periods", "bi-table", "/timetable/entry?tab=slot", "timetable-dashboard", 3,
                    "Place teachers and subjects into period slots and resolve clashes.",
                    "View / Assign is the weekly grid. Fill a few slots so a class has a usable day.",
                    ["Period slots", "Teacher and subject placement", "Clash warnings"],
                    [
                        "Open View / Assign.",
                        "Select class and day.",
                        "Place one or two periods.",
                        "Fix any clash the screen reports."
                    ]),
                Work("reports", "Timetable reports", "bi-file-earmark-bar-graph", "/timetable/reports", "timetable-dashboard", 1,
                    "Print class or teacher timetables once periods exist.",
                    "Timetable reports are what you hand to teachers and display on notice boards.",
                    ["Class and teacher sheets", "Print and Excel"],
                    [
                        "Open Timetable reports.",
                        "Run a class or teacher sheet.",
                        "Print or export."
                    ])
            },
            ["LESSON_PLANNER"] = new[]
            {
                Work("dashboard", "Lesson planner dashboard", "bi-grid", "/lesson-planner", "timetable-dashboard", 1,
                    "See draft, review, and upcoming lesson-plan workload.",
                    "The dashboard is the teacher's planning desk before writing or reviewing a class roadmap.",
                    ["Status counts", "Recent plans", "Entry and review shortcuts"],
                    [
                        "Open Lesson Planner.",
                        "Use Write a lesson plan for the first class this week."
                    ]),
                Work("entry", "Lesson plan entry", "bi-journal-plus", "/lesson-planner/entry", "timetable-dashboard", 3,
                    "Write measurable objectives, time each phase, and record assessment and differentiation.",
                    "Entry is the full lesson template: metadata, standards, hook, instruction, practice, closure, and reflection.",
                    ["Class metadata", "SMART objectives", "Timed phases", "Assessment and differentiation"],
                    [
                        "Open Lesson plan entry.",
                        "Choose class, subject, topic, and duration.",
                        "Write objectives with action verbs.",
                        "Fill the five time blocks.",
                        "Save, then submit for review."
                    ]),
                Work("records", "Lesson plans", "bi-list-check", "/lesson-planner/records", "timetable-dashboard", 1,
                    "Find, open, or duplicate lesson plans, including reuse next week.",
                    "Records is the library after save. Duplicate a good plan and bump it forward a week.",
                    ["Filters", "Open and duplicate", "Draft delete"],
                    [
                        "Open Plans.",
                        "Find the plan you wrote.",
                        "Use Reuse next week to copy it forward."
                    ]),
                Work("review", "Lesson plan review", "bi-clipboard-check", "/lesson-planner/review", "timetable-dashboard", 1,
                    "Approve a submitted plan or return it with comments.",
                    "Heads and principals use the queue so classroom plans stay aligned to school standards.",
                    ["Submitted queue", "Approve or return", "Reviewer comments"],
                    [
                        "Submit a plan from entry first.",
                        "Open Review queue as an administrator.",
                        "Approve or return with a comment."
                    ])
            },
            ["STUDY_MATERIALS"] = new[]
            {
                Work("dashboard", "Study materials dashboard", "bi-grid", "/study", "study-dashboard", 1,
                    "See published learning resources and open entry or records.",
                    "Study Materials delivers files and links to the right class instead of mixing them in chat groups.",
                    ["Publication overview", "Entry and records shortcuts"],
                    [
                        "Open Study materials.",
                        "Use Material entry to publish the first resource."
                    ]),
                Work("entry", "Material entry", "bi-plus-circle", "/study/entry", "study-dashboard", 3,
                    "Publish a file or link to a campus, class, and subject audience.",
                    "Entry is the authoring form. Target the same class you allocated in Timetable so the right learners see it.",
                    ["Title and file or link", "Class and subject targeting", "Publish"],
                    [
                        "Open Material entry.",
                        "Enter a title and attach a file or paste a link.",
                        "Select campus, class, and subject.",
                        "Save and publish."
                    ]),
                Work("records", "Material records", "bi-list-check", "/study/records", "study-dashboard", 1,
                    "Find, edit, or withdraw published study resources.",
                    "Records is the library after publish. Confirm the item you created is targeted correctly.",
                    ["Search and class filters", "Edit or withdraw"],
                    [
                        "Open Material records.",
                        "Find the item you published.",
                        "Open it if you need to correct targeting."
                    ])
            },
            ["EXAMS"] = new[]
            {
                Work("dashboard", "Exam dashboard", "bi-grid", "/exams", "exam-dashboard", 1,
                    "Monitor terms, papers, marks workflow, and publication from one exam desk.",
                    "Exams is the connected lifecycle for written papers. The dashboard shows what still needs setup, marks, or printing.",
                    ["Term and paper status", "Marks and results shortcuts"],
                    [
                        "Open Exams.",
                        "If no term exists, start with Exam setup."
                    ]),
                Work("setup", "Exam setup", "bi-gear", "/exams/entry", "exam-dashboard", 3,
                    "Create the exam term and papers that marks and result cards will use.",
                    "Setup is the exam calendar: term, papers, dates, and subject links. Students and teacher-subject allocation should already exist.",
                    ["Exam term", "Papers and subjects", "Schedule"],
                    [
                        "Open Exam setup.",
                        "Create a term such as Mid Term.",
                        "Add a paper for one trial subject.",
                        "Save."
                    ]),
                Work("grading", "Marks grading", "bi-percent", "/exams/grading", "exam-dashboard", 2,
                    "Set letter grades, percentage bands, and pass or fail status for result cards.",
                    "Marks grading is the conversion table used after marks are entered. Save a complete 0-100 scale without overlapping bands.",
                    ["Grade name", "% from / % upto", "PASS or FAIL"],
                    [
                        "Open Marks grading.",
                        "Review or edit the default A+ to F bands.",
                        "Save the grading scale."
                    ]),
                Work("datesheet", "Datesheet", "bi-calendar-week", "/exams/manage/schedule", "exam-dashboard", 2,
                    "Publish paper dates and times for the term.",
                    "Datesheet turns setup into a student-facing schedule.",
                    ["Paper dates", "Session times"],
                    [
                        "Open Datesheet.",
                        "Set date and session for the trial paper.",
                        "Save."
                    ]),
                Work("seating", "Halls and seating", "bi-grid-3x3", "/exams/manage/seating", "exam-dashboard", 2,
                    "Assign exam halls and seats when the school uses controlled seating.",
                    "Seating is optional for a first trial but shows how halls are allocated.",
                    ["Halls", "Seat allocation"],
                    [
                        "Open Halls and seating.",
                        "Review or assign a hall for the trial paper."
                    ]),
                Work("eligibility", "Subject eligibility", "bi-check2-square", "/exams/subject-eligibility", "exam-dashboard", 2,
                    "Apply attendance or fee rules before admit cards if the school uses clearance.",
                    "Eligibility stops ineligible students from receiving admit cards. You can skip strict rules on a first walkthrough.",
                    ["Attendance threshold", "Clearance flags", "Overrides"],
                    [
                        "Open Eligibility.",
                        "Select the term.",
                        "Review the roster.",
                        "Leave overrides unused unless you are testing an exception."
                    ]),
                Work("admit-cards", "Admit cards", "bi-person-vcard", "/exams/manage/admit-cards", "exam-dashboard", 1,
                    "Print admit cards for eligible students.",
                    "Admit cards are the student entry pass for the exam hall.",
                    ["Eligible roster", "Print admit cards"],
                    [
                        "Open Admit cards.",
                        "Select the term and class.",
                        "Preview and print one card."
                    ]),
                Work("marks", "Marks entry", "bi-pencil-square", "/exams/manage/marks", "exam-marks", 3,
                    "Enter and submit paper marks for the trial class.",
                    "Marks entry is the core examiner workflow. The right teacher-subject ownership from Timetable should already exist.",
                    ["Class and paper", "Marks grid", "Submit or lock"],
                    [
                        "Open Marks entry.",
                        "Select term, class, and paper.",
                        "Enter marks for a few students.",
                        "Save or submit according to the screen."
                    ]),
                Work("results", "Results and analytics", "bi-graph-up", "/exams/manage/results", "exam-dashboard", 2,
                    "Calculate and review result totals after marks are in.",
                    "Results turn raw marks into grades and class analytics.",
                    ["Result calculation", "Class analytics"],
                    [
                        "Open Results and analytics.",
                        "Select the term.",
                        "Review totals for the trial class."
                    ]),
                Work("result-cards", "Result cards", "bi-file-earmark-text", "/exams/result-cards", "exam-dashboard", 2,
                    "Print branded student result cards from published marks.",
                    "Result cards are what families receive. Print only after marks are complete.",
                    ["Student result card", "Branded print"],
                    [
                        "Open Result cards.",
                        "Filter to the trial class.",
                        "Preview and print one card."
                    ]),
                Work("reports", "Exam reports", "bi-file-earmark-bar-graph", "/exams/reports", "exam-dashboard", 1,
                    "Run mark lists, analysis, and control reports for the term.",
                    "Exam reports are the office and board print of the same marks.",
                    ["Mark lists", "Analysis reports", "Excel export"],
                    [
                        "Open Exam reports.",
                        "Run a mark list or analysis.",
                        "Print or export."
                    ])
            },
            ["ONLINE_ASSESSMENT"] = new[]
            {
                Work("dashboard", "Online assessment dashboard", "bi-grid", "/online-assessments/dashboard", "online-assessments", 1,
                    "See published digital papers, attempts, and scoring status.",
                    "Online Assessment extends written exams into the browser. The dashboard is the operations view.",
                    ["Paper status", "Attempt activity"],
                    [
                        "Open the online assessment dashboard.",
                        "If no paper exists, open Create assessment."
                    ]),
                Work("create", "Create assessment", "bi-plus-circle", "/online-assessments?action=create", "online-assessments", 4,
                    "Build a timed digital paper with questions and an attempt window.",
                    "Create assessment is the authoring form. Link it to a class and subject that already exist from Master Data and Exams.",
                    ["Paper settings", "Questions and options", "Attempt window"],
                    [
                        "Open Create assessment.",
                        "Set title, class, and duration.",
                        "Add a few questions.",
                        "Publish a short attempt window."
                    ]),
                Work("papers", "Assessment papers", "bi-files", "/online-assessments", "online-assessments", 2,
                    "Manage existing digital papers, assignments, and attempt status.",
                    "Assessment papers is the library of online tests. Open a paper to assign learners or review attempts.",
                    ["Paper list", "Assign learners", "Attempt status"],
                    [
                        "Open Assessment papers.",
                        "Find the paper you created.",
                        "Assign the trial class if it is not already assigned."
                    ]),
                Work("reports", "Online assessment reports", "bi-file-earmark-bar-graph", "/online-assessments/reports", "online-assessments", 1,
                    "Review scores and attempt reports after learners submit.",
                    "Reports show automatic scoring results for the digital paper.",
                    ["Score reports", "Attempt listings"],
                    [
                        "Open Online assessment reports.",
                        "Run a score or attempt report for the trial paper."
                    ])
            },
            ["ASSESSMENT_INTELLIGENCE"] = new[]
            {
                Work("bank", "Question bank", "bi-collection", "/online-assessments/intelligence?view=bank", "online-assessments", 2,
                    "Store reusable questions that blueprints can pull into new papers.",
                    "The question bank is the quality library. Add items with subject and difficulty so later papers are not written from scratch.",
                    ["Reusable items", "Subject and difficulty", "Bank search"],
                    [
                        "Open Question bank.",
                        "Add or review a question.",
                        "Tag subject and difficulty."
                    ]),
                Work("blueprints", "Blueprints", "bi-diagram-3", "/online-assessments/intelligence?view=blueprints", "online-assessments", 2,
                    "Define how many items of each type a generated paper should contain.",
                    "Blueprints generate balanced papers from the bank instead of hand-picking every question.",
                    ["Item mix", "Paper generation rules"],
                    [
                        "Open Blueprints.",
                        "Review or create a simple blueprint.",
                        "Note how it maps to the question bank."
                    ]),
                Work("moderation", "Moderation", "bi-shield-check", "/online-assessments/intelligence?view=moderation", "online-assessments", 1,
                    "Review items or papers before they go live to learners.",
                    "Moderation is the quality gate. Use it after you have at least one bank item or paper.",
                    ["Review queue", "Approve or send back"],
                    [
                        "Open Moderation.",
                        "Review any pending item or paper."
                    ]),
                Work("remediation", "Remediation", "bi-lightning-charge", "/online-assessments/intelligence?view=remediation", "online-assessments", 1,
                    "Target follow-up practice from weak items after attempts exist.",
                    "Remediation uses attempt results. It is most useful after one online assessment has been sat.",
                    ["Weak items", "Follow-up practice"],
                    [
                        "Open Remediation.",
                        "See whether any weak items are listed from trial attempts."
                    ]),
                Work("monitoring", "Monitoring", "bi-bell", "/online-assessments/intelligence?view=monitoring", "online-assessments", 1,
                    "Watch live or recent attempt activity and alerts.",
                    "Monitoring is the invigilation view for digital papers.",
                    ["Attempt alerts", "Live activity"],
                    [
                        "Open Monitoring.",
                        "Review any alerts from the trial paper."
                    ]),
                Work("quality", "Item quality", "bi-activity", "/online-assessments/intelligence?view=quality", "online-assessments", 2,
                    "See which items are too hard or too easy after enough attempts.",
                    "Item quality is analysis, not authoring. It needs attempt data to be meaningful.",
                    ["Difficulty", "Discrimination", "Item analysis"],
                    [
                        "Open Item quality.",
                        "Read any available difficulty indicators.",
                        "Return to the question bank if an item needs rewriting."
                    ])
            },
            ["FEES"] = new[]
            {
                Work("dashboard", "Fees dashboard", "bi-grid", "/fees", "finance-dashboard", 1,
                    "Monitor billing, collections, and overdue balances before you open a workflow.",
                    "Fee Management is the cash engine. The dashboard tells you whether structures, invoices, or receipts still need attention.",
                    ["Billing and collection totals", "Overdue highlights"],
                    [
                        "Open Fees.",
                        "Read outstanding versus collected.",
                        "Open Fee structure if no charge exists yet."
                    ]),
                Work("setup", "Fee structure", "bi-sliders", "/fees/setup", "fees-entry", 3,
                    "Define fee heads, amounts, and which classes are billed.",
                    "Structure must exist before you generate invoices. Create one monthly or admission head for the trial class.",
                    ["Fee heads", "Amount and frequency", "Class applicability"],
                    [
                        "Open Fee structure.",
                        "Add a fee head with an amount.",
                        "Attach it to the trial campus and grade.",
                        "Save."
                    ]),
                Work("billing", "Generate fee invoices", "bi-receipt-cutoff", "/fees/entry?workflow=billing", "fees-entry", 3,
                    "Raise invoices against enrolled students from the structure you just defined.",
                    "Generate invoices only after Admissions has a student in the billed class.",
                    ["Billing period", "Student invoices", "Batch generation"],
                    [
                        "Open Generate fee invoices.",
                        "Select year, class, and period.",
                        "Generate for the trial student.",
                        "Open Fee records to confirm the invoice."
                    ]),
                Work("receive", "Receive fee payment", "bi-cash-coin", "/fees/entry?workflow=receive", "fees-entry", 3,
                    "Record a receipt against an outstanding student invoice.",
                    "Receive payment is the cashier desk. It creates the receipt trail that defaulters and the ledger depend on.",
                    ["Student search", "Amount and mode", "Receipt"],
                    [
                        "Open Receive fee payment.",
                        "Find the invoiced student.",
                        "Enter amount and payment mode.",
                        "Save and note the receipt."
                    ]),
                Work("records", "Fee records", "bi-list-check", "/fees/records", "fees-entry", 1,
                    "Search invoices, receipts, and outstanding balances.",
                    "Fee records is the audit list after billing and receipting.",
                    ["Invoice status", "Outstanding amount", "Receipt allocation"],
                    [
                        "Open Fee records.",
                        "Find the trial invoice.",
                        "Confirm paid versus balance."
                    ]),
                Work("defaulters", "Fee defaulters", "bi-exclamation-circle", "/fees/entry?workflow=defaulters", "fees-entry", 1,
                    "See students with overdue balances after invoices exist.",
                    "Defaulters is a control view. It is empty until invoices are unpaid.",
                    ["Overdue students", "Balance amounts"],
                    [
                        "Open Fee defaulters.",
                        "Review any overdue trial balances."
                    ]),
                Work("reconciliation", "Cashier reconciliation", "bi-cash-stack", "/fees/entry?workflow=reconciliation", "fees-entry", 1,
                    "Match cashier collections for a day or shift.",
                    "Reconciliation is the end-of-day cash control after receipts.",
                    ["Cashier totals", "Shift or date match"],
                    [
                        "Open Cashier reconciliation.",
                        "Select today.",
                        "Compare recorded receipts."
                    ]),
                Work("reports", "Fee reports", "bi-file-earmark-bar-graph", "/fees/reports", "finance-dashboard", 1,
                    "Print collection, arrears, and billing reports.",
                    "Fee reports are what accounts and the principal use for collection meetings.",
                    ["Collection and arrears", "Print and Excel"],
                    [
                        "Open Fee reports.",
                        "Run a collection or outstanding report.",
                        "Print or export."
                    ])
            },
            ["ACCOUNTING"] = new[]
            {
                Work("dashboard", "Accounting dashboard", "bi-grid", "/finance/accounting", "accounting-workspace", 1,
                    "See ledger readiness, open periods, and jump into the workspace.",
                    "General Ledger is the financial book of record. Start here to confirm the chart and period are usable.",
                    ["Ledger status", "Workspace shortcuts"],
                    [
                        "Open General Ledger.",
                        "If accounts are empty, open Chart of accounts first."
                    ]),
                Work("accounts", "Chart of accounts", "bi-diagram-3", "/finance/accounting/workspace?view=accounts", "accounting-workspace", 3,
                    "Maintain the account list that journals, fees, expenses, and payroll post into.",
                    "The chart must exist before operational finance can post. Add or review cash, income, and expense accounts for the trial.",
                    ["Account codes", "Account types", "Active accounts"],
                    [
                        "Open Chart of accounts.",
                        "Review existing accounts or add Cash and Fee income.",
                        "Keep codes unique."
                    ]),
                Work("journals", "Journals", "bi-journal-plus", "/finance/accounting/workspace?view=journals", "accounting-workspace", 3,
                    "Post a balanced journal to prove debit and credit control.",
                    "Journals are the manual posting form. Every line must balance before post.",
                    ["Journal header", "Debit and credit lines", "Post"],
                    [
                        "Open Journals.",
                        "Create a small balanced entry.",
                        "Post it.",
                        "Open Trial balance to confirm."
                    ]),
                Work("trial", "Trial balance", "bi-bar-chart", "/finance/accounting/workspace?view=trial", "accounting-workspace", 1,
                    "Read whether the books still balance after posting.",
                    "Trial balance is the control report inside the workspace.",
                    ["Debit and credit totals", "Account balances"],
                    [
                        "Open Trial balance.",
                        "Confirm totals match after your journal."
                    ]),
                Work("student-ledger", "Student ledger", "bi-person-lines-fill", "/finance/accounting/workspace?view=student", "accounting-workspace", 1,
                    "See a student’s financial movements when fees post to the ledger.",
                    "Student ledger is more useful after a fee invoice and receipt exist.",
                    ["Student search", "Invoice and receipt lines"],
                    [
                        "Open Student ledger.",
                        "Search the trial student.",
                        "Review any posted fee lines."
                    ]),
                Work("periods", "Accounting periods", "bi-calendar3", "/finance/accounting/periods", "accounting-workspace", 1,
                    "Open the fiscal period that journals are allowed to post into.",
                    "Closed periods block posting. Keep the trial period open.",
                    ["Period dates", "Open or close"],
                    [
                        "Open Periods.",
                        "Confirm the current period is open.",
                        "Do not close it during the trial."
                    ]),
                Work("posting-profiles", "Posting profiles", "bi-signpost-split", "/finance/accounting/posting-profiles", "accounting-workspace", 2,
                    "Map operational fees, expenses, or payroll to ledger accounts.",
                    "Posting profiles are how other finance modules reach the chart of accounts.",
                    ["Source module mapping", "Debit and credit accounts"],
                    [
                        "Open Posting profiles.",
                        "Review fee or expense mappings if present."
                    ]),
                Work("reports", "Accounting reports", "bi-file-earmark-bar-graph", "/finance/accounting/reports", "accounting-workspace", 1,
                    "Print ledgers, trial balance, and statements.",
                    "Accounting reports are the formal books output.",
                    ["Ledgers and statements", "Print and Excel"],
                    [
                        "Open Accounting reports.",
                        "Run trial balance or a ledger.",
                        "Print or export."
                    ])
            },
            ["EXPENSES"] = new[]
            {
                Work("dashboard", "Expense dashboard", "bi-grid", "/finance/expenses", "finance-dashboard", 1,
                    "See pending expense approvals and paid totals.",
                    "Expense Management records money leaving the school. The dashboard shows what still needs entry or approval.",
                    ["Pending approvals", "Paid totals"],
                    [
                        "Open Expenses.",
                        "Use Expense entry to capture a sample bill."
                    ]),
                Work("entry", "Expense entry", "bi-plus-circle", "/finance/expenses/entry", "finance-dashboard", 3,
                    "Capture a campus expense with vendor, category, amount, and evidence.",
                    "Entry is the claim form. It should post toward General Ledger accounts after approval.",
                    ["Vendor and category", "Amount and evidence", "Submit"],
                    [
                        "Open Expense entry.",
                        "Enter a small campus expense.",
                        "Attach evidence if asked.",
                        "Submit for approval."
                    ]),
                Work("records", "Expense records", "bi-list-check", "/finance/expenses/records", "finance-dashboard", 1,
                    "Search expense claims by status, campus, and date.",
                    "Records is the audit list after submit.",
                    ["Status filters", "Claim history"],
                    [
                        "Open Expense records.",
                        "Find the claim you entered.",
                        "Open it if you need to correct a draft."
                    ]),
                Work("reports", "Expense reports", "bi-file-earmark-bar-graph", "/finance/expenses/reports", "finance-dashboard", 1,
                    "Print expense activity by campus or category.",
                    "Expense reports support approval and audit meetings.",
                    ["Campus and category reports", "Print and Excel"],
                    [
                        "Open Expense reports.",
                        "Run a listing for the trial period."
                    ])
            },
            ["PAYROLL"] = new[]
            {
                Work("dashboard", "Payroll dashboard", "bi-grid", "/finance/payroll", "payroll-management", 1,
                    "See configuration readiness and recent payroll runs.",
                    "Payroll needs staff from Master Data and accounts from General Ledger. The dashboard shows whether setup is complete.",
                    ["Setup status", "Recent runs"],
                    [
                        "Open Payroll.",
                        "Open Payroll setup if components are missing."
                    ]),
                Work("setup", "Payroll setup", "bi-sliders", "/finance/payroll/setup", "payroll-management", 3,
                    "Configure salary components before you process a run.",
                    "Setup defines earnings, deductions, and how they post. Do this before Payroll runs.",
                    ["Salary components", "Posting links"],
                    [
                        "Open Payroll setup.",
                        "Review or add a basic salary component.",
                        "Save."
                    ]),
                Work("runs", "Payroll runs", "bi-calculator", "/finance/payroll/runs", "payroll-management", 3,
                    "Process a sample salary run for staff who have pay configuration.",
                    "A run calculates pay and can post to the ledger. Use a small staff set for the trial.",
                    ["Pay period", "Calculate", "Post or issue payslips"],
                    [
                        "Open Payroll runs.",
                        "Select a period.",
                        "Calculate for the trial staff.",
                        "Review totals before posting."
                    ]),
                Work("records", "Payroll records", "bi-list-check", "/finance/payroll/records", "payroll-management", 1,
                    "Inspect processed payslips and run history.",
                    "Records is the employee-level result of a run.",
                    ["Payslip rows", "Run history"],
                    [
                        "Open Payroll records.",
                        "Open a processed staff row."
                    ]),
                Work("reports", "Payroll reports", "bi-file-earmark-bar-graph", "/finance/payroll/reports", "payroll-management", 1,
                    "Print payroll registers and payslip listings.",
                    "Payroll reports are the finance and HR print of the run.",
                    ["Registers", "Payslip listings"],
                    [
                        "Open Payroll reports.",
                        "Run a register for the trial period."
                    ])
            },
            ["COMMUNICATION"] = new[]
            {
                Work("dashboard", "Communication portal", "bi-grid", "/communication", "communication-portal", 1,
                    "See messaging channels, broadcasts, and delivery activity from one desk.",
                    "The Communication Portal is the official outbound desk. Notices and parent conversations sit on top of this channel discipline.",
                    ["Channel overview", "Broadcast and assignment shortcuts"],
                    [
                        "Open Communication.",
                        "Read delivery activity.",
                        "Open Broadcast entry to send a test message to a small group."
                    ]),
                Work("broadcasts", "Broadcast management", "bi-send", "/communication/broadcasts", "communication-portal", 1,
                    "Review school-wide or targeted broadcasts before sending a new one.",
                    "Broadcasts are one-to-many official messages. Keep the first trial audience small.",
                    ["Broadcast list", "Audience and status"],
                    [
                        "Open Broadcast management.",
                        "Review any existing broadcasts.",
                        "Use Broadcast entry to create one."
                    ]),
                Work("broadcast-entry", "Broadcast entry", "bi-plus-circle", "/communication/broadcasts/entry", "communication-portal", 3,
                    "Compose a targeted message and choose the recipient group.",
                    "Broadcast entry is the compose form. Recipient groups should come from Master Data roles or classes.",
                    ["Message body", "Recipient group", "Send or schedule"],
                    [
                        "Open Broadcast entry.",
                        "Write a short trial announcement.",
                        "Select a small recipient group.",
                        "Send or save as draft."
                    ]),
                Work("broadcast-records", "Broadcast records", "bi-list-check", "/communication/broadcasts/records", "communication-portal", 1,
                    "Audit what was sent and whether delivery succeeded.",
                    "Records prove the official message went out.",
                    ["Sent history", "Delivery status"],
                    [
                        "Open Broadcast records.",
                        "Find the trial message.",
                        "Check delivery status."
                    ]),
                Work("assignments", "Assignments", "bi-journal-check", "/communication/assignments", "communication-portal", 1,
                    "See homework and assignment distribution to classes.",
                    "Assignments use the same recipient model as broadcasts but are academic tasks.",
                    ["Assignment list", "Class targeting"],
                    [
                        "Open Assignments.",
                        "Use Assignment entry to publish one task."
                    ]),
                Work("assignment-entry", "Assignment entry", "bi-plus-circle", "/communication/assignments/entry", "communication-portal", 2,
                    "Publish a class assignment with due date and audience.",
                    "Entry targets a class that already exists in Master Data.",
                    ["Title and due date", "Class audience", "Publish"],
                    [
                        "Open Assignment entry.",
                        "Enter title and due date.",
                        "Select the trial class.",
                        "Save."
                    ]),
                Work("groups", "Recipient groups", "bi-people", "/communication/messages/groups", "communication-portal", 2,
                    "Build reusable audiences for broadcasts and messages.",
                    "Groups keep you from picking recipients one by one. Build one small trial group.",
                    ["Group name", "Members", "Reuse on broadcasts"],
                    [
                        "Open Message groups.",
                        "Create a small group.",
                        "Add a member.",
                        "Use it on the next broadcast."
                    ]),
                Work("reports", "Communication reports", "bi-file-earmark-bar-graph", "/communication/reports", "communication-portal", 1,
                    "Print delivery and broadcast activity.",
                    "Communication reports are the accountability print of outbound messaging.",
                    ["Delivery reports", "Broadcast listings"],
                    [
                        "Open Communication reports.",
                        "Run a delivery or broadcast report."
                    ])
            },
            ["NOTICES"] = new[]
            {
                Work("dashboard", "Notices dashboard", "bi-grid", "/notices", "notices-dashboard", 1,
                    "See active notices and who still needs to read them.",
                    "News and Notices is the accountable school board. The dashboard shows live items and unread counts.",
                    ["Active notices", "Unread tracking"],
                    [
                        "Open Notices.",
                        "Use Notice entry to publish a short trial notice."
                    ]),
                Work("entry", "Notice entry", "bi-plus-circle", "/notices/entry", "notices-dashboard", 3,
                    "Publish a targeted, time-bounded notice to roles or classes.",
                    "Entry chooses audience and visible-until date so the board does not stay stale.",
                    ["Title and body", "Role or class audience", "Visible until"],
                    [
                        "Open Notice entry.",
                        "Write a short announcement.",
                        "Target Admin or a trial class.",
                        "Set an end date and publish."
                    ]),
                Work("records", "Notice records", "bi-list-check", "/notices/records", "notices-dashboard", 1,
                    "Find published notices and see seen state.",
                    "Records is the archive and read-tracking list.",
                    ["Notice history", "Seen state"],
                    [
                        "Open Notice records.",
                        "Find the trial notice.",
                        "Check whether it is still active."
                    ])
            },
            ["PARENT_ENGAGEMENT"] = new[]
            {
                Work("connect", "Parent-Teacher Connect", "bi-people", "/parent-engagement", "parent-teacher-connect", 4,
                    "Open a student-linked conversation so teachers do not share personal numbers.",
                    "Parent Engagement keeps family chat inside the school record, tied to a student. It needs an enrolled student with a guardian from Admissions.",
                    ["Student-linked thread", "Teacher and parent messages", "Conversation history"],
                    [
                        "Open Parent-Teacher Connect.",
                        "Select a registered student.",
                        "Start or open a thread.",
                        "Send a short trial message.",
                        "Confirm it stays on the student record."
                    ])
            },
            ["PURCHASE"] = new[]
            {
                Work("dashboard", "Purchase dashboard", "bi-grid", "/purchase", "purchase-management", 1,
                    "See open orders, receipts waiting, and supplier activity.",
                    "Purchase Management is how stock enters the school. Start here, then add a supplier if Master Data does not have one yet.",
                    ["Open orders", "Receipts waiting"],
                    [
                        "Open Purchase.",
                        "If suppliers are missing, open Suppliers first."
                    ]),
                Work("suppliers", "Suppliers", "bi-truck", "/master-data/supplier", "purchase-management", 2,
                    "Create the vendor records purchase orders will use.",
                    "Suppliers live in Master Data but belong to this purchase walkthrough because orders cannot start without them.",
                    ["Supplier name", "Contact details", "Active vendor"],
                    [
                        "Open Suppliers.",
                        "Add a trial vendor.",
                        "Keep the record active."
                    ]),
                Work("orders", "Purchase orders", "bi-file-earmark-text", "/purchase/orders", "purchase-management", 3,
                    "Raise an order to a supplier for warehouse or shop destination.",
                    "Purchase orders are the legal request for goods. Choose destination Store or Shop so later modules can receive.",
                    ["Supplier and destination", "Order lines", "Submit"],
                    [
                        "Open Purchase orders.",
                        "Create an order to the trial supplier.",
                        "Add a line quantity.",
                        "Save or submit."
                    ]),
                Work("receipts", "Goods receipts", "bi-box-arrow-in-down", "/purchase/receipts", "purchase-management", 2,
                    "Receive ordered goods into a campus warehouse.",
                    "Goods receipt creates expected inventory that Store and Shop can use.",
                    ["Order selection", "Received quantities", "Warehouse"],
                    [
                        "Open Goods receipts.",
                        "Select the trial order.",
                        "Confirm received qty and warehouse.",
                        "Save."
                    ]),
                Work("reports", "Purchase reports", "bi-file-earmark-bar-graph", "/purchase/reports", "purchase-management", 1,
                    "Print orders, receipts, and supplier activity.",
                    "Purchase reports are the procurement audit print.",
                    ["Order and receipt reports", "Print and Excel"],
                    [
                        "Open Purchase reports.",
                        "Run an order or receipt listing."
                    ])
            },
            ["STORE"] = new[]
            {
                Work("dashboard", "Store dashboard", "bi-grid", "/store", "store-management", 1,
                    "See warehouse balances and requisitions waiting to issue.",
                    "Store Management is internal inventory after goods receipt. The dashboard shows whether there is stock to issue.",
                    ["Stock position", "Open requisitions"],
                    [
                        "Open Store.",
                        "If products are missing, open Products first."
                    ]),
                Work("products", "Products", "bi-box-seam", "/master-data/products", "store-management", 2,
                    "Define items that warehouses, purchases, and the shop will stock.",
                    "Products are Master Data, walked here because Store and Shop cannot move stock without them.",
                    ["Product name", "Category", "Stocked item"],
                    [
                        "Open Products.",
                        "Add a trial item such as a notebook.",
                        "Keep it active."
                    ]),
                Work("categories", "Categories", "bi-tags", "/master-data/category", "store-management", 1,
                    "Group products for store and shop catalogs.",
                    "Categories keep the catalog browsable.",
                    ["Category name", "Product grouping"],
                    [
                        "Open Categories.",
                        "Add a simple category such as Stationery."
                    ]),
                Work("warehouses", "Warehouses", "bi-building", "/master-data/warehouse", "store-management", 1,
                    "Name the campus stores that hold stock balances.",
                    "Goods receipt and issues both need a warehouse.",
                    ["Warehouse name", "Campus link"],
                    [
                        "Open Warehouses.",
                        "Confirm the trial campus warehouse exists."
                    ]),
                Work("requisitions", "Requisitions", "bi-clipboard-check", "/store/requisitions", "store-management", 3,
                    "Request internal stock and issue it with an audit trail.",
                    "Requisitions are how departments pull from the warehouse after purchase receipt.",
                    ["Request lines", "Approve and issue"],
                    [
                        "Open Requisitions.",
                        "Create a small internal request.",
                        "Issue if stock exists from Purchase."
                    ]),
                Work("stock", "Stock", "bi-boxes", "/store/stock", "store-management", 1,
                    "Read current warehouse quantities after receipts and issues.",
                    "Stock is the live balance view.",
                    ["Warehouse quantities", "Product balances"],
                    [
                        "Open Stock.",
                        "Find the trial product.",
                        "Confirm quantity after receipt."
                    ]),
                Work("reports", "Store reports", "bi-file-earmark-bar-graph", "/store/reports", "store-management", 1,
                    "Print stock, issue, and requisition activity.",
                    "Store reports are the inventory audit print.",
                    ["Stock and issue reports", "Print and Excel"],
                    [
                        "Open Store reports.",
                        "Run a stock or issue listing."
                    ])
            },
            ["SHOP"] = new[]
            {
                Work("dashboard", "Shop dashboard", "bi-grid", "/shop", "shop-management", 1,
                    "See sales, stock impact, and open the point of sale.",
                    "Shop Management is the school counter. It sells from warehouse quantities maintained in Store.",
                    ["Sales totals", "POS shortcut"],
                    [
                        "Open Shop.",
                        "Go to POS / Sales to make a sample sale."
                    ]),
                Work("sales", "POS / Sales", "bi-receipt", "/shop/sales", "shop-management", 3,
                    "Sell a stocked item through the school point of sale.",
                    "POS is the basket and payment screen. Use a product that has stock from Store.",
                    ["Item basket", "Payment", "Stock impact"],
                    [
                        "Open POS / Sales.",
                        "Add the trial product.",
                        "Complete a small cash sale.",
                        "Check Shop inventory after."
                    ]),
                Work("inventory", "Shop inventory", "bi-boxes", "/shop/inventory", "shop-management", 1,
                    "See quantities available to the shop counter.",
                    "Shop inventory should drop after a sale and rise after a shop-destined purchase receipt.",
                    ["Shop quantities", "Product availability"],
                    [
                        "Open Shop inventory.",
                        "Confirm the sold item quantity changed."
                    ]),
                Work("purchase", "Purchase for shop", "bi-cart-plus", "/purchase/orders?destination=Shop", "purchase-management", 2,
                    "Raise a purchase order destined for the shop instead of the main store.",
                    "Shop restock still goes through Purchase, with destination Shop.",
                    ["Shop destination", "Order lines"],
                    [
                        "Open Purchase for shop.",
                        "Create a small shop-destined order if you want to restock."
                    ]),
                Work("reports", "Shop reports", "bi-file-earmark-bar-graph", "/shop/reports", "shop-management", 1,
                    "Print sales, revenue, and stock-impact reports.",
                    "Shop reports are the counter’s audit print.",
                    ["Sales and stock-impact", "Print and Excel"],
                    [
                        "Open Shop reports.",
                        "Run a sales listing for today."
                    ])
            }
        };

    /// <summary>
    /// Returns the stored array itself as an IReadOnlyList, not a copy, so repeated calls for one
    /// module return the same instance. An empty list means the module key is blank or not in the
    /// table. Find builds on this method, so its handling of unknown modules comes from here.
    /// </summary>
    public static IReadOnlyList<TrialJourneyWorkItemDefinition> ForModule(string moduleKey)
    {
        // The blank check runs first because Dictionary.TryGetValue throws ArgumentNullException
        // on a null key, and the short-circuit || keeps a null key from reaching it. The key is
        // not trimmed, so " FEES" with a leading space misses the table and gets the empty result.
        // Array.Empty hands back a cached shared instance, so each miss costs no allocation.
        if (string.IsNullOrWhiteSpace(moduleKey) || !Items.TryGetValue(moduleKey, out var list))
            return Array.Empty<TrialJourneyWorkItemDefinition>();

        // This is the same array object the table holds, only exposed through the read-only
        // interface.
        return list;
    }

    /// <summary>
    /// Finds the item by module first, then by item key, ignoring case in both lookups. For
    /// example, Find("exams", "Marks") resolves the EXAMS list and then the item whose WorkItemKey
    /// equals "marks", which is the entry routed to "/exams/manage/marks". An unknown module gives
    /// an empty list and so returns null, and so does an unknown item key. A null workItemKey
    /// compares unequal to every item because string.Equals returns false for a null argument. The
    /// scan is linear, and the longest lists in the table (LEAVE and EXAMS) have eleven items each.
    /// </summary>
    public static TrialJourneyWorkItemDefinition? Find(string moduleKey, string workItemKey) =>
        ForModule(moduleKey).FirstOrDefault(item => item.WorkItemKey.Equals(workItemKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Field-level help for the screen behind a work item (contextual help source).
    /// </summary>
    public static HelpTopic? GuideFor(TrialJourneyWorkItemDefinition item)
    {
        // The code treats the result as nullable throughout, and each later line has a fallback,
        // so a route with no help page still yields a topic. The route is passed exactly as
        // stored, including any query string such as "?tab=slot" or "?view=bank".
        var page = ContextualHelpCatalog.Resolve(item.Route);
        // Here ?? binds tighter than ?:, so the else branch reads as (page?.Steps ?? empty). The
        // item's own how-to steps win whenever it has any, and the page's steps are used only for
        // an item with none. Every item declared in this table has at least two how-to lines, so
        // for these items the page's steps are never chosen.
        var steps = item.HowToUse.Count > 0 ? item.HowToUse : page?.Steps ?? Array.Empty<string>();
        // Fields, tips and related links exist only on the help page, with no item-side fallback,
        // so an unresolved route gives empty lists for all three rather than nulls.
        var fields = page?.Fields ?? Array.Empty<HelpField>();
        var tips = page?.Tips ?? Array.Empty<string>();
        // These locals are computed as tips then related, but HelpTopic takes related before tips.
        // Keep that in mind when editing the constructor call below.
        var related = page?.Related ?? Array.Empty<HelpLink>();
        // This is the opposite priority to steps: the page's purpose is preferred, and the item's
        // Description is used when there is no page or its Purpose is blank. For example, a page
        // whose Purpose is "" falls back to the item text. The null-forgiving page! is reached
        // only when IsNullOrWhiteSpace returned false. That cannot happen for a null page, because
        // page?.Purpose is then null.
        var purpose = string.IsNullOrWhiteSpace(page?.Purpose) ? item.Description : page!.Purpose;

        // The arguments are positional, in the order module, title, purpose, steps, fields,
        // related, tips. Steps and tips are both string lists, so swapping them would still
        // compile but would show tips as steps. The module label falls back to "Trial" when no
        // help page resolved. The title always comes from the work item, never from the page.
        return new HelpTopic(
            page?.Module ?? "Trial",
            item.Title,
            purpose,
            steps,
            fields,
            related,
            tips);
    }

    /// <summary>Builds the live screen route from the hub so trial context is preserved in the query string.</summary>
    public static string LiveRoute(string route, string moduleKey) =>
        route + (route.Contains('?', StringComparison.Ordinal) ? "&" : "?")
        + "fromJourney=" + Uri.EscapeDataString(moduleKey);

    /// <summary>
    /// The module key is inserted as given, without the escaping LiveRoute applies. For example,
    /// "PARENT_ENGAGEMENT" yields "/trial-journey/PARENT_ENGAGEMENT". If that segment is later
    /// passed back into ForModule, its case does not matter because the table compares keys
    /// ignoring case.
    /// </summary>
    public static string ModulePageRoute(string moduleKey) => $"/trial-journey/{moduleKey}";

    /// <summary>
    /// A positional factory that keeps the table rows short. Arguments flow straight to the
    /// TrialJourneyWorkItemDefinition constructor in the order key, title, icon, route,
    /// screenshotKey, minutes, summary, description, covers, howTo. Summary and description are
    /// adjacent strings, and covers and howTo are adjacent string arrays, so a row that swaps them
    /// still compiles. The bracketed literals in the table become string[] because that is the
    /// parameter type here. Several rows share one screenshotKey, such as "master-data-dashboard",
    /// so it does not identify an item. The minutes values in the table range from 1 to 4.
    /// </summary>
    private static TrialJourneyWorkItemDefinition Work(
        string key,
        string title,
        string icon,
        string route,
        string screenshotKey,
        int minutes,
        string summary,
        string description,
        string[] covers,
        string[] howTo) =>
        new(key, title, icon, route, screenshotKey, minutes, summary, description, covers, howTo);
}
