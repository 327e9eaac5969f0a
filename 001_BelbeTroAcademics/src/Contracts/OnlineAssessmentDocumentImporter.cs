/*
 * Turns an uploaded PDF or .docx question paper into numbered multiple-choice questions with
 * options and answers. Import checks the size and extension, extracts plain text, and hands it to
 * Parse. Parse normalizes and splits the lines and reads any answer key. It then walks the lines
 * with a single current question that gathers options, answers and continuation text. A second
 * pass splits questions whose options swallowed a later question, after which answers are
 * resolved, options are capped at ten, small matrices become HTML and warnings are counted.
 */
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace BelbeTro.Academics.Contracts;

public static partial class OnlineAssessmentDocumentImporter
{
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes, checked together with the empty-content case below.
    /// </summary>
    private const int MaximumFileSize = 10 * 1024 * 1024;

    public static OnlineAssessmentDocumentImportResponse Import(OnlineAssessmentDocumentRequest request)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(request.FileName);
        // A zero-byte file is rejected here too, so neither parser ever opens empty content.
        if (request.Content.Length == 0 || request.Content.Length > MaximumFileSize) throw new ArgumentException("Choose a Word or PDF file up to 10 MB.");
        // The parser is chosen only by the lower-cased extension, so ".PDF" works; the bytes are
        // not inspected.
        var extension = Path.GetExtension(request.FileName).ToLowerInvariant();
        var text = extension switch
        {
            ".pdf" => ExtractPdf(request.Content),
            ".docx" => ExtractDocx(request.Content),
            ".doc" => throw new ArgumentException("Legacy .doc files are not supported. Save the document as .docx and upload it again."),
            _ => throw new ArgumentException("Upload a PDF or Word .docx question paper.")
        };
        // Parse is public and can also be called directly with already extracted text.
        return Parse(request.FileName, text);
    }

    public static OnlineAssessmentDocumentImportResponse Parse(string fileName, string text)
    {
        // Each line is normalized and blanks are dropped, then one extracted line can expand into
        // several when a question and its options share it. Answer-key rows such as "1. A 2. B"
        // split into "1. A" and "2. B". These look like question lines in the walk below but are
        // dropped, because they gather fewer than two options.
        var lines = text.Replace("\r", "").Split('\n').Select(Normalize).Where(line => line.Length > 0).SelectMany(ExpandLayoutLine).ToList();
        // The key is read from all lines before the walk, so a key placed at the end still applies
        // to earlier questions.
        var answerKey = ReadAnswerKey(lines);
        var questions = new List<QuestionBuilder>();
        QuestionBuilder? current = null;

        foreach (var line in lines)
        {
            var questionMatch = QuestionLine().Match(line);
            if (questionMatch.Success)
            {
                // Starting a new question flushes the previous one, which is kept only if it has
                // at least two options.
                AddCompleted(questions, current);
                var rest = questionMatch.Groups[2].Value.Trim();
                // A lone trailing letter after whitespace is read as an answer column, e.g. "5.
                // What is 2+2? B" gives content "What is 2+2?" and answer B.
                var answerMatch = AnswerColumn().Match(rest);
                current = new QuestionBuilder(int.Parse(questionMatch.Groups[1].Value),
                    answerMatch.Success ? rest[..answerMatch.Index].TrimEnd() : rest);
                if (answerMatch.Success) current.Answer = answerMatch.Groups[1].Value.ToUpperInvariant()[0];
                continue;
            }
            // Text before the first numbered line, such as titles or instructions, is ignored.
            if (current is null) continue;
            var standaloneAnswer = StandaloneAnswer().Match(line);
            // A bare letter counts as the answer only before any option; once options exist it
            // falls through and is appended to the last option's text.
            if (current.Options.Count == 0 && standaloneAnswer.Success)
            {
                current.Answer = standaloneAnswer.Groups[1].Value.ToUpperInvariant()[0];
                continue;
            }

            var optionMatch = OptionLine().Match(line);
            if (optionMatch.Success)
            {
                current.Options.Add(new OptionBuilder(optionMatch.Groups[1].Value.ToUpperInvariant()[0], optionMatch.Groups[2].Value.Trim()));
                continue;
            }
            // Matches lines such as "Ans: C" or "Answer - c", at any point within the question.
            var inlineAnswerMatch = InlineAnswer().Match(line);
            if (inlineAnswerMatch.Success) { current.Answer = inlineAnswerMatch.Groups[1].Value.ToUpperInvariant()[0]; continue; }
            // Any other line is continuation text: it extends the question stem until the first
            // option, then the latest option.
            if (current.Options.Count == 0) current.Content += " " + line;
            else current.Options[^1].Content += " " + line;
        }
        // Flushes the last question, which no following numbered line would otherwise close.
        AddCompleted(questions, current);
        questions = ExpandMergedQuestions(questions, out var mergedQuestionRows);

        var ambiguousAnswerCount = 0;
        var truncatedOptionCount = 0;
        var importedQuestions = questions.Select((question, index) =>
        {
            var answer = question.Answer;
            // An answer found with the question takes precedence; the key is used only when none
            // was found.
            if (answer is null && answerKey.TryGetValue(question.Number, out var keyedAnswer)) answer = keyedAnswer;
            var detectedOptions = question.Options.ToArray();
            var displayedOptions = detectedOptions.Take(10).ToArray();
            if (detectedOptions.Length > displayedOptions.Length) truncatedOptionCount++;
            // A letter that matches no option gives zero, and duplicate labels from merged rows
            // give more than one; in both cases no option is marked correct and the question's
            // answer is null.
            var matchingAnswers = answer is null ? 0 : displayedOptions.Count(option => option.Label == answer);
            if (matchingAnswers > 1) ambiguousAnswerCount++;
            // Only the first four options go through matrix formatting; later ones are kept
            // verbatim. Option positions are 1-based.
            var options = displayedOptions.Select((option, optionIndex) => new ImportedOnlineAssessmentOption(
                optionIndex < 4 ? FormatMath(option.Content) : option.Content,
                matchingAnswers == 1 && option.Label == answer,
                optionIndex + 1)).ToArray();
            // The display order is index + 1 among kept questions, independent of the number
            // printed on the paper.
            return new ImportedOnlineAssessmentQuestion(
                question.Number,
                FormatMath(question.Content),
                options,
                matchingAnswers == 1 ? answer?.ToString() : null,
                index + 1);
        }).ToArray();
        // The missing count includes questions whose answer letter matched no option or more than
        // one.
        var missing = importedQuestions.Count(question => question.Answer is null);
        var warnings = new List<string>();
        if (importedQuestions.Length == 0) warnings.Add("No numbered MCQ questions were recognized. Use question numbers and options labeled A, B, C, and D.");
        if (missing > 0) warnings.Add($"{missing} question(s) have no answer key. Select the correct answer before saving.");
        if (ambiguousAnswerCount > 0) warnings.Add($"{ambiguousAnswerCount} question(s) matched more than one answer option. Their answers were cleared for review.");
        if (truncatedOptionCount > 0) warnings.Add($"{truncatedOptionCount} question(s) contained more than 10 detected options. Only the first 10 were loaded; review these questions for merged PDF content.");
        if (mergedQuestionRows > 0) warnings.Add($"{mergedQuestionRows} question(s) were separated from merged PDF rows. Review their content and options against the original paper.");
        return new OnlineAssessmentDocumentImportResponse(fileName, importedQuestions.Length, missing, warnings, importedQuestions);
    }

    private static string FormatMath(string content)
    {
        // Only content that is just four or more signed integers followed by bracket glyphs is
        // converted. The trimmed text is used for matching, but non-matrix content is returned
        // untouched.
        var trimmed = content.Trim();
        var matrixMatch = MatrixContent().Match(trimmed);
        if (!matrixMatch.Success) return content;
        var values = MatrixValue().Matches(matrixMatch.Groups["values"].Value)
            .Select(value => value.Value.Replace('−', '-'))
            .ToArray();
        // The value count must be a perfect square from 4 to 16: 4 gives 2×2 and 9 gives 3×3. Six
        // values give 2 columns, but 2 × 2 ≠ 6, so the content is returned unchanged; 25 values
        // are rejected as above 4.
        var columns = (int)Math.Sqrt(values.Length);
        if (columns is < 2 or > 4 || columns * columns != values.Length) return content;
        // Each value is HTML-encoded into its own span in reading order, and the matrix-N class
        // carries the column count for layout.
        var cells = string.Concat(values.Select(value => "<span>" + System.Net.WebUtility.HtmlEncode(value) + "</span>"));
        return $"<span class=\"math-matrix matrix-{columns}\"><span class=\"math-matrix-grid\">{cells}</span></span>";
    }

    private static string ExtractPdf(byte[] content)
    {
        using var stream = new MemoryStream(content, false);
        using var document = PdfDocument.Open(stream);
        // Pages are joined with newlines so that a page break always ends a line.
        return string.Join("\n", document.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)));
    }

    private static string ExtractDocx(byte[] content)
    {
        using var stream = new MemoryStream(content, false);
        using var document = WordprocessingDocument.Open(stream, false);
        // Each Word paragraph becomes one line. A missing main part or body yields an empty
        // string, which Parse reports as no recognized questions.
        return string.Join("\n", document.MainDocumentPart?.Document.Body?.Descendants<Paragraph>().Select(paragraph => paragraph.InnerText) ?? Array.Empty<string>());
    }

    private static Dictionary<int, char> ReadAnswerKey(IEnumerable<string> lines)
    {
        var answerKey = new Dictionary<int, char>();
        foreach (var line in lines)
        {
            foreach (Match match in AnswerKeyEntry().Matches(line))
                answerKey[int.Parse(match.Groups[1].Value)] = match.Groups[2].Value.ToUpperInvariant()[0];
        }
        return answerKey;
    }

    private static void AddCompleted(List<QuestionBuilder> questions, QuestionBuilder? question)
    {
        // Questions with fewer than two options are silently discarded here, which is the only
        // filter on parsed questions.
        if (question is not null && question.Options.Count >= 2) questions.Add(question);
    }

    /// <summary>
    /// Splits any question whose option text contains a later 3- or 4-digit question number. For
    /// example, if question 101 has option C "7 102) Find y" followed by options D and E, question
    /// 101 keeps A–C with C "7", and question 102 "Find y" receives D and E. The loop then
    /// re-examines the new question, so chained merges are split one after another.
    /// </summary>
    private static List<QuestionBuilder> ExpandMergedQuestions(IEnumerable<QuestionBuilder> source, out int recoveredCount)
    {
        var expanded = new List<QuestionBuilder>();
        recoveredCount = 0;
        foreach (var candidate in source)
        {
            var current = candidate;
            while (true)
            {
                var mergedOptionIndex = -1;
                Match? mergedQuestion = null;
                for (var optionIndex = 0; optionIndex < current.Options.Count; optionIndex++)
                {
                    var match = FollowingQuestionInOption().Match(current.Options[optionIndex].Content);
                    // The number must be larger than the current question's number. This skips
                    // smaller numbers inside option text and, since each split moves to a higher
                    // number, guarantees the while loop ends.
                    if (!match.Success || int.Parse(match.Groups["number"].Value) <= current.Number) continue;
                    mergedOptionIndex = optionIndex;
                    mergedQuestion = match;
                    break;
                }
                if (mergedOptionIndex < 0 || mergedQuestion is null)
                {
                    AddCompleted(expanded, current);
                    break;
                }

                // Zero-width spaces and byte-order marks left by PDF extraction are stripped so
                // QuestionLine can anchor at the number.
                var nextText = current.Options[mergedOptionIndex].Content[mergedQuestion.Index..]
                    .TrimStart('\u200b', '\ufeff', ' ');
                var questionMatch = QuestionLine().Match(nextText);
                // An embedded number that does not form a full question line leaves the question
                // as it is.
                if (!questionMatch.Success)
                {
                    AddCompleted(expanded, current);
                    break;
                }

                current.Options[mergedOptionIndex].Content = current.Options[mergedOptionIndex].Content[..mergedQuestion.Index]
                    .TrimEnd('\u200b', '\ufeff', ' ');
                var displacedOptions = current.Options.Skip(mergedOptionIndex + 1).ToArray();
                // Options after the merged one are moved to the new question; the first question
                // is then added only if it still has two or more options.
                current.Options.RemoveRange(mergedOptionIndex + 1, current.Options.Count - mergedOptionIndex - 1);
                AddCompleted(expanded, current);

                var answerText = questionMatch.Groups[2].Value.Trim();
                // Option labels inside the new stem are split off and the stem is cut back to the
                // text before the first label.
                var inlineOptions = ExtractInlineOptions(ref answerText);
                var answerMatch = AnswerColumn().Match(answerText);
                current = new QuestionBuilder(int.Parse(questionMatch.Groups[1].Value),
                    answerMatch.Success ? answerText[..answerMatch.Index].TrimEnd() : answerText);
                if (answerMatch.Success) current.Answer = answerMatch.Groups[1].Value.ToUpperInvariant()[0];
                current.Options.AddRange(inlineOptions);
                current.Options.AddRange(ExpandPairedOptions(displacedOptions));
                // This counts each split, so one source question can add more than one to the
                // warning total.
                recoveredCount++;
            }
        }
        return expanded;
    }

    /// <summary>
    /// Cuts content at every option label into separate options. For example, "Find y A) 1 B) 2"
    /// becomes content "Find y" with options A "1" and B "2". A segment that fails OptionLine is
    /// dropped, but it is still removed from content.
    /// </summary>
    private static IReadOnlyCollection<OptionBuilder> ExtractInlineOptions(ref string content)
    {
        var optionMatches = EmbeddedOption().Matches(content);
        if (optionMatches.Count == 0) return Array.Empty<OptionBuilder>();
        var options = new List<OptionBuilder>();
        for (var index = 0; index < optionMatches.Count; index++)
        {
            var start = optionMatches[index].Index;
            var end = index + 1 < optionMatches.Count ? optionMatches[index + 1].Index : content.Length;
            var optionMatch = OptionLine().Match(content[start..end].Trim());
            if (optionMatch.Success)
                options.Add(new OptionBuilder(optionMatch.Groups[1].Value.ToUpperInvariant()[0], optionMatch.Groups[2].Value.Trim()));
        }
        content = content[..optionMatches[0].Index].TrimEnd();
        return options;
    }

    /// <summary>
    /// Splits options whose text holds further labels. For example, C "3 D) 4" yields C "3" and D
    /// "4"; any text before the first label keeps the original label. Options without embedded
    /// labels pass through unchanged.
    /// </summary>
    private static IEnumerable<OptionBuilder> ExpandPairedOptions(IEnumerable<OptionBuilder> options)
    {
        foreach (var option in options)
        {
            var optionMatches = EmbeddedOption().Matches(option.Content);
            if (optionMatches.Count == 0)
            {
                yield return option;
                continue;
            }
            var prefix = option.Content[..optionMatches[0].Index].Trim();
            if (prefix.Length > 0) yield return new OptionBuilder(option.Label, prefix);
            for (var index = 0; index < optionMatches.Count; index++)
            {
                var start = optionMatches[index].Index;
                var end = index + 1 < optionMatches.Count ? optionMatches[index + 1].Index : option.Content.Length;
                var match = OptionLine().Match(option.Content[start..end].Trim());
                if (match.Success) yield return new OptionBuilder(match.Groups[1].Value.ToUpperInvariant()[0], match.Groups[2].Value.Trim());
            }
        }
    }

    /// <summary>
    /// Turns non-breaking spaces into spaces, maps the listed private-use code points to the
    /// symbols shown or removes them, trims, and collapses every whitespace run to a single space.
    /// </summary>
    private static string Normalize(string value) => MultipleSpaces().Replace(value
        .Replace('\u00a0', ' ')
        .Replace('\uf0b4', '×')
        .Replace('\uf0a3', '≤')
        .Replace('\uf0b3', '≥')
        .Replace('\uf0b9', '≠')
        .Replace('\uf0a5', '∞')
        .Replace('\uf0ce', '∈')
        .Replace('\uf0ae', '→')
        .Replace('\uf0a2', '′')
        .Replace('\uf0f2', '∫')
        .Replace('\uf03e', '>')
        .Replace('\uf03c', '<')
        .Replace('\uf070', 'π')
        .Replace('\uf071', 'θ')
        .Replace('\uf065', 'ε')
        .Replace('\uf061', 'α')
        .Replace('\uf07b', '{')
        .Replace('\uf07d', '}')
        .Replace('\uf0e5', '∑')
        .Replace('\uf0b6', '∂')
        .Replace('\uf0cc', '⊂')
        .Replace('\uf0cd', '⊆')
        .Replace('\uf0cf', '⊄')
        .Replace('\uf0c8', '∪')
        .Replace('\uf0de', '⇒')
        .Replace('\uf046', '∅')
        .Replace('\uf05b', '[')
        .Replace('\uf05d', ']')
        .Replace('\uf0e9', '⎡')
        .Replace('\uf0f9', '⎤')
        .Replace('\uf0ea', '⎢')
        .Replace('\uf0fa', '⎥')
        .Replace('\uf0eb', '⎣')
        .Replace('\uf0fb', '⎦')
        .Replace('\uf0e6', '⎛')
        .Replace('\uf0f6', '⎞')
        .Replace('\uf0e7', '⎜')
        .Replace('\uf0f7', '⎟')
        .Replace('\uf0e8', '⎝')
        .Replace('\uf0f8', '⎠')
        .Replace("\uf0ec", "")
        .Replace('\uf0ed', '{')
        .Replace("\uf0ee", "")
        .Replace("\uf0ef", "")
        .Replace("\uf0fc", "")
        .Replace('\uf0fd', '}')
        .Replace("\uf0fe", "").Trim(), " ");

    /// <summary>
    /// Splits a line before each embedded question number, then splits each segment into one line
    /// per option when it holds two or more labels. For example, "12. Sum? A) 1 B) 2" yields "12.
    /// Sum?", "A) 1" and "B) 2". A segment with a single label stays whole.
    /// </summary>
    private static IEnumerable<string> ExpandLayoutLine(string line)
    {
        foreach (var questionSegment in EmbeddedQuestion().Split(line).Where(segment => segment.Length > 0))
        {
            var optionMatches = EmbeddedOption().Matches(questionSegment);
            if (optionMatches.Count <= 1)
            {
                yield return questionSegment.Trim();
                continue;
            }
            if (optionMatches[0].Index > 0) yield return questionSegment[..optionMatches[0].Index].Trim();
            for (var index = 0; index < optionMatches.Count; index++)
            {
                var start = optionMatches[index].Index;
                var end = index + 1 < optionMatches.Count ? optionMatches[index + 1].Index : questionSegment.Length;
                yield return questionSegment[start..end].Trim();
            }
        }
    }

    /// <summary>
    /// The number has one to four digits and is followed by ")", ".", ":" or "-"; the rest of the
    /// line is group 2.
    /// </summary>
    [GeneratedRegex(@"^\s*(\d{1,4})\s*[\).:\-]\s*(.+)$")] private static partial Regex QuestionLine();
    [GeneratedRegex(@"^\s*([A-Ha-h])\s*[\).:\-]\s*(.+)$")] private static partial Regex OptionLine();
    /// <summary>
    /// Both alternatives accept "ans" and "answer", with optional separators before the letter.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:answer|ans(?:wer)?)[\s.:\-]*([A-Ha-h])\s*$", RegexOptions.IgnoreCase)] private static partial Regex InlineAnswer();
    /// <summary>
    /// Answer-key entries are pairs such as "1. A 2. B" anywhere on a line. The lookahead needs
    /// the end of the line or another numbered entry after the letter, with only spaces or "|"
    /// between, so words starting with A to H, or question text starting with a single letter, do
    /// not match.
    /// </summary>
    [GeneratedRegex(@"(?:^|\s)(\d{1,4})\s*[\).:\-]\s*([A-Ha-h])(?=[\s|]*$|\s[\s|]*\d{1,4}\s*[\).:\-])")] private static partial Regex AnswerKeyEntry();
    /// <summary>
    /// Needs whitespace before the letter, so a stem made of a single letter is not taken as an
    /// answer column.
    /// </summary>
    [GeneratedRegex(@"\s+([A-Ha-h])\s*$")] private static partial Regex AnswerColumn();
    [GeneratedRegex(@"^\s*([A-Ha-h])\s*$")] private static partial Regex StandaloneAnswer();
    /// <summary>
    /// Splits before a number-and-separator followed by text, either at whitespace that is not at
    /// the start of the line, or where a 3- or 4-digit number is glued directly after a non-digit.
    /// </summary>
    [GeneratedRegex(@"(?<!^)(?:[\s\u200b\ufeff]+(?=\d{1,4}\s*[\).:\-]\s*[^\s\d])|(?<=\D)(?=\d{3,4}\s*[\).:\-]\s*[^\s\d]))")] private static partial Regex EmbeddedQuestion();
    [GeneratedRegex(@"(?:^|\s)(?=[A-Ha-h]\s*[\).:\-]\s*\S)")] private static partial Regex EmbeddedOption();
    [GeneratedRegex(@"\s+")] private static partial Regex MultipleSpaces();
    /// <summary>
    /// The bracket class lists both the raw private-use glyphs and the symbols Normalize maps them
    /// to.
    /// </summary>
    [GeneratedRegex(@"^(?<values>[+\-−]?\d+(?:\s+[+\-−]?\d+){3,})\s*[\uF0E9\uF0F9\uF0EA\uF0FA\uF0EB\uF0FB⎡⎤⎢⎥⎣⎦\s]+$")] private static partial Regex MatrixContent();
    [GeneratedRegex(@"[+\-−]?\d+")] private static partial Regex MatrixValue();
    /// <summary>
    /// The pattern is unanchored and limited to 3 or 4 digits, so short numbers inside option text
    /// are never treated as merged questions.
    /// </summary>
    [GeneratedRegex(@"(?<number>\d{3,4})\s*[\).:\-]\s*[^\s\d]")] private static partial Regex FollowingQuestionInOption();

    /// <summary>
    /// Holds mutable state shared by both passes: Content and Answer are set during the walk, and
    /// ExpandMergedQuestions edits the Options list in place.
    /// </summary>
    private sealed class QuestionBuilder(int number, string content)
    {
        public int Number { get; } = number;
        public string Content { get; set; } = content;
        public char? Answer { get; set; }
        public List<OptionBuilder> Options { get; } = [];
    }

    /// <summary>
    /// Content is settable so continuation lines can be appended and text can be cut where a merged
    /// question starts.
    /// </summary>
    private sealed class OptionBuilder(char label, string content)
    {
        public char Label { get; } = label;
        public string Content { get; set; } = content;
    }
}
