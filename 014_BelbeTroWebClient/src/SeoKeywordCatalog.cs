/*
 * Holds fixed keyword strings for the public pages, builds one for any module page, and keeps a
 * separate flat list of single keyword phrases. Nothing here holds state; each member is a
 * constant or a read-only value built once when the class is first used.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelbeTro.Web.Client;

/// <summary>
/// Has no instance members; callers pick a page string by name or call ForModule for a module page.
/// </summary>
public static class SeoKeywordCatalog
{
    /// <summary>
    /// Each page constant is a single string of phrases joined by comma and space, the same
    /// separator ForModule uses, so page strings and module strings have the same shape.
    /// </summary>
    public const string Home = "SIS systems for schools, school management software, school management software Pakistan, school ERP, college management system, student information system, BelbeTros365";
    /// <summary>
    /// Being const, these values are copied into any calling assembly at build time, so a changed
    /// string reaches other assemblies only after they are rebuilt.
    /// </summary>
    public const string Pricing = "school management software pricing, school ERP price, school software subscription Pakistan, BelbeTros365 pricing, school management system cost";
    public const string Tour = "school management software modules, school ERP features, admissions software, attendance software, fee management software, BelbeTros365 tour";
    public const string Guide = "school management software tutorial, school ERP user guide, BelbeTros365 training, student information system guide";
    public const string Contact = "BelbeTros365 demo, school ERP support Pakistan, school management software contact, Northwind Studio";
    /// <summary>
    /// Sis repeats several Home phrases, such as the student information system phrase; the strings
    /// are independent, so editing one does not change the other.
    /// </summary>
    public const string Sis = "SIS systems for schools, student information system, school SIS software, school management software, school ERP Pakistan, BelbeTros365";

    /// <summary>
    /// Builds a module page's keyword list: blank title or category entries are dropped rather than
    /// emitted as empty items, so the output never holds ", ,". For example, ("Attendance", "")
    /// gives "Attendance software, BelbeTros365, school management software, school ERP,
    /// Northwind Studio".
    /// </summary>
    public static string ForModule(string moduleTitle, string category)
        => string.Join(", ", new[]
        {
            string.IsNullOrWhiteSpace(moduleTitle) ? null : moduleTitle + " software",
            string.IsNullOrWhiteSpace(category) ? null : category + " school software",
            "BelbeTros365",
            "school management software",
            "school ERP",
            "Northwind Studio"
        }.Where(value => !string.IsNullOrWhiteSpace(value)));

    /// <summary>
    /// Unlike the page constants, each element is one phrase with no commas, so the list can be
    /// counted, searched or joined without splitting. The field is readonly and typed as a
    /// read-only list, so callers get no add or remove through it.
    /// </summary>
    public static readonly IReadOnlyList<string> SemrushBatch =
    [
        "school management software",
        "school management system",
        "school ERP",
        "school ERP software",
        "college management system",
        "college management software",
        "SIS systems for schools",
        "student information system",
        "SIS software",
        "school management software Pakistan",
        "school ERP Pakistan",
        "school software Pakistan",
        "best school management software",
        "online school management system",
        "cloud school management software",
        "school administration software",
        "campus management system",
        "education ERP",
        "BelbeTros365",
        "school admission software",
        "student admission system",
        "student registration software",
        "school attendance software",
        "student attendance system",
        "biometric attendance school",
        "school timetable software",
        "class timetable generator",
        "exam management software",
        "online exam software for schools",
        "result card software",
        "school fee management software",
        "fee collection software for school",
        "school accounting software",
        "school payroll software",
        "leave management system for school",
        "school communication app",
        "parent teacher communication app",
        "school notice board software",
        "parent portal for school",
        "student portal for school",
        "school inventory software",
        "school store management",
        "school management software pricing",
        "school ERP price",
        "school software subscription",
        "school management system cost",
        "school software for small schools",
        "school software for colleges",
        "teacher attendance software",
        "homework assignment software",
        "study material sharing app",
        "school document management",
        "certificate printing software school",
        "master data management school",
        "role based school software",
        "mobile school management app"
    ];
};
