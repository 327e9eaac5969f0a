/*
 * Supplies the fixed content of a user guide component: fourteen numbered workflow entries split
 * across two properties, nine in the first and five in the second. Each entry pairs a title and
 * short tag with the forms it covers, the reminders to give while training, and screenshot keys.
 * Nothing is loaded or computed from outside data. The lists are private members, reachable from
 * any other part of this partial class, and no state is changed or shared beyond reading them.
 */
using System.Collections.Generic;

namespace BelbeTro.Web.Client.Pages;

public partial class UserGuide : global::Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Immutable positional record holding one workflow. Record equality compares the list
    /// properties with their default comparer, which is reference equality for lists, so two
    /// entries built separately from identical literals are not equal. Sequence is a zero-padded
    /// two-digit string such as "07", so ordinal string order of "01" through "14" matches numeric
    /// order; "100" would sort before "99". In every entry Forms and Screenshots have the same
    /// count, seven and seven for entry 01 and four and four for entry 10. Reminders has its own
    /// length, three or four.
    /// </summary>
    private sealed record GuideWorkflow(
        string Sequence,
        string Title,
        string Tag,
        IReadOnlyList<string> Forms,
        IReadOnlyList<string> Reminders,
        IReadOnlyList<string> Screenshots);

    /// <summary>
    /// Expression-bodied, so every read builds the whole list and every nested list again. Two
    /// reads return different instances, and each read allocates. The nine entries run 01 to 09 in
    /// order, each with a one- or two-word tag such as Admissions or Access control. Screenshot
    /// keys are plain strings and are not unique to one workflow: "user-permissions" appears here
    /// in entry 09 and again in entries 13 and 14 below.
    /// </summary>
    private IReadOnlyList<GuideWorkflow> GuideWorkflows =>
    [
        new("01", "Student lifecycle and admissions", "Admissions",
            ["Admissions dashboard", "Student inquiries", "Student registration", "Student records", "Printed admission form", "Student promotions", "Student transfers"],
            ["Start with the family enquiry and decide whether it is ready for enrolment.", "Complete guardian, address, and placement details before saving the student record.", "Always check campus, class, and section before finalizing a student placement.", "Use the printed admission form as the official handover document for family and admin records."],
            ["admissions-dashboard", "admissions-inquiries", "admissions-registration", "admissions-student-records", "admissions-form-printout", "admissions-promotions", "admissions-transfers"]),
        new("02", "Academic delivery and timetable management", "Academics",
            ["Teacher subject allocation", "Timetable", "Study materials"],
            ["Match each teacher to the right subject and class before any timetable is published.", "Show the client how to spot timetable clashes before the schedule goes live.", "Keep learning resources aligned to the exact class, subject, and academic term."],
            ["teacher-subject-crosstab", "timetable-dashboard", "study-dashboard"]),
        new("03", "Attendance and leave operations", "Operations",
            ["Attendance dashboard", "Attendance register", "Leave management dashboard"],
            ["Explain that the class register is the daily source of truth for attendance tracking.", "Review late attendance, absences, and exceptions before closing the register for the day.", "Leave should be approved by policy and entitlement, not by informal agreement."],
            ["attendance-dashboard", "attendance-entry", "leave-dashboard"]),
        new("04", "Exam and assessment management", "Assessment",
            ["Exam management", "Marks entry", "Online assessments"],
            ["Walk through the exam calendar and term setup before the paper is published.", "Use marks entry to protect fairness by checking max marks and valid paper rules.", "For online assessment, confirm timing, availability, and publish state before learners begin."],
            ["exam-dashboard", "exam-marks", "online-assessments"]),
        new("05", "Finance and payroll", "Finance",
            ["Finance dashboard", "Fees and payments", "Accounting workspace", "Payroll management"],
            ["Show clients that finance is about traceability: fee, receipt, and posting must match.", "Review all invoice and payment details before closing the financial cycle.", "Payroll should be explained as a controlled approval process, not just a calculation screen."],
            ["finance-dashboard", "fees-entry", "accounting-workspace", "payroll-management"]),
        new("06", "Communication and parent engagement", "Communication",
            ["Communication portal", "Notice board", "Parent-teacher connect"],
            ["Explain the difference between notices, broadcasts, and direct family contact before sending anything.", "Use the right audience filter so the message reaches the correct class, role, or parent group.", "Parent-teacher communication works best when it stays inside the approved school channel and record trail."],
            ["communication-portal", "notices-dashboard", "parent-teacher-connect"]),
        new("07", "Purchase, store, and shop management", "Resources",
            ["Purchase management", "Store management", "Shop management"],
            ["Train the user to follow the full stock trail: order, receive, issue, and sell.", "Store operations should show who requested the item, who approved it, and who received it.", "In the shop flow, pricing and stock availability must be checked before the sale is confirmed."],
            ["purchase-management", "store-management", "shop-management"]),
        new("08", "Administration and master data", "Governance",
            ["Master data", "Teacher registration", "School settings"],
            ["Explain that master data is the foundation of the system and should be consistent everywhere.", "Teacher registration is where staff identity, teaching roles, and payroll readiness are aligned.", "School profile and settings should reflect the real institution so reports and documents look correct."],
            ["master-data-dashboard", "teacher-registration", "settings-dashboard"]),
        new("09", "Security, roles, and school profile", "Access control",
            ["User permissions", "Role experience testing", "School profile"],
            ["Show the client that permissions are about what a role should see, not just what it can click.", "Use persona testing before rollout to check the exact experience for different user types.", "School profile updates should be reviewed carefully because branding and system identity affect many screens."],
            ["user-permissions", "test-user-personas", "school-profile"])
    ];

    /// <summary>
    /// Built the same way as GuideWorkflows, with a fresh list on each read. It is numbered 10 to
    /// 14, so together the two properties cover 01 to 14 with no gap or overlap. Every entry here
    /// has four forms and four screenshot keys. Keys repeat both within an entry and across the
    /// lists: entry 11 lists "leave-dashboard" three times, and entry 12 lists "online-assessments"
    /// twice. Code reading these lists therefore cannot assume that keys are distinct.
    /// </summary>
    private IReadOnlyList<GuideWorkflow> AdditionalGuideWorkflows =>
    [
        new("10", "Student onboarding and profile management", "Student master",
            ["Student onboarding", "Student records", "Student transfers", "Student lifecycle profile"],
            ["This is the student master record that the rest of the school depends on.", "Keep family, placement, and contact information aligned so the student experience stays consistent.", "Transfer history should be used to preserve continuity and explain any movement between campuses or grades."],
            ["student-onboarding", "admissions-student-records", "admissions-transfers", "admissions-registration"]),
        new("11", "Leave and staff administration", "Staff operations",
            ["Leave dashboard", "Leave entry", "Leave balances", "Leave policy setup"],
            ["Explain that leave is managed by policy, entitlement, and evidence, not by ad hoc approval.", "Review staff and student leave balances before finalizing decisions or closing the period.", "Use policy setup to standardize decisions and reduce confusion across schools and teams."],
            ["leave-dashboard", "attendance-entry", "leave-dashboard", "leave-dashboard"]),
        new("12", "Assessment intelligence and reports", "Assessment analytics",
            ["Online assessment dashboard", "Assessment papers", "Question bank and blueprints", "Assessment reports"],
            ["Use the assessment analytics view to catch quality, difficulty, and coverage issues early.", "A strong paper setup makes result publishing smoother and keeps assessments fair.", "The reporting layer helps the school act before small issues become bigger academic problems."],
            ["online-assessments", "exam-dashboard", "exam-marks", "online-assessments"]),
        new("13", "Teacher registration and school settings", "Governance setup",
            ["Teacher registration", "School settings", "School profile", "User permissions"],
            ["This is where the school defines who staff are, what they do, and what they can access.", "Check branding and profile values early because they appear across documents, reports, and public communication.", "Permissions should be reviewed before role changes go live so access stays aligned with responsibility."],
            ["teacher-registration", "settings-dashboard", "school-profile", "user-permissions"]),
        new("14", "Security validation and personas", "Access review",
            ["User permissions", "Role experience testing", "School security setup", "Access validation"],
            ["This is the quality-check step: make sure each role sees only the screens it should see.", "Persona testing is the easiest way to show the same system from the administrator, teacher, or parent view.", "Access review is part of governance and should be repeated whenever roles or campus settings change."],
            ["user-permissions", "test-user-personas", "school-profile", "settings-dashboard"])
    ];
}
