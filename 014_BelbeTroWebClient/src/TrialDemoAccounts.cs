/*
 * Lists the demo sign-in accounts twice: All gives role, username, password and icon, while
 * ImplementerRoles adds a track key, an outcome line, an accent group and a login label for each
 * role. Both lists hold the same nine roles in the same order with matching usernames and icons,
 * but nothing links them, so a change to one account must be repeated in the other.
 */
using System.Collections.Generic;

namespace BelbeTro.Web.Client;

public static class TrialDemoAccounts
{
    /// <summary>
    /// Every account in both lists refers to this one constant, so changing it changes the password
    /// for all of them at once.
    /// </summary>
    public const string SharedPassword = "DEMO_PASSWORD_PLACEHOLDER";

    /// <summary>
    /// Read-only list built once on first use of the class; its order is the order any caller
    /// iterating it sees.
    /// </summary>
    public static readonly IReadOnlyList<Account> All =
    [
        new Account("School Admin", "schooladmin@belbetro", SharedPassword, "bi-building-gear"),
        new Account("Principal", "principal@belbetro", SharedPassword, "bi-award"),
        new Account("Teacher", "teacher@belbetro", SharedPassword, "bi-person-workspace"),
        new Account("Student", "student.g01.001@belbetro", SharedPassword, "bi-mortarboard"),
        new Account("Parent", "parent.g01.001@belbetro", SharedPassword, "bi-people"),
        new Account("Finance", "finance@belbetro", SharedPassword, "bi-cash-stack"),
        new Account("Store", "store@belbetro", SharedPassword, "bi-box-seam"),
        new Account("Shop", "shop@belbetro", SharedPassword, "bi-shop"),
        new Account("HR", "hr@belbetro", SharedPassword, "bi-person-badge")
    ];

    /// <summary>
    /// Positional record, so two accounts with the same four values compare equal.
    /// </summary>
    public sealed record Account(string Role, string Username, string Password, string Icon);

    /// <summary>
    /// Sign-in options per role. Outcome lines describe what each login enables after sign-in.
    /// </summary>
    public static readonly IReadOnlyList<ImplementerRoleOption> ImplementerRoles =
    [
        new ImplementerRoleOption(
            "admin",
            "School Admin",
            "Set up identity, master data, users, fees, and teaching coverage.",
            "bi-building-gear",
            "admin",
            "schooladmin@belbetro",
            SharedPassword,
            "School Admin"),
        new ImplementerRoleOption(
            "principal",
            "Principal",
            "Review dashboards, leave approvals, exams, communication, and access.",
            "bi-award",
            "oversight",
            "principal@belbetro",
            SharedPassword,
            "Principal"),
        new ImplementerRoleOption(
            "teacher",
            "Teacher",
            "Mark attendance, leave, study resources, exam marks, and notices.",
            "bi-person-workspace",
            "academic",
            "teacher@belbetro",
            SharedPassword,
            "Teacher"),
        new ImplementerRoleOption(
            "student",
            "Student",
            "Use the student portal: dashboard, study materials, notices, and communication.",
            "bi-mortarboard",
            "academic",
            "student.g01.001@belbetro",
            SharedPassword,
            "Student"),
        new ImplementerRoleOption(
            "parent",
            "Parent",
            "Follow your child’s school life: dashboard, parent connect, and notices.",
            "bi-people",
            "oversight",
            "parent.g01.001@belbetro",
            SharedPassword,
            "Parent"),
        new ImplementerRoleOption(
            "accountant",
            "Finance",
            "Run daily fees: structure, invoices, payments, records, and reports.",
            "bi-cash-stack",
            "finance",
            "finance@belbetro",
            SharedPassword,
            "Finance"),
        new ImplementerRoleOption(
            "store",
            "Store",
            "Run warehouse stock: products, requisitions, balances, and reports.",
            "bi-box-seam",
            "finance",
            "store@belbetro",
            SharedPassword,
            "Store"),
        new ImplementerRoleOption(
            "shop",
            "Shop",
            "Run the school counter: POS sales, inventory impact, and sales reports.",
            "bi-shop",
            "finance",
            "shop@belbetro",
            SharedPassword,
            "Shop"),
        new ImplementerRoleOption(
            "hr",
            "HR",
            "Run people operations: leave desk and payroll setup through runs.",
            "bi-person-badge",
            "oversight",
            "hr@belbetro",
            SharedPassword,
            "HR")
    ];

    /// <summary>
    /// TrackKey does not always match Title: the Finance option uses accountant. Accent groups
    /// roles, with admin, oversight, academic and finance in use, and LoginRoleLabel equals Title
    /// in every entry here.
    /// </summary>
    public sealed record ImplementerRoleOption(
        string TrackKey,
        string Title,
        string Outcome,
        string Icon,
        string Accent,
        string Username,
        string Password,
        string LoginRoleLabel);
}
