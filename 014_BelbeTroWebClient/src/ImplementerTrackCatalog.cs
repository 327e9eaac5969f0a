/*
 * Holds a fixed, in-memory catalog of nine role-based onboarding tracks and answers lookups over
 * it. Each track is an ordered list of guided steps, and each step carries a route, a menu path,
 * how-to lines and a minute estimate. Callers can find a track or step by key, get a suggested
 * track from a user's roles, and hide from the admin track the two steps that the trial seed
 * already performs. Step order doubles as prerequisite order, and progress rows with a covered
 * status remove steps from the pending list. The only state is the static read-only Tracks list,
 * and every key comparison ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelbeTro.Web.Client;

/// <summary>Role-focused implementation tracks aligned to trial admin seed.</summary>
public static class ImplementerTrackCatalog
{
    /// <summary>
    /// Track keys are stored in lower case, but every lookup in this class compares them with
    /// OrdinalIgnoreCase, so "Admin" or "ADMIN" from a caller finds the same track. Each key names
    /// exactly one entry in Tracks. AdminTrack is the only key tested by name elsewhere, in
    /// VisibleSteps. The admin track has nine steps, from admin-profile to admin-ready.
    /// </summary>
    public const string AdminTrack = "admin";
    /// <summary>
    /// Key of the accountant track, which has six steps from acct-fees-home to acct-fee-reports.
    /// </summary>
    public const string AccountantTrack = "accountant";
    /// <summary>
    /// Key of the teacher track, which has five steps from teach-attendance to teach-notices.
    /// </summary>
    public const string TeacherTrack = "teacher";
    /// <summary>
    /// Key of the principal track, which has five steps from prin-hub to prin-access.
    /// </summary>
    public const string PrincipalTrack = "principal";
    /// <summary>
    /// Key of the student track, which has five steps from stu-dashboard to stu-online.
    /// </summary>
    public const string StudentTrack = "student";
    /// <summary>
    /// Key of the parent track, which is the shortest in the catalog with three steps.
    /// </summary>
    public const string ParentTrack = "parent";
    /// <summary>
    /// Key of the store track, which has five steps from store-home to store-reports.
    /// </summary>
    public const string StoreTrack = "store";
    /// <summary>
    /// Key of the shop track, which has four steps from shop-home to shop-reports.
    /// </summary>
    public const string ShopTrack = "shop";
    /// <summary>
    /// Key of the hr track, which is the last entry in Tracks and so the last one SuggestTrackKey
    /// tries.
    /// </summary>
    public const string HrTrack = "hr";

    /// <summary>School profile + sample users are provisioned by the trial admin seed workflow.</summary>
    public const string AdminSchoolProfileStepKey = "admin-profile";
    /// <summary>
    /// This key and AdminSchoolProfileStepKey are the first and fourth steps of the admin track.
    /// They are the only keys IsTrialSeededAdminStep recognises, so renaming either one also
    /// changes which steps VisibleSteps hides.
    /// </summary>
    public const string AdminCreateUsersStepKey = "admin-users";

    /// <summary>
    /// Returns true only for a non-blank key equal to one of the two seeded admin step keys,
    /// ignoring case. "ADMIN-USERS" matches, but " admin-users" with a leading space does not,
    /// because the key is not trimmed. The blank check runs first, so Equals is never called on
    /// null. IsTrialSchoolIdentityStep just forwards here, so the two names always agree.
    /// </summary>
    public static bool IsTrialSeededAdminStep(string? stepKey)
        => !string.IsNullOrWhiteSpace(stepKey)
           && (stepKey.Equals(AdminSchoolProfileStepKey, StringComparison.OrdinalIgnoreCase)
               || stepKey.Equals(AdminCreateUsersStepKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>School profile and login users are provisioned by the trial admin seed.</summary>
    public static bool IsTrialSchoolIdentityStep(string? stepKey)
        => IsTrialSeededAdminStep(stepKey);

    /// <summary>
    /// Gives the steps to show for a track. Only the admin track is ever filtered, and only when
    /// the caller asks to omit the seeded identity steps. In that case the school-profile and
    /// create-users steps are removed and the rest keep their order, so the admin track's nine
    /// steps become seven, starting with admin-master-data.
    /// </summary>
    public static IReadOnlyList<ImplementerStepDefinition> VisibleSteps(
        ImplementerTrackDefinition track,
        bool omitTrialSchoolIdentityStep)
    {
        // Either condition alone returns the list unfiltered. Omit set to false on the admin track
        // returns the full list, and so does omit set to true on, say, the teacher track.
        if (!omitTrialSchoolIdentityStep
            || !track.TrackKey.Equals(AdminTrack, StringComparison.OrdinalIgnoreCase))
        {
            // Returns the track's own list instance, not a new collection.
            return track.Steps;
        }

        // The filtered path builds a new array, so hiding steps never changes the catalog itself.
        // Step positions computed by GetPrerequisiteSteps still come from the full list and so
        // still count the two hidden steps. For example, admin-teachers lists admin-profile as
        // prerequisite 1.
        return track.Steps
            .Where(step => !IsTrialSeededAdminStep(step.StepKey))
            .ToArray();
    }

    /// <summary>
    /// Nine tracks in a fixed order: admin, accountant, teacher, principal, student, parent, store,
    /// shop, hr. SuggestTrackKey returns the first track whose role list matches, so this order
    /// settles ties. The order of steps inside each track is the prerequisite order used by
    /// GetPrerequisiteSteps. Each track is built positionally from its key, a title, a description,
    /// an icon class name, a category string, its role names and its steps. Every step goes through
    /// the Step helper. Step keys carry a per-track prefix and are unique across the whole catalog.
    /// </summary>
    public static readonly IReadOnlyList<ImplementerTrackDefinition> Tracks =
    [
        new(
            AdminTrack,
            "School Admin / Owner",
            "Make the school ready to operate: identity, master data, users, fees, and teaching coverage.",
            "bi-building-gear",
            "admin",
            new[] { "SuperAdmin", "Admin" },
            new[]
            {
                Step(
                    AdminSchoolProfileStepKey,
                    "School name and logo",
                    "Give the school its official identity",
                    "Every screen and printed document shows this name and logo.",
                    "Open School Profile and save your official school details.",
                    "/settings/school-profile",
                    new[] { "Settings", "School Profile" },
                    new[]
                    {
                        "Open Settings from the top menu.",
                        "Click School Profile in the left menu.",
                        "Enter the official school name.",
                        "Upload the school logo if you have it.",
                        "Save, then return here and Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/settings/school-profile"),

                Step(
                    "admin-master-data",
                    "Campuses and classes",
                    "Build the school structure everything else attaches to",
                    "Attendance, fees, timetable, and exams need campus, year, grade, section, and subject first.",
                    "Create the basic academic structure in Master Data.",
                    "/master-data",
                    new[] { "Administration", "Master Data" },
                    new[]
                    {
                        "Open Master Data from the dashboard hub or left menu.",
                        "Create Campus first.",
                        "Create Academic Year for that campus.",
                        "Create Grade Levels, then Sections under each grade.",
                        "Create Subjects.",
                        "Use Excel upload if you have many rows — download template, fill, upload.",
                        "Return here and Mark done when the structure exists."
                    },
                    minutes: 12,
                    helpRoute: "/master-data"),

                Step(
                    "admin-teachers",
                    "Register teachers",
                    "Add the people who will teach classes",
                    "Timetable and attendance need real teacher records before you assign work.",
                    "Register at least one teacher in Teacher Registration.",
                    "/master-data/teacher-registration",
                    new[] { "Administration", "Master Data", "Teacher Registration" },
                    new[]
                    {
                        "Open Teacher Registration.",
                        "Enter staff code, name, and teaching designation.",
                        "Assign campus and set the record Active.",
                        "Save the teacher.",
                        "Return here and Mark done."
                    },
                    minutes: 6,
                    helpRoute: "/master-data/teacher-registration"),

                Step(
                    AdminCreateUsersStepKey,
                    "Create login users",
                    "Give staff a way to sign in",
                    "A person record is not enough — each staff member needs a username, password, and role.",
                    "Create users and assign roles on User Setup.",
                    "/security/identity-setup",
                    new[] { "Settings", "Access Management", "User Setup" },
                    new[]
                    {
                        "Open Settings → Access Management → User Setup.",
                        "Create a user with username and temporary password.",
                        "Tick Must change password if this is a temporary password.",
                        "Assign a role (Teacher, Accountant, Principal, …).",
                        "Share the login with the person, then Mark done."
                    },
                    minutes: 5,
                    helpRoute: "/security/identity-setup"),

                Step(
                    "admin-roles",
                    "Who can open which form",
                    "Review access already granted to each role",
                    "Trial roles already have form permissions. Confirm them, adjust if needed, then continue.",
                    "Open Role Management, review granted access, and Mark done.",
                    "/security/role-management",
                    new[] { "Settings", "Access Management", "Role Management" },
                    new[]
                    {
                        "Open Settings → Access Management → Role Management.",
                        "Select a role (Teacher, Accountant, Principal, …).",
                        "Review the Granted forms list — access is already seeded.",
                        "Change any form actions if you need to, then Save.",
                        "When the access looks right, return here and Mark done."
                    },
                    minutes: 8,
                    helpRoute: "/security/role-management"),

                Step(
                    "admin-admissions",
                    "Register a sample student",
                    "Create one complete learner record",
                    "Fees and attendance need at least one enrolled student to practice with.",
                    "Register one student with campus, grade, and section.",
                    "/student-admin/onboarding",
                    new[] { "Academic", "Admissions / Students", "Student Registration" },
                    new[]
                    {
                        "Open Student Registration (onboarding).",
                        "Enter student name and admission date.",
                        "Choose Academic Year, Campus, Grade, and Section.",
                        "Add parent/guardian contact if available.",
                        "Save the student.",
                        "Return here and Mark done."
                    },
                    minutes: 8,
                    helpRoute: "/student-admin/onboarding"),

                Step(
                    "admin-fees-setup",
                    "Fee structure",
                    "Define how students are billed",
                    "Invoices cannot generate until fee charges exist for the grades you bill.",
                    "Open Fee Structure and confirm charges for your grades.",
                    "/fees/setup",
                    new[] { "Finance", "Fee Management", "Fee Structure" },
                    new[]
                    {
                        "Open Finance from the top menu.",
                        "Open Fee Management, then Fee Structure.",
                        "Confirm or create charges for the grades you will bill.",
                        "Save.",
                        "Return here and Mark done."
                    },
                    minutes: 6,
                    helpRoute: "/fees/setup"),

                Step(
                    "admin-timetable",
                    "Teacher to subject coverage",
                    "Decide who teaches which class subject",
                    "Exam marks and class schedules depend on this teacher–subject allocation.",
                    "Assign teachers to subjects and sections in the crosstab.",
                    "/timetable/teacher-subject-crosstab",
                    new[] { "Academic", "Timetable", "Teacher to Subject" },
                    new[]
                    {
                        "Open Timetable → Teacher to Subject crosstab.",
                        "Choose Campus and Academic Year.",
                        "Click a cell and assign subjects for that teacher and section.",
                        "Save the allocations.",
                        "Return here and Mark done."
                    },
                    minutes: 8,
                    helpRoute: "/timetable/teacher-subject-crosstab"),

                Step(
                    "admin-ready",
                    "You are ready",
                    "Hand daily work to each role",
                    "Admin setup is complete when structure, users, and sample data exist.",
                    "Open the dashboard hub and invite staff to their own Implementation tracks.",
                    "/app",
                    new[] { "Home", "Dashboard hub" },
                    new[]
                    {
                        "Open the Dashboard hub.",
                        "Ask Accountant to open Implementation → Accountant track.",
                        "Ask Teacher to open Implementation → Teacher track.",
                        "Ask Principal to open Implementation → Principal track.",
                        "Mark done — your Admin track is complete."
                    },
                    minutes: 3)
            }),

        new(
            AccountantTrack,
            "Accountant",
            "Run daily fees: structure, generate invoices, receive payment, and check records.",
            "bi-cash-coin",
            "finance",
            new[] { "Accountant" },
            new[]
            {
                Step(
                    "acct-fees-home",
                    "Find Fee Management",
                    "Reach the daily fee workspace",
                    "All billing work starts from Fee Management under Finance.",
                    "Open Fee Management so you know the home screen for fees.",
                    "/fees",
                    new[] { "Finance", "Fee Management" },
                    new[]
                    {
                        "Click Finance in the top menu.",
                        "In the Finance side list, click Fee Management.",
                        "You should see Fee Dashboard / Fee Entry options.",
                        "Return here and Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/fees"),

                Step(
                    "acct-fees-setup",
                    "Confirm fee structure",
                    "Make sure charges exist before billing",
                    "Generate Invoices uses the fee structure — empty structure means no challans.",
                    "Open Fee Structure and verify charges for your grades.",
                    "/fees/setup",
                    new[] { "Finance", "Fee Management", "Fee Structure" },
                    new[]
                    {
                        "From Fee Management open Fee Structure.",
                        "Check that grades you bill have active charges.",
                        "Add or fix missing fee heads if needed.",
                        "Save, then Mark done."
                    },
                    minutes: 5,
                    helpRoute: "/fees/setup"),

                Step(
                    "acct-generate-invoices",
                    "Generate fee invoices",
                    "Create monthly challans for a class or campus",
                    "This is how students get bills for the month — do this before collecting cash.",
                    "On Fee Entry, use Generate Invoices for the billing group.",
                    "/fees/entry",
                    new[] { "Finance", "Fee Management", "Fee Entry", "Generate Invoices" },
                    new[]
                    {
                        "Open Finance → Fee Management → Fee Entry.",
                        "Select the Generate Invoices workflow (not Receive Payment yet).",
                        "Choose billing session / academic year if asked.",
                        "Select campus, grade, section, and billing month as shown on the form.",
                        "Review how many students will be billed.",
                        "Generate the invoice batch.",
                        "Confirm the batch appears in Invoice Generation Batches.",
                        "Return here and Mark done."
                    },
                    minutes: 8,
                    helpRoute: "/fees/entry"),

                Step(
                    "acct-receive-payment",
                    "Receive a payment",
                    "Record money against open invoices",
                    "Cash, bank, or card collections must be allocated to invoices to clear balances.",
                    "On Fee Entry, switch to Receive Payment and post one receipt.",
                    "/fees/entry",
                    new[] { "Finance", "Fee Management", "Fee Entry", "Receive Payment" },
                    new[]
                    {
                        "Stay on Fee Entry.",
                        "Select Receive Payment.",
                        "Search and select the student.",
                        "Enter amount, payment mode, and reference if required.",
                        "Allocate the payment to open invoices.",
                        "Save / receive the payment.",
                        "Return here and Mark done."
                    },
                    minutes: 6,
                    helpRoute: "/fees/entry"),

                Step(
                    "acct-fee-records",
                    "Review fee records",
                    "Verify invoices and receipts look correct",
                    "Records are your audit trail before reports go to the principal.",
                    "Open Fee Records and check the latest invoices or receipts.",
                    "/fees/records",
                    new[] { "Finance", "Fee Management", "Fee Records" },
                    new[]
                    {
                        "Open Fee Records from Fee Management.",
                        "Filter by campus or date if needed.",
                        "Open one invoice and one receipt to confirm amounts.",
                        "Mark done when the trail looks right."
                    },
                    minutes: 4,
                    helpRoute: "/fees/records"),

                Step(
                    "acct-fee-reports",
                    "Run a fee report",
                    "Produce a report leadership can trust",
                    "Reports summarize collections and outstanding balances for the day or month.",
                    "Open Fee Reports, run one report, and print or export.",
                    "/fees/reports",
                    new[] { "Finance", "Fee Management", "Reports" },
                    new[]
                    {
                        "Open Reports under Fee Management.",
                        "Pick a collection or outstanding report.",
                        "Set dates and campus.",
                        "Run, then print or export.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/fees/reports")
            }),

        new(
            TeacherTrack,
            "Teacher",
            "Run the classroom day: attendance, leave, marks, and notices.",
            "bi-person-workspace",
            "academic",
            new[] { "Teacher" },
            new[]
            {
                Step(
                    "teach-attendance",
                    "Mark today’s attendance",
                    "Record who is present in your class",
                    "The daily register is the official proof of presence for the school.",
                    "Open Mark Attendance and save the full section register.",
                    "/attendance/entry",
                    new[] { "Academic", "Attendance", "Mark Attendance" },
                    new[]
                    {
                        "Open Attendance → Mark Attendance.",
                        "Choose Campus, Grade, Section, and today’s date.",
                        "Mark each student Present, Late, or Absent.",
                        "Save attendance for the whole class.",
                        "Mark done."
                    },
                    minutes: 5,
                    helpRoute: "/attendance/entry"),

                Step(
                    "teach-leave",
                    "Request staff leave",
                    "Submit your own leave the official way",
                    "Approved leave is separate from unmarked absence — use the leave form, not WhatsApp only.",
                    "Open New Staff Leave Request and submit one practice request (or a real one).",
                    "/staff-leave/entry",
                    new[] { "H.R / Leave", "Staff Leave", "New Request" },
                    new[]
                    {
                        "Open Staff Leave → New Staff Leave Request.",
                        "Choose leave type and dates.",
                        "Write a short reason.",
                        "Submit.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/staff-leave/entry"),

                Step(
                    "teach-study",
                    "Share a study resource",
                    "Publish learning material to your class",
                    "Students see only materials targeted to their class and subject.",
                    "Create one study material for your assigned class.",
                    "/study/entry",
                    new[] { "Communication / Study", "Study Materials", "Entry" },
                    new[]
                    {
                        "Open Study Materials → Entry.",
                        "Choose campus, grade, section, and subject.",
                        "Add title and a file or link.",
                        "Publish when ready.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/study/entry"),

                Step(
                    "teach-marks",
                    "Enter exam marks",
                    "Score an assigned paper",
                    "Marks feed results and report cards — enter carefully and save.",
                    "Open Marks Entry for a paper assigned to you.",
                    "/exams/manage/marks",
                    new[] { "Academic", "Exams", "Marks Entry" },
                    new[]
                    {
                        "Open Exams → Marks Entry.",
                        "Select an available exam assigned to you.",
                        "Enter marks for each student.",
                        "Save (and lock only when complete).",
                        "Mark done."
                    },
                    minutes: 8,
                    helpRoute: "/exams/manage/marks"),

                Step(
                    "teach-notices",
                    "Read school notices",
                    "Stay current with school announcements",
                    "Notices replace scattered WhatsApp announcements for official messages.",
                    "Open Notice records and read any unread items.",
                    "/notices/records",
                    new[] { "Communication", "News & Notices", "Records" },
                    new[]
                    {
                        "Open Notices / News & Notices records.",
                        "Open any unread notice.",
                        "Follow any action link if provided.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/notices/records")
            }),

        new(
            PrincipalTrack,
            "Principal",
            "Oversee the school day: dashboards, approvals, results, and access.",
            "bi-award",
            "oversight",
            new[] { "Principal", "Admin" },
            new[]
            {
                Step(
                    "prin-hub",
                    "Open the command center",
                    "See every module you are allowed to use",
                    "The dashboard hub is the safe starting point for leadership work.",
                    "Open the Dashboard hub and note the modules available to you.",
                    "/app",
                    new[] { "Home", "Dashboard hub" },
                    new[]
                    {
                        "After login, open Dashboard hub (/app).",
                        "Scan the module cards you can open.",
                        "Open School Overview if you want KPIs.",
                        "Mark done."
                    },
                    minutes: 3),

                Step(
                    "prin-leave",
                    "Approve leave",
                    "Decide pending leave requests",
                    "Leave stays pending until an authorized approver records a decision.",
                    "Open Staff Leave Approvals and decide one request.",
                    "/staff-leave/approvals",
                    new[] { "H.R / Leave", "Staff Leave", "Approvals" },
                    new[]
                    {
                        "Open Staff Leave Approvals.",
                        "Select a pending request.",
                        "Read dates, reason, and evidence.",
                        "Approve or reject with a short remark.",
                        "Mark done."
                    },
                    minutes: 5,
                    helpRoute: "/staff-leave/approvals"),

                Step(
                    "prin-exams",
                    "Glance at exam progress",
                    "Confirm assessment work is moving",
                    "Leadership checks whether papers and marks are progressing, not entering every mark.",
                    "Open the Exams area and review the dashboard or results status.",
                    "/exams",
                    new[] { "Academic", "Exams" },
                    new[]
                    {
                        "Open Exams from Academic.",
                        "Check published vs pending papers if shown.",
                        "Open Results if you need a deeper look.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/exams"),

                Step(
                    "prin-comms",
                    "Communication overview",
                    "See parent and notice channels in one place",
                    "The communication portal shows notices, messaging, and related tools.",
                    "Open the Communication portal and scan active areas.",
                    "/communication",
                    new[] { "Communication", "Portal" },
                    new[]
                    {
                        "Open Communication from the top menu.",
                        "Open Notices or Parent-Teacher Connect if needed.",
                        "Confirm channels look healthy.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/communication"),

                Step(
                    "prin-access",
                    "Review who has access",
                    "Confirm roles match school policy",
                    "Wrong permissions mean people see fees or student data they should not.",
                    "Open Role Management and review one operational role.",
                    "/security/role-management",
                    new[] { "Settings", "Access Management", "Role Management" },
                    new[]
                    {
                        "Open Role Management.",
                        "Select Teacher or Accountant.",
                        "Review granted forms list.",
                        "Adjust if something looks wrong; users must re-login after changes.",
                        "Mark done."
                    },
                    minutes: 5,
                    helpRoute: "/security/role-management")
            }),
        new(
            StudentTrack,
            "Student",
            "Use the student portal: dashboard, study materials, notices, and communication.",
            "bi-mortarboard",
            "academic",
            new[] { "Student" },
            new[]
            {
                Step(
                    "stu-dashboard",
                    "Open your student dashboard",
                    "See your class overview in one place",
                    "The student home shows timetable, assignments, and upcoming items for your login.",
                    "Open the dashboard and confirm your name, class, and campus.",
                    "/app",
                    new[] { "Home", "Dashboard" },
                    new[]
                    {
                        "Sign in as the student demo user.",
                        "Open the main dashboard.",
                        "Confirm class, campus, and student ID look correct.",
                        "Mark done."
                    },
                    minutes: 3),

                Step(
                    "stu-study",
                    "Open study materials",
                    "Find resources your teachers published",
                    "Study materials are filtered to your class and subjects.",
                    "Open Study Materials records and open one item if available.",
                    "/study/records",
                    new[] { "Communication / Study", "Study Materials", "Records" },
                    new[]
                    {
                        "Open Study Materials → Records.",
                        "Browse items for your class.",
                        "Open one material if listed.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/study/records"),

                Step(
                    "stu-notices",
                    "Read school notices",
                    "Stay current with official announcements",
                    "Notices are the school’s official channel to students.",
                    "Open Notice records and read any unread items.",
                    "/notices/records",
                    new[] { "Communication", "News & Notices", "Records" },
                    new[]
                    {
                        "Open Notices records.",
                        "Open any unread notice.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/notices/records"),

                Step(
                    "stu-comms",
                    "Check communication",
                    "See assignments and messages for you",
                    "Communication holds targeted school messages and assignment links.",
                    "Open Communication and review anything addressed to you.",
                    "/communication",
                    new[] { "Communication", "Portal" },
                    new[]
                    {
                        "Open Communication.",
                        "Review assignments or messages listed for you.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/communication"),

                Step(
                    "stu-online",
                    "Try online assessment (if assigned)",
                    "Sit a practice paper when one is published",
                    "Online assessments appear when a teacher publishes a paper to your class.",
                    "Open Online Assessments and open an available paper, or skip if none are published.",
                    "/online-assessments",
                    new[] { "Academic", "Online Assessments" },
                    new[]
                    {
                        "Open Online Assessments.",
                        "If a paper is listed for you, open it and review instructions.",
                        "If none are published yet, Skip this step.",
                        "Mark done when finished reviewing."
                    },
                    minutes: 5,
                    helpRoute: "/online-assessments")
            }),

        new(
            ParentTrack,
            "Parent",
            "Follow your child’s school life: dashboard, parent connect, and notices.",
            "bi-people",
            "oversight",
            new[] { "Parent" },
            new[]
            {
                Step(
                    "par-dashboard",
                    "Open the parent home",
                    "See your linked children’s summary",
                    "Parent home shows engagement and shortcuts for each linked student.",
                    "Open the dashboard and confirm at least one child is linked.",
                    "/app",
                    new[] { "Home", "Dashboard" },
                    new[]
                    {
                        "Sign in as the parent demo user.",
                        "Open the dashboard.",
                        "Confirm your linked student appears.",
                        "Mark done."
                    },
                    minutes: 3),

                Step(
                    "par-connect",
                    "Parent-Teacher Connect",
                    "Message teachers without sharing personal numbers",
                    "Conversations stay on the student record for the school.",
                    "Open Parent-Teacher Connect and open or start a thread for your child.",
                    "/parent-engagement",
                    new[] { "Communication", "Parent-Teacher Connect" },
                    new[]
                    {
                        "Open Parent-Teacher Connect.",
                        "Select your linked student.",
                        "Open a subject thread or start one.",
                        "Send a short practice message if you wish.",
                        "Mark done."
                    },
                    minutes: 5,
                    helpRoute: "/parent-engagement"),

                Step(
                    "par-notices",
                    "Read school notices",
                    "Receive official school announcements",
                    "Notices keep families aligned without informal chat groups only.",
                    "Open Notice records and read any family-facing notices.",
                    "/notices/records",
                    new[] { "Communication", "News & Notices", "Records" },
                    new[]
                    {
                        "Open Notices records.",
                        "Open any unread notice.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/notices/records")
            }),
        new(
            StoreTrack,
            "Store",
            "Run warehouse stock: products, requisitions, balances, and reports.",
            "bi-box-seam",
            "finance",
            new[] { "Store", "Admin" },
            new[]
            {
                Step(
                    "store-home",
                    "Open Store Management",
                    "Reach the warehouse workspace",
                    "Store handles internal stock after goods are received.",
                    "Open Store and read stock and requisition attention.",
                    "/store",
                    new[] { "Purchase / Store / Shop", "Store" },
                    new[]
                    {
                        "Open Store from the menu or dashboard hub.",
                        "Note low-stock or waiting requisitions.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/store"),

                Step(
                    "store-products",
                    "Confirm products exist",
                    "Items must exist before stock moves",
                    "Products are shared by Purchase, Store, and Shop.",
                    "Open Products and confirm a trial item is active (add one if missing).",
                    "/master-data/products",
                    new[] { "Administration", "Master Data", "Products" },
                    new[]
                    {
                        "Open Products.",
                        "Confirm a stationery or classroom item exists.",
                        "Add one if the list is empty.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/master-data/products"),

                Step(
                    "store-requisitions",
                    "Create or issue a requisition",
                    "Move stock with an audit trail",
                    "Requisitions request and issue warehouse quantities to departments.",
                    "Open Requisitions and create a small request, or issue an existing one.",
                    "/store/requisitions",
                    new[] { "Purchase / Store / Shop", "Store", "Requisitions" },
                    new[]
                    {
                        "Open Store → Requisitions.",
                        "Create a small internal request, or open a waiting one.",
                        "Issue if stock is available.",
                        "Mark done."
                    },
                    minutes: 6,
                    helpRoute: "/store/requisitions"),

                Step(
                    "store-stock",
                    "Check stock balances",
                    "Verify warehouse quantities after movements",
                    "Stock is the live on-hand view by warehouse.",
                    "Open Stock and find the trial product quantity.",
                    "/store/stock",
                    new[] { "Purchase / Store / Shop", "Store", "Stock" },
                    new[]
                    {
                        "Open Store → Stock.",
                        "Find the trial product.",
                        "Confirm quantity looks sensible.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/store/stock"),

                Step(
                    "store-reports",
                    "Run a store report",
                    "Print stock or issue activity",
                    "Reports are the inventory audit print.",
                    "Open Store reports and run a stock or issue listing.",
                    "/store/reports",
                    new[] { "Purchase / Store / Shop", "Store", "Reports" },
                    new[]
                    {
                        "Open Store reports.",
                        "Run a stock or issue listing.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/store/reports")
            }),

        new(
            ShopTrack,
            "Shop",
            "Run the school counter: POS sales, inventory impact, and sales reports.",
            "bi-shop",
            "finance",
            new[] { "Shop", "Admin" },
            new[]
            {
                Step(
                    "shop-home",
                    "Open Shop Management",
                    "Reach the school counter workspace",
                    "Shop sells from warehouse quantities maintained in Store.",
                    "Open Shop and review today’s sales position.",
                    "/shop",
                    new[] { "Purchase / Store / Shop", "Shop" },
                    new[]
                    {
                        "Open Shop from the menu or dashboard hub.",
                        "Note sales and stock attention items.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/shop"),

                Step(
                    "shop-sales",
                    "Record a practice sale",
                    "Complete a point-of-sale transaction",
                    "Sales reduce available stock and create a receipt trail.",
                    "Open POS / Sales and complete a small trial sale if stock exists.",
                    "/shop/sales",
                    new[] { "Purchase / Store / Shop", "Shop", "Sales" },
                    new[]
                    {
                        "Open Shop → Sales.",
                        "Add a line for a stocked product.",
                        "Complete payment and save.",
                        "If stock is empty, Skip after confirming inventory first.",
                        "Mark done."
                    },
                    minutes: 6,
                    helpRoute: "/shop/sales"),

                Step(
                    "shop-inventory",
                    "Check shop inventory",
                    "Confirm quantities after the sale",
                    "Shop inventory reflects counter availability.",
                    "Open Shop inventory and confirm the sold item quantity.",
                    "/shop/inventory",
                    new[] { "Purchase / Store / Shop", "Shop", "Inventory" },
                    new[]
                    {
                        "Open Shop → Inventory.",
                        "Find the product you sold.",
                        "Confirm quantity changed.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/shop/inventory"),

                Step(
                    "shop-reports",
                    "Run a shop report",
                    "Print sales activity",
                    "Shop reports are the counter’s audit print.",
                    "Open Shop reports and run a sales listing.",
                    "/shop/reports",
                    new[] { "Purchase / Store / Shop", "Shop", "Reports" },
                    new[]
                    {
                        "Open Shop reports.",
                        "Run a sales listing for today.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/shop/reports")
            }),

        new(
            HrTrack,
            "HR",
            "Run people operations: leave desk and payroll setup through runs.",
            "bi-person-badge",
            "oversight",
            new[] { "HR", "Admin" },
            new[]
            {
                Step(
                    "hr-leave",
                    "Open leave management",
                    "Reach the HR leave desk",
                    "Leave policy, student leave, and staff leave sit under H.R / Leave.",
                    "Open Leave Management and review waiting approvals.",
                    "/leave-management",
                    new[] { "H.R / Leave", "Leave Management" },
                    new[]
                    {
                        "Open Leave Management.",
                        "Note any pending student or staff requests.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/leave-management"),

                Step(
                    "hr-staff-leave",
                    "Review a staff leave request",
                    "Approve or inspect staff leave",
                    "HR reviews staff leave before balances update.",
                    "Open Staff leave approvals and process or inspect one request.",
                    "/staff-leave/approvals",
                    new[] { "H.R / Leave", "Staff Leave", "Approvals" },
                    new[]
                    {
                        "Open Staff Leave → Approvals.",
                        "Open a pending request if any.",
                        "Approve with a short remark, or Skip if the queue is empty.",
                        "Mark done."
                    },
                    minutes: 4,
                    helpRoute: "/staff-leave/approvals"),

                Step(
                    "hr-payroll",
                    "Open payroll",
                    "Reach salary processing",
                    "Payroll needs staff records and components before a run.",
                    "Open Payroll and check setup readiness.",
                    "/finance/payroll",
                    new[] { "Finance", "Payroll" },
                    new[]
                    {
                        "Open Finance → Payroll.",
                        "Note whether setup looks ready.",
                        "Mark done."
                    },
                    minutes: 3,
                    helpRoute: "/finance/payroll"),

                Step(
                    "hr-payroll-setup",
                    "Review payroll setup",
                    "Confirm salary components exist",
                    "Components must exist before you calculate a run.",
                    "Open Payroll setup and review or add a basic component.",
                    "/finance/payroll/setup",
                    new[] { "Finance", "Payroll", "Setup" },
                    new[]
                    {
                        "Open Payroll setup.",
                        "Review earnings/deduction components.",
                        "Add a basic salary component if none exist.",
                        "Mark done."
                    },
                    minutes: 5,
                    helpRoute: "/finance/payroll/setup"),

                Step(
                    "hr-payroll-runs",
                    "Process a sample payroll run",
                    "Calculate pay for a small staff set",
                    "A run is the practical HR/finance handoff for salaries.",
                    "Open Payroll runs and calculate a small trial period (or Skip if setup blocks you).",
                    "/finance/payroll/runs",
                    new[] { "Finance", "Payroll", "Runs" },
                    new[]
                    {
                        "Open Payroll runs.",
                        "Select a short trial period.",
                        "Calculate for available staff.",
                        "Review totals; posting is optional on trial.",
                        "Mark done."
                    },
                    minutes: 8,
                    helpRoute: "/finance/payroll/runs")
            })
    ];

    /// <summary>
    /// Returns the first track whose key equals trackKey, ignoring case, or null when none matches.
    /// A null key reaches string.Equals with a null argument, which is false for every track, so
    /// null in gives null out without a guard. An empty or whitespace key likewise matches nothing.
    /// </summary>
    public static ImplementerTrackDefinition? FindTrack(string? trackKey)
        => Tracks.FirstOrDefault(track =>
            track.TrackKey.Equals(trackKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Finds one step by track key and step key, both ignoring case. The search covers only the
    /// named track, so a key that exists in another track gives null. For example,
    /// FindStep("teacher", "acct-fees-home") returns null.
    /// </summary>
    public static ImplementerStepDefinition? FindStep(string? trackKey, string? stepKey)
    {
        // Resolves the track through FindTrack, so the same null and case rules apply.
        var track = FindTrack(trackKey);
        // A blank step key is rejected before the search, so Equals never gets a null key. An
        // unknown track stops here the same way.
        if (track is null || string.IsNullOrWhiteSpace(stepKey))
        {
            return null;
        }

        // Searches the full step list rather than VisibleSteps, so a seeded admin step that is
        // hidden from view is still found here.
        return track.Steps.FirstOrDefault(step =>
            step.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Picks a starting track from a user's role names, or returns null when none apply. Tracks are
    /// tried in catalog order and the first one sharing any role wins. Admin is listed for the
    /// admin, principal, store, shop and hr tracks, so a user holding Admin always gets "admin".
    /// Roles ["Teacher", "Accountant"] give "accountant" because that track comes first, and
    /// ["principal"] gives "principal" because the set ignores case.
    /// </summary>
    public static string? SuggestTrackKey(IEnumerable<string>? roles)
    {
        // A null roles sequence becomes an empty set, which matches no track and yields null. The
        // set's OrdinalIgnoreCase comparer makes the match case-insensitive, because Contains is
        // passed below as a method group. Repeated role names simply collapse into one entry.
        var roleSet = new HashSet<string>(roles ?? [], StringComparer.OrdinalIgnoreCase);
        foreach (var track in Tracks)
        {
            // Any stops at the first of the track's roles found in the set. Only the track is
            // reported, not which role matched.
            if (track.SuggestRoles.Any(roleSet.Contains))
            {
                // Returns the track's key rather than the track; FindTrack turns it back into the
                // definition.
                return track.TrackKey;
            }
        }

        // Reached when roles is null, empty, or holds only names that no track lists.
        return null;
    }

    /// <summary>
    /// Joins the menu path with a spaced arrow for display. For example, Finance, Fee Management,
    /// Fee Structure becomes "Finance → Fee Management → Fee Structure". A one-item path comes back
    /// unchanged, and an empty path gives an empty string.
    /// </summary>
    public static string MenuPathLabel(ImplementerStepDefinition step)
        => string.Join(" → ", step.MenuPath);

    /// <summary>
    /// A step counts as covered when its status is Completed or Skipped, in any letter case, so
    /// skipping meets a prerequisite just as finishing does. Null, any other status such as
    /// "InProgress", and padded values like "Completed " are not covered, because the text is not
    /// trimmed.
    /// </summary>
    public static bool IsStepCovered(string? status)
        => status is not null
           && (status.Equals("Completed", StringComparison.OrdinalIgnoreCase)
               || status.Equals("Skipped", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Returns every step that comes before the given step in its track, each paired with its
    /// 1-based position. For the accountant step acct-receive-payment, at index 3, the result is
    /// (1, acct-fees-home), (2, acct-fees-setup), (3, acct-generate-invoices). Positions come from
    /// the full list, so hidden admin steps are still counted and returned.
    /// </summary>
    public static IReadOnlyList<(int StepOrder, ImplementerStepDefinition Step)> GetPrerequisiteSteps(
        string? trackKey,
        string? stepKey)
    {
        // Track lookup goes through FindTrack, so a null or unknown track key ends in the guard
        // below.
        var track = FindTrack(trackKey);
        if (track is null || string.IsNullOrWhiteSpace(stepKey))
        {
            // An unknown track or a blank step key yields an empty list rather than null, so
            // callers can enumerate the result directly.
            return [];
        }

        // ToList exists only so List.FindIndex can be used; FindIndex returns -1 when the step key
        // is not in this track.
        var index = track.Steps.ToList().FindIndex(item =>
            item.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase));
        // Index 0, the first step, has no prerequisites. Index -1, meaning a key from another
        // track or a misspelling, is handled the same way, so an unknown step never reports the
        // whole track as a prerequisite.
        if (index <= 0)
        {
            return [];
        }

        // Take(index) keeps only the steps strictly before the target. The zero-based itemIndex
        // from this Select overload is shifted by one, so StepOrder starts at 1.
        return track.Steps.Take(index)
            .Select((step, itemIndex) => (itemIndex + 1, step))
            .ToList();
    }

    /// <summary>
    /// Narrows the prerequisites to those the user's progress has not yet covered. Rows are matched
    /// by step key alone, ignoring case, and only rows whose status passes IsStepCovered count. For
    /// acct-receive-payment with acct-fees-home Completed, acct-fees-setup Skipped and
    /// acct-generate-invoices InProgress, the result is just (3, acct-generate-invoices), keeping
    /// its original number. A null progressRows covers nothing, so every prerequisite is returned.
    /// </summary>
    public static IReadOnlyList<(int StepOrder, ImplementerStepDefinition Step)> GetPendingPrerequisiteSteps(
        string? trackKey,
        string? stepKey,
        IEnumerable<ImplementerStepProgressResponse>? progressRows)
    {
        // The covered set is built before filtering. Several rows for the same step collapse into
        // one key, and that key is covered if any of those rows has a covered status.
        var covered = new HashSet<string>(
            (progressRows ?? [])
            .Where(row => IsStepCovered(row.Status))
            .Select(row => row.StepKey),
            StringComparer.OrdinalIgnoreCase);

        // Filtering keeps the prerequisite order and the StepOrder values unchanged, so gaps
        // appear where earlier steps were covered. For example, orders 1 and 3 remain when step 2
        // is done.
        return GetPrerequisiteSteps(trackKey, stepKey)
            .Where(item => !covered.Contains(item.Step.StepKey))
            .ToList();
    }

    /// <summary>
    /// Returns the step's own screenshot key when it is non-blank, and otherwise infers one from
    /// the step's route. A route the map does not list, such as "/store", resolves to null.
    /// </summary>
    public static string? ResolveScreenshotKey(ImplementerStepDefinition step)
    {
        // A whitespace-only key counts as missing, so it falls through to the route lookup instead
        // of being returned.
        if (!string.IsNullOrWhiteSpace(step.ScreenshotKey))
        {
            // Returned as stored, including any casing or surrounding spaces, because only
            // blankness is tested.
            return step.ScreenshotKey;
        }

        // A null result here means no screenshot key is known for this step's route.
        return InferScreenshotKey(step.Route);
    }

    /// <summary>
    /// Maps a route to a screenshot key. The route is trimmed and lower-cased first, so "
    /// /Fees/Setup " matches "/fees/setup", and a null route becomes an empty string that falls to
    /// the default. Matching is exact, with no prefix logic, so "/fees/setup/extra" returns null.
    /// Several routes share one key: all five fee routes give "fees-entry", and both security
    /// routes give "user-permissions".
    /// </summary>
    private static string? InferScreenshotKey(string? route)
    {
        // ToLowerInvariant keeps the comparison independent of the current culture.
        var normalized = (route ?? string.Empty).Trim().ToLowerInvariant();
        // Some catalog routes are not listed here and reach the discard arm, returning null. These
        // include "/master-data/products", the store and shop pages, the payroll pages,
        // "/parent-engagement", "/study/records", "/online-assessments" and "/leave-management".
        return normalized switch
        {
            "/settings/school-profile" => "school-profile",
            "/master-data" => "master-data-dashboard",
            "/master-data/teacher-registration" => "teacher-registration",
            "/security/identity-setup" => "user-permissions",
            "/security/role-management" => "user-permissions",
            "/student-admin/onboarding" => "student-onboarding",
            "/fees" or "/fees/setup" or "/fees/entry" or "/fees/records" or "/fees/reports" => "fees-entry",
            "/timetable/teacher-subject-crosstab" => "teacher-subject-crosstab",
            "/app" => "finance-dashboard",
            "/attendance/entry" => "attendance-entry",
            "/staff-leave/entry" or "/staff-leave/approvals" => "leave-dashboard",
            "/study/entry" => "study-dashboard",
            "/exams" => "exam-dashboard",
            "/exams/manage/marks" => "exam-marks",
            "/notices/records" => "notices-dashboard",
            "/communication" => "communication-portal",
            _ => null
        };
    }

    /// <summary>
    /// Builds one step definition from positional text fields and fills the last constructor
    /// argument with the screenshot key inferred from the route, so catalog entries never spell it
    /// out. helpRoute defaults to null. The four "/app" steps (admin-ready, prin-hub, stu-dashboard
    /// and par-dashboard) omit it, and every other step passes the same value as its route. minutes
    /// must be given by name, and this catalog uses values from 3 to 12.
    /// </summary>
    private static ImplementerStepDefinition Step(
        string key,
        string title,
        string mainTask,
        string whyThisForm,
        string caption,
        string route,
        IReadOnlyList<string> menuPath,
        IReadOnlyList<string> howToSteps,
        int minutes,
        string? helpRoute = null)
        => new(key, title, mainTask, whyThisForm, caption, route, menuPath, howToSteps, minutes, helpRoute,
            InferScreenshotKey(route));
}
