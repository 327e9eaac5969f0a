/*
 * Tests that OnlineAssessmentService cleans HTML and trims text before passing the request to its
 * repository. They also check that content which cleans to nothing is refused without any
 * repository call. The repository is a RecordingRepository proxy, so the saved request can be read
 * back from the single recorded call.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;

namespace BelbeTro.Academics.Tests;

public class SanitiserTests
{
    /// <summary>
    /// The instructions carry an onclick attribute and a script block, and the first test expects
    /// both gone, leaving "&lt;p&gt;Read carefully&lt;/p&gt;". The title and topic are padded with
    /// spaces so trimming can be checked.
    /// </summary>
    private static SaveOnlineAssessmentRequest Request(string stemHtml, string optionHtml) => new(
        null, 1, 1, 1, null, 1, "  Unit test  ", "<p onclick=\"x()\">Read carefully</p><script>alert(1)</script>", null, null, 50, false, false, 1, [],
        [new OnlineAssessmentQuestionInput(null, stemHtml, null, " Algebra ", "Easy", 2, 0, 60, 1,
            [new OnlineAssessmentOptionInput(null, optionHtml, true, 1), new OnlineAssessmentOptionInput(null, "<b>5</b>", false, 2)])]);

    [Fact]
    public async Task Saving_an_assessment_strips_scripts_and_keeps_allowed_markup()
    {
        var service = new OnlineAssessmentService(RecordingRepository.Create<IOnlineAssessmentRepository>(out var repository));

        // The expected stem keeps the span's class and data-latex attributes, so those attributes
        // are allowed while the script after them is removed.
        await service.SaveAssessmentAsync(Request("<span class=\"math\" data-latex=\"x^2\">x²</span><script>steal()</script>", "<i>4</i>"), 7, false, default);

        var saved = (SaveOnlineAssessmentRequest)repository.Calls.Single().Args[0]!;
        Assert.Equal("Unit test", saved.Title);
        Assert.Equal("<p>Read carefully</p>", saved.InstructionsHtml);
        var question = saved.Questions.Single();
        Assert.Equal("<span class=\"math\" data-latex=\"x^2\">x²</span>", question.StemHtml);
        Assert.Equal("Algebra", question.Topic);
    }

    [Fact]
    public async Task Content_that_sanitises_to_nothing_is_refused()
    {
        var service = new OnlineAssessmentService(RecordingRepository.Create<IOnlineAssessmentRepository>(out var repository));

        var error = await Assert.ThrowsAsync<ArgumentException>(() => service.SaveAssessmentAsync(Request("<script>only()</script>", "4"), 7, false, default));
        Assert.Contains("Question 1 has no question content", error.Message);
        // A correct option that is only an empty script block is refused as well. The empty Calls
        // list shows that neither refusal reached the repository.
        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveAssessmentAsync(Request("Stem", "<script></script>"), 7, false, default));
        Assert.Empty(repository.Calls);
    }
}
