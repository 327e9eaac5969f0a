/*
 * Renders a student identity card from a template and a student record, as a front face, a back
 * face, or both. BuildRenderTree picks the faces from BackOnly, ShowBack and the template's own
 * ShowBack flag. Each face is built by its own method with its own range of sequence numbers, so
 * front and back frames never share numbers. The computed properties turn raw student data into
 * display values: a class line, initials used when there is no photo, a base64 data URI for the
 * photo, and bar widths for the barcode strip. Template flags decide which optional rows appear,
 * and most optional rows are also skipped when their student value is blank.
 */
using System.Linq;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client.Components;

public class StudentIdentityCard : Microsoft.AspNetCore.Components.ComponentBase
{
    private const string Scope = "b-blxei9ee4l";
    /// <summary>
    /// Day, abbreviated month and four-digit year. The month name follows the current culture, and
    /// the same format serves date of birth and validity on both faces.
    /// </summary>
    private const string DateFormat = "dd MMM yyyy";

    [Microsoft.AspNetCore.Components.Parameter]
    [Microsoft.AspNetCore.Components.EditorRequired]
    public IdentityCardTemplateResponse Template { get; set; } = null!;

    [Microsoft.AspNetCore.Components.Parameter]
    [Microsoft.AspNetCore.Components.EditorRequired]
    public IdentityCardStudentResponse Student { get; set; } = null!;

    [Microsoft.AspNetCore.Components.Parameter]
    public string SchoolName { get; set; } = "School Management System";

    [Microsoft.AspNetCore.Components.Parameter]
    public string? LogoUrl { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public bool ShowBack { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public bool BackOnly { get; set; }

    private string LogoSource =>
        !string.IsNullOrWhiteSpace(LogoUrl)
            ? LogoUrl!
            : "/school-assets/logo1.png";

    /// <summary>
    /// Example: grade "Grade 5" with section "B" gives "Grade 5 / B"; a blank section gives just
    /// the grade name.
    /// </summary>
    private string ClassLine =>
        !string.IsNullOrWhiteSpace(Student.SectionName)
            ? $"{Student.GradeName} / {Student.SectionName}"
            : Student.GradeName;

    /// <summary>
    /// Takes the first letter of the first two space-separated words, upper-cased: "mary ann smith"
    /// gives "MA", "li" gives "L", and a null or blank name gives "?". Only the space character
    /// splits words. RemoveEmptyEntries keeps double spaces from producing empty parts, so part[0]
    /// always exists.
    /// </summary>
    private string Initials =>
        string.IsNullOrWhiteSpace(Student.StudentName)
            ? "?"
            : string.Concat(Student.StudentName
                .Split(' ', System.StringSplitOptions.RemoveEmptyEntries)
                .Take(2)
                .Select(part => char.ToUpperInvariant(part[0])));

    /// <summary>
    /// Yields null for a null or empty byte array, which makes the photo block fall back to
    /// initials. A missing content type defaults to image/jpeg in the data URI.
    /// </summary>
    private string? PhotoSource =>
        Student.PhotoContent is { Length: > 0 }
            ? $"data:{Student.PhotoContentType ?? "image/jpeg"};base64,{System.Convert.ToBase64String(Student.PhotoContent)}"
            : null;

    /// <summary>Decorative bar widths derived from the barcode value (visual only).</summary>
    private System.Collections.Generic.IReadOnlyList<int> BarcodeMarks =>
        (Student.BarcodeValue ?? Student.StudentCode)
            .Select(ch => 1 + (ch % 3))
            .Take(28)
            .ToArray();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // BackOnly suppresses the front face entirely.
        if (!BackOnly)
        {
            RenderFront(builder);
        }

        // The template's ShowBack must also be true, so BackOnly with a template that disables the
        // back renders nothing.
        if ((ShowBack || BackOnly) && Template.ShowBack)
        {
            RenderBack(builder);
        }
    }

    private void RenderFront(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // LayoutKey becomes a layout-* class, and AccentColor is exposed as the --id-accent CSS
        // custom property for the styles. The back face sets the same two values.
        builder.AddAttribute(1, "class", "id-card layout-" + Template.LayoutKey);
        builder.AddAttribute(2, "style", "--id-accent:" + Template.AccentColor);
        // The Scope string goes on every element as a bare attribute, including inside the raw
        // markup snippets, so the component's scoped styles match them.
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "header");
        builder.AddAttribute(5, "class", "id-card-head");
        builder.AddAttribute(6, Scope);
        builder.OpenElement(7, "img");
        builder.AddAttribute(8, "src", LogoSource);
        // A value-less alt attribute marks the logo as decorative for screen readers.
        builder.AddAttribute(9, "alt");
        builder.AddAttribute(10, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, Scope);
        builder.OpenElement(14, "strong");
        builder.AddAttribute(15, Scope);
        builder.AddContent(16, SchoolName);
        builder.CloseElement();
        builder.AddMarkupContent(17, " ");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, Scope);
        builder.AddContent(20, Template.CardTitle);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, " ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "id-card-body");
        builder.AddAttribute(24, Scope);

