/*
 * Produces an .xlsx registration template and imports filled-in copies as student onboarding
 * requests on an all-or-nothing basis. ImportAsync buffers the upload and has ReadDataRows turn
 * each non-blank data row into header-keyed text. LoadLookupsAsync loads directory ids and
 * existing admission numbers once into a LookupCache. BuildAction then validates each row against
 * that cache and returns a deferred create call. The deferred calls run only when every row is
 * clean; otherwise BuildRejectedWorkbook sends the rows back with a Remarks column, and no student
 * is created. CreateRow, GetColumnName and GetColumnIndex convert between 1-based column numbers,
 * 0-based indexes and letter references.
 */
using System.Globalization;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using BelbeTro.Shared.Contracts.Directory;
using BelbeTro.Students.Contracts;

namespace BelbeTro.Students.Application;

public sealed class StudentRegistrationExcelImportService : IStudentRegistrationExcelImportService
{
    /// <summary>
    /// Every header here must appear in an upload, in any order and in any letter case. Template
    /// and rejected files write these 42 headers in this order, then put Remarks in column 43,
    /// which GetColumnName turns into "AQ".
    /// </summary>
    private static readonly string[] Columns =
    [
        "AcademicYearName", "CampusCode", "GradeName", "SectionName", "AdmissionNumber", "AdmissionDate",
        "FirstName", "LastName", "PrimaryPhone", "Email", "RollNumber", "FeeDiscountPercent", "DateOfBirth",
        "Gender", "NationalId", "Religion", "BloodGroup", "Address", "IsOrphan", "Caste",
        "OtherSpecialCategory", "IdentificationMark", "PreviousSchool", "PreviousBoardRollNumber", "HealthNotes",
        "TotalSiblings", "FatherFirstName", "FatherLastName", "FatherNationalId", "FatherPhone", "FatherOccupation",
        "FatherProfession", "FatherEducation", "FatherMonthlyIncome", "MotherFirstName", "MotherLastName",
        "MotherNationalId", "MotherPhone", "MotherOccupation", "MotherProfession", "MotherEducation", "MotherMonthlyIncome"
    ];
    /// <summary>
    /// Template row 2 holds one value per entry of Columns, in the same order. Empty strings still
    /// produce cells, so the example stays aligned under its headers.
    /// </summary>
    private static readonly string[] Sample =
    [
        "2026-2027", "MAIN", "Grade 1", "A", "ADM-1001", "2026-04-01", "Ahmed", "Ali", "+923001112233",
        "ahmed.ali@example.com", "1", "0", "2015-05-12", "Male", "", "Islam", "O+", "Sahiwal", "FALSE", "", "", "", "", "", "",
        "1", "Imran", "Ali", "", "+923009998877", "Business", "", "", "", "Sana", "Ali", "", "+923008887766", "Teacher", "", "", ""
    ];

    private readonly IStudentsService _students;
    /// <summary>
    /// Campus and section lookups take the user id and super-admin flag. Year and grade lookups do
    /// not.
    /// </summary>
    private readonly BelbeTro.Shared.Contracts.Directory.ISchoolDirectoryLookups _directory;

    public StudentRegistrationExcelImportService(
        IStudentsService students,
        BelbeTro.Shared.Contracts.Directory.ISchoolDirectoryLookups directory)
    {
        _students = students;
        _directory = directory;
    }

