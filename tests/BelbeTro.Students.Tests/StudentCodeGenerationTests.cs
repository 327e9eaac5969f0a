/*
 * Tests how student-code settings are parsed from JSON, and how they give sequence keys, slot
 * keys, slot starts and formatted codes. Missing or unusable settings are expected to behave as
 * the global default.
 */
using Configuration = BelbeTro.Students.Application.StudentsRepository.StudentCodeGenerationConfiguration;
using Context = BelbeTro.Students.Application.StudentsRepository.StudentCodeContext;

namespace BelbeTro.Students.Tests;

public sealed class StudentCodeGenerationTests
{
    /// <summary>
    /// Campus code "MAIN", grade "Grade 1", no section, year "2026-2027".
    /// </summary>
    private static readonly Context Placement = new("MAIN", "Grade 1", null, "2026-2027");

    [Theory]
    [InlineData(null)]
    [InlineData("not json")]
    [InlineData("""{"format":"{PREFIX}-{YEAR}"}""")]
    public void Missing_invalid_or_sequence_less_settings_fall_back_to_the_global_default(string? json)
    {
        var configuration = Configuration.Parse(json);

        Assert.Equal("StudentCode.Sequence.GLOBAL", configuration.GetSequenceKey(1, 2, null));
        // The default format turns "2026-2027" into "26-27" and pads sequence 7 to five digits.
        Assert.Equal("STU-26-27-00007", configuration.FormatCode(Placement, 7));
    }

    [Fact]
    public void Section_wise_codes_use_numbered_slots_and_need_a_section()
    {
        // Section scope with slots of 50 numbers, starting at 1, and 3-digit padding.
        var configuration = Configuration.Parse(
            """{"scopeMode":"Section","format":"{PREFIX}-{CAMPUS}-{SEQ}","prefix":"a-b","sequencePadding":3,"startingNumber":1,"slotSize":50}""");

        Assert.Equal("StudentCode.SlotSequence.C1.G2.S3", configuration.GetSequenceKey(1, 2, 3));
        Assert.Equal("StudentCode.Slot.SECTION.C1.G2.S3", configuration.GetSlotKey(1, 2, 3));
        // Slot 2 starts at 101, which fits startingNumber + 2 × slotSize = 1 + 100.
        Assert.Equal(101, configuration.GetSlotStart(2));
        // "a-b" becomes "AB". The expected code has no campus part even though the format names
        // {CAMPUS}.
        Assert.Equal("AB-101", configuration.FormatCode(Placement, 101));
        // Section scope refuses to build a key without a section id.
        Assert.Throws<InvalidOperationException>(() => configuration.GetSequenceKey(1, 2, null));
    }
}
