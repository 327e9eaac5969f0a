/*
 * Tests for OnlineAssessmentDocumentImporter, which turns a question paper into numbered questions
 * with lettered options and answers. Parse takes a file name and plain text. Import takes a
 * request carrying a file name, a content type and raw bytes, and it accepts a Word .docx built in
 * memory. The cases fix the answer forms that must be read and the text that must not be misread
 * as a marker.
 */
using BelbeTro.Academics.Contracts;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace BelbeTro.Academics.Tests;

public class DocumentImportTests
{
    [Fact]
    public void Parse_reads_questions_options_and_answers_and_counts_missing_answers()
    {
        // Three questions go in but QuestionCount is 2, because question 3 has only one option. Of
        // the two kept, only question 2 lacks an "Answer:" line, so MissingAnswerCount is 1.
        var result = OnlineAssessmentDocumentImporter.Parse("paper.txt",
            "1. What is 2 + 2?\nA) 3\nB) 4\nAnswer: B\n2. Capital of France?\nA) Paris\nB) Rome\n3. Only one option\nA) Alone");

        Assert.Equal(2, result.QuestionCount);
        var first = result.Questions.First();
        Assert.Equal("What is 2 + 2?", first.Content);
        Assert.Equal(["3", "4"], first.Options.Select(option => option.Content));
        Assert.True(first.Options.Single(option => option.Content == "4").IsCorrect);
        Assert.Equal(1, result.MissingAnswerCount);
    }

    [Fact]
    public void Parse_does_not_take_a_question_starting_with_a_letter_as_an_answer_key_entry()
    {
        // Question 1's text begins "A train", which must not be taken as answer A. The trailing
        // "2-A" is an answer-key entry for question 2, so the answers come out as null and then
        // "A".
        var result = OnlineAssessmentDocumentImporter.Parse("paper.txt",
            "1. A train covers 60 km in one hour. What is its speed?\nA) 30 km/h\nB) 60 km/h\n2. Capital of France?\nA) Paris\nB) Rome\n2-A");

        Assert.Equal([null, "A"], result.Questions.Select(question => question.Answer));
        Assert.DoesNotContain(result.Questions.First().Options, option => option.IsCorrect);
    }

    [Fact]
    public void Parse_keeps_decimal_numbers_in_question_and_option_text()
    {
        // The points in 1500.00 and 249.50 must not start new numbered items. The leading 5 is
        // kept as SourceNumber rather than renumbered to 1.
        var result = OnlineAssessmentDocumentImporter.Parse("paper.txt",
            "5. What change is due from 1500.00 on a bill of 1250.50?\nA) 249.50\nB) 250.50\nAnswer: B");

        var question = Assert.Single(result.Questions);
        Assert.Equal(5, question.SourceNumber);
        Assert.Equal("What change is due from 1500.00 on a bill of 1250.50?", question.Content);
        Assert.Equal(["249.50", "250.50"], question.Options.Select(option => option.Content));
        Assert.Equal("B", question.Answer);
    }

    [Fact]
    public void Import_reads_a_word_document_and_refuses_other_files()
    {
        using var stream = new MemoryStream();
        using (var document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var body = new Body();
            // Here the answer letter trails the question line itself ("? C"), a third answer form
            // beside "Answer: B" and "2-A".
            foreach (var line in new[] { "1. Largest planet? C", "A) Mars", "B) Venus", "C) Jupiter" })
            {
                body.Append(new Paragraph(new Run(new Text(line))));
            }
            document.AddMainDocumentPart().Document = new Document(body);
        }

        var result = OnlineAssessmentDocumentImporter.Import(new OnlineAssessmentDocumentRequest("paper.docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", stream.ToArray()));

        Assert.Equal("C", Assert.Single(result.Questions).Answer);
        // A .doc and a .pdf are both refused with ArgumentException, whatever their bytes, even an
        // empty array.
        Assert.Throws<ArgumentException>(() => OnlineAssessmentDocumentImporter.Import(new OnlineAssessmentDocumentRequest("paper.doc", "application/msword", [1, 2, 3])));
        Assert.Throws<ArgumentException>(() => OnlineAssessmentDocumentImporter.Import(new OnlineAssessmentDocumentRequest("paper.pdf", "application/pdf", [])));
    }
}