    /// <summary>
    /// The document sits in an inner using block so it is disposed, and its package written to the
    /// stream, before ToArray copies the bytes.
    /// </summary>
    public StudentRegistrationExcelTemplateResponse CreateTemplate()
    {
        using var stream = new MemoryStream();
        using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook, true))
        {
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            workbookPart.Workbook.AppendChild(new Sheets(new Sheet
            {
                Id = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = "Students"
            }));
            // Header row: the 42 columns at positions 1 to 42, then Remarks at 43.
            sheetData.AppendChild(CreateRow(1, Columns.Concat(["Remarks"]).Select((column, index) => (index + 1, column))));
            // The Remarks cell of the sample row holds an instruction rather than data.
            // ReadDataRows ignores the Remarks column on upload.
            sheetData.AppendChild(CreateRow(2, Sample.Select((value, index) => (index + 1, value))
                .Append((Columns.Length + 1, "Leave blank. Filled only in rejected files."))));
            workbookPart.Workbook.Save();
        }
        return new StudentRegistrationExcelTemplateResponse(
            "student-registration-import-template.xlsx",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            stream.ToArray());
    }

    public async Task<StudentRegistrationExcelImportResponse> ImportAsync(
        Stream uploadStream,
        string fileName,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        // Only the extension is checked here. Content problems surface later as read errors.
        if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            return Fail(0, 0, "Upload an .xlsx Excel file using the downloaded format.");
        }

        // The upload is copied into memory and rewound so the spreadsheet reader starts at byte 0.
        await using var workbook = new MemoryStream();
        await uploadStream.CopyToAsync(workbook, cancellationToken).ConfigureAwait(false);
        workbook.Position = 0;
        List<Dictionary<string, string>> rows;
        // Every read failure returns a failure with zero counts and the exception text, including
        // a missing required column thrown by ReadDataRows.
        try
        {
            rows = ReadDataRows(workbook, Columns);
        }
        catch (Exception ex)
        {
            return Fail(0, 0, $"The Excel file could not be read: {ex.Message}");
        }

        // ReadDataRows drops rows whose cells are all blank, so a sheet holding only blank rows
        // under the header counts as empty.
        if (rows.Count == 0)
        {
            return Fail(0, 0, "The Excel file has no data rows under the required header.");
        }

        // remarks is parallel to rows. An empty entry marks a valid row, and BuildRejectedWorkbook
        // writes each entry beside its row.
        var remarks = new string[rows.Count];
        // Creates are deferred so that nothing is written until every row has passed validation.
        var actions = new List<Func<CancellationToken, Task>>();
        // One cache serves the whole file. Its AdmissionNumbers set grows as rows are checked,
        // which catches a number repeated later in the same file.
        var lookups = await LoadLookupsAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        for (var i = 0; i < rows.Count; i++)
        {
            var errors = new List<string>();
            try
            {
                // An exception thrown while building a row becomes that row's remark instead of
                // stopping the loop.
                var action = BuildAction(rows[i], lookups, errors);
                if (errors.Count == 0 && action is not null)
                {
                    actions.Add(action);
                }
            }
            catch (Exception ex)
            {
                errors.Add(ex.Message);
            }

            // Repeated messages are merged case-insensitively and joined with "; ". For example,
            // the errors "FirstName is required." and "AdmissionDate is required." become one
            // remark.
            remarks[i] = errors.Count == 0 ? string.Empty : string.Join("; ", errors.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        var invalidCount = remarks.Count(value => !string.IsNullOrWhiteSpace(value));
        // A single invalid row rejects the whole file, so the imported count is 0 even when other
        // rows were valid.
        if (invalidCount > 0)
        {
            var rejected = BuildRejectedWorkbook(rows, remarks);
            return new StudentRegistrationExcelImportResponse(false, rows.Count, 0, invalidCount,
                $"{invalidCount} of {rows.Count} row(s) failed validation. No students were imported. Download the rejected file, fix the Remarks, and try again.",
                "student-registration-import-rejected.xlsx",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                rejected);
        }

        // Calls are awaited one at a time in file order. An exception from one ends the loop and
        // leaves ImportAsync.
        foreach (var action in actions)
        {
            await action(cancellationToken).ConfigureAwait(false);
        }

        return new StudentRegistrationExcelImportResponse(true, rows.Count, actions.Count, 0,
            $"{actions.Count} student registration(s) imported successfully. Student codes were generated automatically.");
    }

    /// <summary>
    /// Validation runs in two phases. Required and typed fields are parsed first, and any error
    /// returns null before lookups, so blank names are never looked up. Lookup, section,
    /// admission-number and parent-income errors are then collected. A non-null result means the
    /// row has no errors.
    /// </summary>
    private Func<CancellationToken, Task>? BuildAction(
        IReadOnlyDictionary<string, string> row,
        LookupCache lookup,
        List<string> errors)
    {
        var yearName = Required(row, "AcademicYearName", errors);
        var campusCode = Required(row, "CampusCode", errors);
        var gradeName = Required(row, "GradeName", errors);
        var firstName = Required(row, "FirstName", errors);
        var admissionDate = ParseDate(row, "AdmissionDate", errors);
        var sectionName = Optional(row, "SectionName");
        var admissionNumber = Optional(row, "AdmissionNumber");
        var isOrphan = ParseBool(row, "IsOrphan", false, errors);
        var totalSiblings = ParseNullableInt(row, "TotalSiblings", errors);
        var discount = ParseNullableDecimal(row, "FeeDiscountPercent", errors);
        var dob = ParseNullableDate(row, "DateOfBirth", errors);

        if (errors.Count > 0) return null;
        if (!lookup.YearsByName.TryGetValue(yearName, out var yearId)) errors.Add($"Academic year '{yearName}' was not found. Create academic years in Master Data first.");
        if (!lookup.CampusesByCode.TryGetValue(campusCode, out var campusId)) errors.Add($"Campus code '{campusCode}' was not found. Create campuses in Master Data first.");
        if (!lookup.GradesByName.TryGetValue(gradeName, out var gradeId)) errors.Add($"Grade '{gradeName}' was not found. Create grade levels in Master Data first.");
        long? sectionId = null;
        // The section lookup is skipped when year, campus or grade already failed. Without a
        // section name the id stays null.
        if (!string.IsNullOrWhiteSpace(sectionName) && errors.Count == 0)
        {
            // The key format matches LoadLookupsAsync and is compared case-insensitively, for
            // example "MAIN|Grade 1|A".
            var key = $"{campusCode}|{gradeName}|{sectionName}";
            if (!lookup.SectionsByKey.TryGetValue(key, out var resolvedSectionId)) errors.Add($"Section '{sectionName}' was not found for campus '{campusCode}' and grade '{gradeName}'.");
            else sectionId = resolvedSectionId;
        }
        // Add returns false when the number is already in the set, whether it came from existing
        // students or an earlier row in this file. The number is added even if this row has other
        // errors.
        if (!string.IsNullOrWhiteSpace(admissionNumber) && !lookup.AdmissionNumbers.Add(admissionNumber)) errors.Add($"Admission number '{admissionNumber}' is duplicated in this file or already exists.");

        // A parent record exists only when its first name is given. Income parse errors are
        // recorded even when the parent ends up null.
        var father = BuildParent(Optional(row, "FatherFirstName"), Optional(row, "FatherLastName"), Optional(row, "FatherNationalId"), Optional(row, "FatherPhone"), Optional(row, "FatherOccupation"), Optional(row, "FatherProfession"), Optional(row, "FatherEducation"), ParseNullableDecimal(row, "FatherMonthlyIncome", errors));
        var mother = BuildParent(Optional(row, "MotherFirstName"), Optional(row, "MotherLastName"), Optional(row, "MotherNationalId"), Optional(row, "MotherPhone"), Optional(row, "MotherOccupation"), Optional(row, "MotherProfession"), Optional(row, "MotherEducation"), ParseNullableDecimal(row, "MotherMonthlyIncome", errors));
        if (errors.Count > 0) return null;

        // This runs only after every check passed, so yearId, campusId and gradeId hold resolved
        // ids and admissionDate is a parsed date.
        var request = new StudentOnboardingRequest(string.Empty, admissionNumber, firstName, Optional(row, "LastName"), Optional(row, "Email"), Optional(row, "PrimaryPhone"), admissionDate,
            campusId, gradeId, sectionId, Optional(row, "RollNumber"), yearId, null, "Guardian", true, dob, Optional(row, "Gender"), Optional(row, "NationalId"), Optional(row, "Religion"),
            Optional(row, "BloodGroup"), Optional(row, "Address"), isOrphan, Optional(row, "Caste"), Optional(row, "OtherSpecialCategory"), Optional(row, "IdentificationMark"),
            Optional(row, "PreviousSchool"), Optional(row, "PreviousBoardRollNumber"), Optional(row, "HealthNotes"), totalSiblings, discount, father, mother, null);
        // The lambda captures the finished request. CreateStudentOnboardingAsync is called only
        // when ImportAsync invokes it.
        return async token => await _students.CreateStudentOnboardingAsync(request, token).ConfigureAwait(false);
    }

    /// <summary>
    /// A blank first name yields null, and the parent's other fields are then dropped.
    /// </summary>
    private static StudentParentDetailsRequest? BuildParent(string? firstName, string? lastName, string? nationalId, string? phone, string? occupation, string? profession,
        string? education, decimal? monthlyIncome) => string.IsNullOrWhiteSpace(firstName)
        ? null
        : new StudentParentDetailsRequest(firstName, lastName, nationalId, phone, occupation, profession, education, monthlyIncome);

    /// <summary>
    /// Campuses, sections and existing students are scoped by userId and isSuperAdmin. Years and
    /// grades are not. Duplicate codes, names or section keys make ToDictionary throw.
    /// </summary>
    private async Task<LookupCache> LoadLookupsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var campuses = await _directory.GetCampusesAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        var years = await _directory.GetAcademicYearsAsync(cancellationToken).ConfigureAwait(false);
        var grades = await _directory.GetGradeLevelsAsync(cancellationToken).ConfigureAwait(false);
        var sections = await _directory.GetSectionsAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        var students = await _students.GetStudentsAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        var campusesByCode = campuses.ToDictionary(item => item.CampusCode, item => item.CampusId, StringComparer.OrdinalIgnoreCase);
        // Maps a campus id back to its code so each section key can be built from the codes users
        // type.
        var campusById = campuses.ToDictionary(item => item.CampusId, item => item.CampusCode);
        return new LookupCache
        {
            CampusesByCode = campusesByCode,
            YearsByName = years.ToDictionary(item => item.YearName, item => item.AcademicYearId, StringComparer.OrdinalIgnoreCase),
            GradesByName = grades.ToDictionary(item => item.GradeName, item => item.GradeLevelId, StringComparer.OrdinalIgnoreCase),
            SectionsByKey = sections.Where(item => campusById.ContainsKey(item.CampusId)).ToDictionary(item => $"{campusById[item.CampusId]}|{item.GradeName}|{item.SectionName}", item => item.SectionId, StringComparer.OrdinalIgnoreCase),
            AdmissionNumbers = students.Select(item => item.AdmissionNumber).Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value!).ToHashSet(StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Holds case-insensitive lookups from typed names or codes to ids. LoadLookupsAsync replaces
    /// the empty defaults.
    /// </summary>
    private sealed class LookupCache
    {
        public Dictionary<string, long> CampusesByCode { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, long> YearsByName { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, long> GradesByName { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, long> SectionsByKey { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> AdmissionNumbers { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Failure result with zero imported, used before any row is validated.
    /// </summary>
    private static StudentRegistrationExcelImportResponse Fail(int total, int failed, string message)
        => new(false, total, 0, failed, message);

    /// <summary>
    /// Reads only the first sheet, with its first row as the header. Blank headers and Remarks are
    /// dropped, so a rejected file can be uploaded again unchanged. Any missing required column
    /// throws. Extra headed columns are kept in each row dictionary but never read.
    /// </summary>
    private static List<Dictionary<string, string>> ReadDataRows(Stream stream, IReadOnlyList<string> expectedColumns)
    {
        using var document = SpreadsheetDocument.Open(stream, false);
        var workbook = document.WorkbookPart ?? throw new InvalidOperationException("Workbook part is missing.");
        var sheet = workbook.Workbook.Sheets?.Elements<Sheet>().FirstOrDefault()
            ?? throw new InvalidOperationException("The workbook has no worksheet.");
        var worksheetPart = (WorksheetPart)workbook.GetPartById(sheet.Id!);
        var rowsInFile = (worksheetPart.Worksheet.GetFirstChild<SheetData>() ?? throw new InvalidOperationException("Worksheet data is missing."))
            .Elements<Row>().ToArray();
        if (rowsInFile.Length == 0)
        {
            throw new InvalidOperationException("The worksheet is empty.");
        }

        var shared = workbook.SharedStringTablePart?.SharedStringTable;
        var headerCells = rowsInFile[0].Elements<Cell>().ToArray();
        // Index is the cell's position within the header row. Data cells are matched to it through
        // the column index taken from their own reference.
        var headers = headerCells
            .Select((cell, index) => (Index: index, Value: GetCellText(cell, shared).Trim()))
            .Where(item => !string.IsNullOrWhiteSpace(item.Value))
            .Where(item => !item.Value.Equals("Remarks", StringComparison.OrdinalIgnoreCase))
            .ToArray();
        foreach (var column in expectedColumns)
        {
            if (!headers.Any(header => header.Value.Equals(column, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"Required column '{column}' is missing. Download the official template.");
            }
        }
        var data = new List<Dictionary<string, string>>();
        for (var rowIndex = 1; rowIndex < rowsInFile.Length; rowIndex++)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A cell without a reference maps to index 0. Two cells with the same index make
            // ToDictionary throw.
            var cellsByIndex = rowsInFile[rowIndex].Elements<Cell>().ToDictionary(cell => GetColumnIndex(cell.CellReference?.Value), cell => cell);
            var hasValue = false;
            foreach (var header in headers)
            {
                // A header with no cell in this row reads as an empty string.
                cellsByIndex.TryGetValue(header.Index, out var cell);
                var value = GetCellText(cell, shared).Trim();
                values[header.Value] = value;
                hasValue |= !string.IsNullOrWhiteSpace(value);
            }

            if (hasValue) data.Add(values);
        }

        return data;
    }

    /// <summary>
    /// Rows are rewritten in Columns order whatever the uploaded layout was, each followed by its
    /// remark. Data starts at row 2. Blank rows dropped on read are absent, so row numbers can
    /// differ from the upload.
    /// </summary>
    private static byte[] BuildRejectedWorkbook(IReadOnlyList<Dictionary<string, string>> rows, IReadOnlyList<string> remarks)
    {
        using var stream = new MemoryStream();
        using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook, true))
        {
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            workbookPart.Workbook.AppendChild(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Students" }));
            var header = Columns.Concat(["Remarks"]).ToArray();
            sheetData.AppendChild(CreateRow(1, header.Select((column, index) => (index + 1, column))));
            for (var index = 0; index < rows.Count; index++)
            {
                var values = Columns.Select((column, columnIndex) => (columnIndex + 1, rows[index].GetValueOrDefault(column, string.Empty)))
                    .Append((Columns.Length + 1, remarks[index]));
                sheetData.AppendChild(CreateRow((uint)(index + 2), values));
            }

            workbookPart.Workbook.Save();
        }

        return stream.ToArray();
    }

    /// <summary>
    /// The column argument is 1-based. Every value is written as an inline string, so numbers and
    /// dates come out as text, and a null value becomes empty.
    /// </summary>
    private static Row CreateRow(uint rowIndex, IEnumerable<(int Column, string Value)> values)
    {
        var row = new Row { RowIndex = rowIndex };
        foreach (var (column, value) in values)
        {
            row.AppendChild(new Cell
            {
                CellReference = $"{GetColumnName(column)}{rowIndex}",
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new DocumentFormat.OpenXml.Spreadsheet.Text(value ?? string.Empty))
            });
        }

        return row;
    }

    /// <summary>
    /// A shared-string cell stores an index into the shared string table, which is resolved here.
    /// Other cells give their inline text or else the raw value, such as a number or a date serial.
    /// </summary>
    private static string GetCellText(Cell? cell, SharedStringTable? shared)
    {
        if (cell is null) return string.Empty;
        var raw = cell.CellValue?.InnerText ?? string.Empty;
        if (cell.DataType?.Value == CellValues.SharedString && int.TryParse(raw, out var index) && shared is not null)
        {
            return shared.ElementAt(index).InnerText;
        }
        return cell.InlineString?.Text?.Text ?? raw;
    }

    /// <summary>
    /// Reads the leading letters as a base-26 number and returns it 0-based. For example, "AB12"
    /// gives "AB", 1*26+2 = 28, so 27. A blank reference gives 0.
    /// </summary>
    private static int GetColumnIndex(string? reference)
    {
        if (string.IsNullOrWhiteSpace(reference)) return 0;
        var letters = new string(reference.TakeWhile(char.IsLetter).ToArray());
        var value = 0;
        foreach (var letter in letters)
        {
            value = value * 26 + (char.ToUpperInvariant(letter) - 'A' + 1);
        }
        return Math.Max(0, value - 1);
    }

    /// <summary>
    /// Turns a 1-based number into letters, subtracting 1 before each digit so there is no zero
    /// digit. For example, 28 becomes 27, giving 'B', then 27/26 = 1, which becomes 0 and gives
    /// 'A', for "AB". Zero or below gives an empty string.
    /// </summary>
    private static string GetColumnName(int index)
    {
        var value = new StringBuilder();
        for (; index > 0; index /= 26)
        {
            index--;
            value.Insert(0, (char)('A' + index % 26));
        }
        return value.ToString();
    }

    /// <summary>
    /// Records an error when the value is blank and returns "" instead of null, so callers always
    /// receive a string.
    /// </summary>
    private static string Required(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) errors.Add($"{column} is required.");
        return value ?? string.Empty;
    }

    /// <summary>
    /// Treats a missing or whitespace-only cell as null and trims the rest.
    /// </summary>
    private static string? Optional(IReadOnlyDictionary<string, string> row, string column) =>
        row.TryGetValue(column, out var value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

    /// <summary>
    /// bool.TryParse accepts "true"/"false" in any case. After it, 1/Y/YES and 0/N/NO are accepted
    /// too. Anything else records an error and returns the fallback.
    /// </summary>
    private static bool ParseBool(IReadOnlyDictionary<string, string> row, string column, bool fallback, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        if (bool.TryParse(value, out var parsed)) return parsed;
        var normalized = value.ToUpperInvariant();
        if (normalized is "1" or "Y" or "YES" or "TRUE") return true;
        if (normalized is "0" or "N" or "NO" or "FALSE") return false;
        errors.Add($"{column} must be TRUE/FALSE.");
        return fallback;
    }

    /// <summary>
    /// Uses the invariant culture with integer style, so "1.0" or "1,000" is rejected.
    /// </summary>
    private static int? ParseNullableInt(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)) return parsed;
        errors.Add($"{column} must be a whole number.");
        return null;
    }

    /// <summary>
    /// Number style with the invariant culture accepts decimals and thousands separators, so
    /// "1,250.50" parses to 1250.50.
    /// </summary>
    private static decimal? ParseNullableDecimal(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed)) return parsed;
        errors.Add($"{column} must be a number.");
        return null;
    }

    /// <summary>
    /// A blank value records a required error. Text dates parse with the invariant culture.
    /// Otherwise a number is read as an OLE Automation date serial, which Excel date cells store:
    /// 45383 becomes 2024-04-01. Anything else records an error. Failures return default, which
    /// BuildAction never uses because errors stop it.
    /// </summary>
    private static DateOnly ParseDate(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) { errors.Add($"{column} is required."); return default; }
        if (DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)) return parsed;
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial)) return DateOnly.FromDateTime(DateTime.FromOADate(serial));
        errors.Add($"{column} must be a date (yyyy-MM-dd).");
        return default;
    }

    /// <summary>
    /// Parses the same way as ParseDate, but a blank value returns null without an error.
    /// </summary>
    private static DateOnly? ParseNullableDate(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)) return parsed;
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial)) return DateOnly.FromDateTime(DateTime.FromOADate(serial));
        errors.Add($"{column} must be a date (yyyy-MM-dd).");
        return null;
    }
}