        // The photo frame appears only when the template asks for it. Inside it, PhotoSource
        // decides between the image and the initials badge.
        if (Template.ShowPhoto)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "id-photo");
            builder.AddAttribute(27, Scope);
            if (!string.IsNullOrWhiteSpace(PhotoSource))
            {
                builder.OpenElement(28, "img");
                builder.AddAttribute(29, "src", PhotoSource);
                builder.AddAttribute(30, "alt", Student.StudentName);
                builder.AddAttribute(31, Scope);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, Scope);
                builder.AddContent(34, Initials);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(35, "dl");
        builder.AddAttribute(36, Scope);

        // Each field is a div wrapping a dt/dd pair. The "wide" class is given to the name,
        // guardian, emergency and validity rows.
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "wide");
        builder.AddAttribute(39, Scope);
        builder.AddMarkupContent(40, $"<dt {Scope}>Name</dt>");
        builder.OpenElement(41, "dd");
        builder.AddAttribute(42, Scope);
        builder.AddContent(43, Student.StudentName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(44, " ");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, Scope);
        builder.AddMarkupContent(47, $"<dt {Scope}>Student ID</dt>");
        builder.OpenElement(48, "dd");
        builder.AddAttribute(49, Scope);
        builder.AddContent(50, Student.StudentCode);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(51, " ");

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, Scope);
        builder.AddMarkupContent(54, $"<dt {Scope}>Class</dt>");
        builder.OpenElement(55, "dd");
        builder.AddAttribute(56, Scope);
        builder.AddContent(57, ClassLine);
        builder.CloseElement();
        builder.CloseElement();

        // Optional rows below appear only when their value is present. Blood group, guardian and
        // emergency phone also need the matching template flag.
        if (!string.IsNullOrWhiteSpace(Student.RollNumber))
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, Scope);
            builder.AddMarkupContent(60, $"<dt {Scope}>Roll</dt>");
            builder.OpenElement(61, "dd");
            builder.AddAttribute(62, Scope);
            builder.AddContent(63, Student.RollNumber);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Student.DateOfBirth.HasValue)
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, Scope);
            builder.AddMarkupContent(66, $"<dt {Scope}>Date of birth</dt>");
            builder.OpenElement(67, "dd");
            builder.AddAttribute(68, Scope);
            builder.AddContent(69, Student.DateOfBirth.Value.ToString(DateFormat));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Template.ShowBloodGroup && !string.IsNullOrWhiteSpace(Student.BloodGroup))
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, Scope);
            builder.AddMarkupContent(72, $"<dt {Scope}>Blood</dt>");
            builder.OpenElement(73, "dd");
            builder.AddAttribute(74, Scope);
            builder.AddContent(75, Student.BloodGroup);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Template.ShowParentName && !string.IsNullOrWhiteSpace(Student.ParentName))
        {
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "wide");
            builder.AddAttribute(78, Scope);
            builder.AddMarkupContent(79, $"<dt {Scope}>Guardian</dt>");
            builder.OpenElement(80, "dd");
            builder.AddAttribute(81, Scope);
            builder.AddContent(82, Student.ParentName);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Template.ShowEmergencyPhone && !string.IsNullOrWhiteSpace(Student.EmergencyPhone))
        {
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "wide");
            builder.AddAttribute(85, Scope);
            builder.AddMarkupContent(86, $"<dt {Scope}>Emergency</dt>");
            builder.OpenElement(87, "dd");
            builder.AddAttribute(88, Scope);
            builder.AddContent(89, Student.EmergencyPhone);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Validity depends only on the template flag; a null ValidUntil prints "While enrolled"
        // instead of a date.
        if (Template.ShowValidity)
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "wide");
            builder.AddAttribute(92, Scope);
            builder.AddMarkupContent(93, $"<dt {Scope}>Valid until</dt>");
            builder.OpenElement(94, "dd");
            builder.AddAttribute(95, Scope);
            builder.AddContent(96, Template.ValidUntil?.ToString(DateFormat) ?? "While enrolled");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the dl and then the body div.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(97, " ");

        builder.OpenElement(98, "footer");
        builder.AddAttribute(99, Scope);
        if (Template.ShowBarcode)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "id-barcode");
            builder.AddAttribute(102, "aria-hidden", "true");
            builder.AddAttribute(103, Scope);
            // One span per barcode mark, with the mark width as its flex value, so the bars share
            // the strip in those proportions. Widths come from BarcodeValue, or from StudentCode
            // when that is null. Each width is the character's code modulo 3 plus 1, over at most
            // the first 28 characters: for example 'A' (65) gives 3 and '0' (48) gives 1. The loop
            // reuses the same sequence numbers on each pass, which the diff matches by position.
            foreach (var mark in BarcodeMarks)
            {
                builder.OpenElement(104, "span");
                builder.AddAttribute(105, "style", $"flex:{mark}");
                builder.AddAttribute(106, Scope);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(107, " ");
            builder.OpenElement(108, "code");
            builder.AddAttribute(109, Scope);
            // The caption shows BarcodeValue only, so when it is null the bars still come from
            // StudentCode but the caption is empty.
            builder.AddContent(110, Student.BarcodeValue);
            builder.CloseElement();
        }

        // Footer text is independent of the barcode, and the footer element itself is always
        // emitted, possibly empty.
        if (!string.IsNullOrWhiteSpace(Template.FooterText))
        {
            builder.OpenElement(111, "small");
            builder.AddAttribute(112, Scope);
            builder.AddContent(113, Template.FooterText);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderBack(RenderTreeBuilder builder)
    {
        // Sequence numbers continue from 114, so the back face's frames stay distinct from the
        // front's when both are rendered.
        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "id-card id-card-back layout-" + Template.LayoutKey);
        builder.AddAttribute(116, "style", "--id-accent:" + Template.AccentColor);
        builder.AddAttribute(117, Scope);

        builder.OpenElement(118, "header");
        builder.AddAttribute(119, "class", "id-card-head");
        builder.AddAttribute(120, Scope);
        builder.OpenElement(121, "img");
        builder.AddAttribute(122, "src", LogoSource);
        builder.AddAttribute(123, "alt");
        builder.AddAttribute(124, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(125, " ");
        builder.OpenElement(126, "div");
        builder.AddAttribute(127, Scope);
        builder.OpenElement(128, "strong");
        builder.AddAttribute(129, Scope);
        builder.AddContent(130, SchoolName);
        builder.CloseElement();
        builder.AddMarkupContent(131, " ");
        // The back header reuses the logo and school name but swaps the template card title for a
        // fixed subtitle.
        builder.AddMarkupContent(132, $"<span {Scope}>Identification rules</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(133, " ");

        builder.OpenElement(134, "p");
        builder.AddAttribute(135, Scope);
        // A blank or null BackInstructions falls back to the built-in wording about carrying the
        // card.
        builder.AddContent(136, string.IsNullOrWhiteSpace(Template.BackInstructions)
            ? "This card identifies an enrolled student. Keep it with you on campus and present it when requested. Report loss to the school office."
            : Template.BackInstructions);
        builder.CloseElement();
        builder.AddMarkupContent(137, " ");

        builder.OpenElement(138, "ul");
        builder.AddAttribute(139, Scope);
        builder.OpenElement(140, "li");
        builder.AddAttribute(141, Scope);
        // Label and value are separate content frames, so a null CampusName leaves just the label.
        builder.AddContent(142, "Campus: ");
        builder.AddContent(143, Student.CampusName);
        builder.CloseElement();
        builder.AddMarkupContent(144, " ");
        builder.OpenElement(145, "li");
        builder.AddAttribute(146, Scope);
        builder.AddContent(147, "Class: ");
        builder.AddContent(148, ClassLine);
        builder.CloseElement();
        if (Template.ShowValidity)
        {
            builder.OpenElement(149, "li");
            builder.AddAttribute(150, Scope);
            builder.AddContent(151, "Valid until: ");
            // Same rule as the front's validity row, but with a lower-case fallback phrase to fit
            // the "Valid until:" sentence.
            builder.AddContent(152, Template.ValidUntil?.ToString(DateFormat) ?? "while enrolled");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(153, " ");
        builder.AddMarkupContent(154, $"<footer {Scope}><small {Scope}>School property · Not transferable</small></footer>");

        builder.CloseElement();
    }
}
