/*
 * Tests two rule sets as pure static functions with no database: journey-step prerequisites parsed
 * from a comma list and checked against covered keys, and the role permission baseline filtered
 * against a permission catalog.
 */
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Trials;

namespace BelbeTro.Identity.Tests;

public sealed class TrialAndBaselineRulesTests
{
    [Fact]
    public void Journey_step_unlocks_only_when_every_listed_prerequisite_is_done()
    {
        // The covered set compares case-insensitively, so "Intro" from the list matches "intro"
        // here.
        var covered = new HashSet<string>(["intro", "campuses"], StringComparer.OrdinalIgnoreCase);

        // Parsing trims each entry, drops blank ones and keeps the listed casing.
        Assert.Equal(["Intro", "Campuses"], TrialJourneyService.ParsePrerequisiteKeys(" Intro, ,Campuses"));
        Assert.True(TrialJourneyService.PrerequisitesMet(" Intro, ,Campuses", covered));
        // A null list counts as having no prerequisites, so the step is unlocked.
        Assert.True(TrialJourneyService.PrerequisitesMet(null, covered));
        Assert.False(TrialJourneyService.PrerequisitesMet("intro,classes", covered));
    }

    [Fact]
    public void Baseline_gives_a_role_its_listed_keys_that_exist_and_SuperAdmin_every_key()
    {
        string[] catalog = ["students.view", "Attendance.Mark", "Finance.Invoice.View", "Custom.Key"];

        // A teacher gets only baseline keys the catalog holds, sorted, and spelled as the baseline
        // spells them: "Students.View" although the catalog has "students.view".
        // "Finance.Invoice.View" and "Custom.Key" are left out.
        Assert.Equal(["Attendance.Mark", "Students.View"], RolePermissionBaseline.PermissionKeysFor("teacher", catalog));
        // SuperAdmin gets the whole catalog, sorted case-insensitively, including keys such as
        // "Custom.Key".
        Assert.Equal(catalog.Order(StringComparer.OrdinalIgnoreCase), RolePermissionBaseline.PermissionKeysFor("SuperAdmin", catalog));
        Assert.Empty(RolePermissionBaseline.PermissionKeysFor("Librarian", catalog));
        Assert.True(RolePermissionBaseline.IsStandardRole("superadmin"));
        Assert.False(RolePermissionBaseline.IsStandardRole("Librarian"));
    }
}
