/*
 * Produces downloadable .xlsx templates for master-data entities and imports filled-in copies of
 * them all-or-nothing. An import reads the first sheet into header-keyed rows and loads the
 * existing records once into a LookupCache. It then turns each row into a deferred create call
 * while collecting that row's validation messages. The cache is shared across all rows of one
 * import, and each accepted row adds its key to it, so a later duplicate in the same file is
 * caught. If any row has a message, nothing is created and a rejected workbook with a Remarks
 * column is returned; otherwise the create calls run in file order.
 */
using System.Globalization;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using BelbeTro.AdminSettings.Contracts;

namespace BelbeTro.AdminSettings.Application;

public sealed class MasterDataExcelImportService(IAdminSettingsService adminSettings) : IMasterDataExcelImportService
{
    /// <summary>
    /// Each entry's Columns array is both the list of headers an upload must contain and the column
    /// order of the template and rejected file. Sample is a parallel array of the same length that
    /// fills row 2 of the template. Keys are matched ignoring case, so "Campus" finds the campus
    /// entry.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, EntityDefinition> Definitions = new Dictionary<string, EntityDefinition>(StringComparer.OrdinalIgnoreCase)
    {
        ["campus"] = new("campus", "Campus", ["CampusCode", "CampusName", "City", "Country", "IsActive"], ["MAIN", "Main Campus", "Sahiwal", "Pakistan", "TRUE"]),
        ["academic-year"] = new("academic-year", "Academic Year", ["YearName", "StartDate", "EndDate", "IsCurrent"], ["2026-2027", "2026-04-01", "2027-03-31", "TRUE"]),
        ["grade-level"] = new("grade-level", "Grade Level", ["GradeName", "SortOrder", "IsActive"], ["Grade 1", "1", "TRUE"]),
        ["section"] = new("section", "Section", ["CampusCode", "GradeName", "SectionName", "Capacity", "IsActive"], ["MAIN", "Grade 1", "A", "40", "TRUE"]),
        ["subject"] = new("subject", "Subject", ["SubjectCode", "SubjectName", "DefaultMaxMarks", "IsPractical", "IsActive"], ["ENG", "English", "100", "FALSE", "TRUE"]),
        ["staff-designation"] = new("staff-designation", "Staff Designation", ["DesignationName", "StaffCategory", "IsTeachingStaff"], ["Teacher", "Academic", "TRUE"]),
        ["staff"] = new("staff", "Staff", ["StaffCode", "FirstName", "LastName", "Email", "Phone", "CampusCode", "DesignationName", "JoinDate", "EmploymentStatus", "SalaryMode", "BaseSalary", "IsActive"], ["TCH-001", "Ali", "Khan", "ali.khan@example.com", "+923001234567", "MAIN", "Teacher", "2026-01-01", "Active", "Monthly", "50000", "TRUE"]),
        ["category"] = new("category", "Category", ["CategoryName", "ParentCategoryName", "IsActive"], ["Stationery", "", "TRUE"]),
        ["supplier"] = new("supplier", "Supplier", ["SupplierName", "ContactPerson", "Phone", "Email", "Address", "IsActive"], ["ABC Supplies", "Imran", "+923009998887", "orders@abc.example", "Sahiwal", "TRUE"]),
        ["warehouse"] = new("warehouse", "Warehouse", ["CampusCode", "WarehouseName", "Location", "IsActive"], ["MAIN", "Main Store", "Ground Floor", "TRUE"])
    };

    private readonly IAdminSettingsService adminSettings = adminSettings;

    /// <summary>
    /// Throws InvalidOperationException through RequireDefinition for an unknown key. Otherwise it
    /// returns a one-sheet workbook named "Data" with the headers in row 1 and the sample values in
    /// row 2.
    /// </summary>
    public MasterDataExcelTemplateResponse CreateTemplate(string entityKey)
    {
        var definition = RequireDefinition(entityKey);
        using var stream = new MemoryStream();
        // The package is written into the MemoryStream when the SpreadsheetDocument is disposed at
        // the end of this block, which is why stream.ToArray is called only after the block
        // closes.
        using (var spreadsheet = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook, true))
        {
            var workbookPart = spreadsheet.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            workbookPart.Workbook.AppendChild(new Sheets(new Sheet
            {
                Id = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = "Data"
            }));

            // Header cells take 1-based column numbers followed by one extra Remarks column. For
            // campus, that is five headers in A to E and Remarks in F.
            sheetData.AppendChild(CreateRow(1, definition.Columns.Select(static (column, index) => ((int)index + 1, column)).Concat([(definition.Columns.Length + 1, "Remarks")])));
            // The sample row puts an instruction text in the Remarks column, at the same position
            // as the header.
            sheetData.AppendChild(CreateRow(2, definition.Sample.Select(static (value, index) => ((int)index + 1, value)).Append((definition.Columns.Length + 1, "Leave blank. Filled only in rejected files."))));

            workbookPart.Workbook.Save();
        }

        return new MasterDataExcelTemplateResponse(definition.Key, definition.Key + "-import-template.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", stream.ToArray());
    }

    /// <summary>
    /// Problems with the file or its rows come back as a failed response rather than an exception.
    /// An unknown entityKey still throws, and so can the lookup loading and the create calls.
    /// </summary>
    public async Task<MasterDataExcelImportResponse> ImportAsync(string entityKey, Stream uploadStream, string fileName, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var definition = RequireDefinition(entityKey);
        // Only the extension is checked here; the content is checked when the package is opened in
        // ReadDataRows.
        if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            return Fail(definition, 0, 0, "Upload an .xlsx Excel file using the downloaded format.");
        }

        // The upload is copied into a seekable MemoryStream for the package reader. The copy
        // leaves Position at the end, so it must be rewound to 0 before reading.
        await using var stream = new MemoryStream();
        await uploadStream.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
        stream.Position = 0;
        List<Dictionary<string, string>> rows;
        // Any exception from reading, including a missing required column, becomes a failed
        // response carrying the exception's message.
        try
        {
            rows = ReadDataRows(stream, definition.Columns);
        }
        catch (Exception ex)
        {
            return Fail(definition, 0, 0, "The Excel file could not be read: " + ex.Message);
        }

        // Rows whose cells are all blank are already dropped by ReadDataRows, so a file with only
        // a header row ends up here.
        if (rows.Count == 0)
        {
            return Fail(definition, 0, 0, "The Excel file has no data rows under the required header.");
        }

        // remarks[i] belongs to rows[i]. An empty string means the row passed, and the rejected
        // workbook relies on this alignment.
        var remarks = new string[rows.Count];
        var actions = new List<Func<CancellationToken, Task>>();
        // The lookups are loaded once, before the loop. Builders add each accepted key to this
        // cache, so the second of two rows with code "MAIN" is told the code already exists.
        var lookup = await LoadLookupsAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        for (var index = 0; index < rows.Count; index++)
        {
            var row = rows[index];
            var errors = new List<string>();
            try
            {
                // Despite its name, the builder runs synchronously. It returns a delegate that
                // performs the create later, and nothing is written while validating.
                var action = BuildActionAsync(definition.Key, row, lookup, userId, errors);
                // Builders return null whenever they added an error, so only fully valid rows
                // contribute an action.
                if (errors.Count == 0 && action is not null)
                {
                    actions.Add(action);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown while building a row is recorded as that row's remark
                // instead of ending the import. An example is DateTime.FromOADate rejecting an
                // out-of-range serial.
                errors.Add(ex.Message);
            }

            // Repeated messages that differ only in case are merged, and the rest are joined with
            // "; ".
            remarks[index] = errors.Count == 0 ? string.Empty : string.Join("; ", errors.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        var failed = remarks.Count(static value => !string.IsNullOrWhiteSpace(value));
        // A single failing row stops the import for every row. The rejected file holds all rows,
        // with blank Remarks for those that passed.
        if (failed > 0)
        {
            var rejected = BuildRejectedWorkbook(definition, rows, remarks);
            return new MasterDataExcelImportResponse(false, definition.Key, rows.Count, 0, failed, $"{failed} of {rows.Count} row(s) failed validation. No data was imported. Download the rejected file, fix the Remarks, and try again.", definition.Key + "-import-rejected.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", rejected);
        }

        // Calls run one at a time in file order. If one throws, the exception leaves ImportAsync
        // after earlier rows' creates have already been made, and nothing here reverses them.
        foreach (var action in actions)
        {
            await action(cancellationToken).ConfigureAwait(false);
        }
        // The imported count equals the number of actions. That matches rows.Count here, because
        // every row reached this point without a remark.
        return new MasterDataExcelImportResponse(true, definition.Key, rows.Count, actions.Count, 0, $"{actions.Count} {definition.Title.ToLowerInvariant()} record(s) imported successfully.", null, null, null);
    }

    /// <summary>
    /// The key arriving here is always definition.Key, which is lowercase. The Unsupported arm is
    /// only reached if Definitions gains an entry with no matching arm.
    /// </summary>
    private Func<CancellationToken, Task>? BuildActionAsync(string entityKey, IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
        => entityKey.ToLowerInvariant() switch
        {
            "campus" => BuildCampusAction(row, lookup, userId, errors),
            "academic-year" => BuildYearAction(row, lookup, userId, errors),
            "grade-level" => BuildGradeAction(row, lookup, userId, errors),
            "section" => BuildSectionAction(row, lookup, userId, errors),
            "subject" => BuildSubjectAction(row, lookup, userId, errors),
            "staff-designation" => BuildDesignationAction(row, lookup, userId, errors),
            "staff" => BuildStaffAction(row, lookup, userId, errors),
            "category" => BuildCategoryAction(row, lookup, userId, errors),
            "supplier" => BuildSupplierAction(row, lookup, userId, errors),
            "warehouse" => BuildWarehouseAction(row, lookup, userId, errors),
            _ => Unsupported(entityKey, errors)
        };

    /// <summary>
    /// Every builder follows the same two phases. First it parses each field, collecting all format
    /// errors, and returns early so that lookups never see blank values. Then it checks references
    /// and duplicates, records the new key in the cache, and captures an immutable request in the
    /// returned closure.
    /// </summary>
    private Func<CancellationToken, Task>? BuildCampusAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var campusCode = Required(row, "CampusCode", errors);
        var campusName = Required(row, "CampusName", errors);
        var isActive = ParseBool(row, "IsActive", true, errors);
        if (errors.Count > 0) return null;
        // A new code goes into CampusCodes only, not CampusesByCode. So within one import, a
        // campus from this file is a duplicate target but not a resolvable reference.
        if (lookup.CampusCodes.Contains(campusCode))
        {
            errors.Add("Campus code '" + campusCode + "' already exists.");
            return null;
        }

        lookup.CampusCodes.Add(campusCode);
        var request = new CreateCampusRequest(campusCode, campusName, Optional(row, "City"), Optional(row, "Country"), isActive);
        return async token => await adminSettings.CreateCampusAsync(request, userId, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildYearAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var yearName = Required(row, "YearName", errors);
        // Both dates are required, and each blank or unparsable one adds its own message before
        // the early return.
        var startDate = ParseDate(row, "StartDate", errors);
        var endDate = ParseDate(row, "EndDate", errors);
        var isCurrent = ParseBool(row, "IsCurrent", false, errors);
        if (errors.Count > 0) return null;
        // The start date must be strictly earlier, so equal dates are rejected. The sample
        // 2026-04-01 to 2027-03-31 passes.
        if (startDate >= endDate) errors.Add("StartDate must be earlier than EndDate.");
        if (lookup.YearNames.Contains(yearName)) errors.Add("Academic year '" + yearName + "' already exists.");
        if (errors.Count > 0) return null;

        lookup.YearNames.Add(yearName);
        var request = new CreateAcademicYearRequest(yearName, startDate, endDate, isCurrent);
        return async token => await adminSettings.CreateAcademicYearAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildGradeAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var gradeName = Required(row, "GradeName", errors);
        // A blank SortOrder becomes 1, and a non-integer such as "1.5" adds an error.
        var sortOrder = ParseInt(row, "SortOrder", 1, errors);
        var isActive = ParseBool(row, "IsActive", true, errors);
        if (errors.Count > 0) return null;
        if (lookup.GradeNames.Contains(gradeName)) errors.Add("Grade '" + gradeName + "' already exists.");
        if (errors.Count > 0) return null;

        lookup.GradeNames.Add(gradeName);
        var request = new CreateGradeLevelRequest(gradeName, sortOrder, isActive);
        return async token => await adminSettings.CreateGradeLevelAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildSectionAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var campusCode = Required(row, "CampusCode", errors);
        var gradeName = Required(row, "GradeName", errors);
        var sectionName = Required(row, "SectionName", errors);
        // A blank Capacity is passed on as null rather than a default number.
        var capacity = ParseNullableInt(row, "Capacity", errors);
        var isActive = ParseBool(row, "IsActive", true, errors);
        if (errors.Count > 0) return null;
        // Both references are checked even when the first fails, so a row can report a missing
        // campus and a missing grade together.
        if (!lookup.CampusesByCode.TryGetValue(campusCode, out var campusId)) errors.Add("Campus code '" + campusCode + "' was not found. Create campuses first.");
        if (!lookup.GradesByName.TryGetValue(gradeName, out var gradeLevelId)) errors.Add("Grade '" + gradeName + "' was not found. Create grade levels first.");
        // The duplicate key joins campus code, grade name and section name and is compared
        // ignoring case. The sample row gives "MAIN|Grade 1|A", the same form LoadLookupsAsync
        // builds for existing sections.
        var key = $"{campusCode}|{gradeName}|{sectionName}";
        if (lookup.SectionKeys.Contains(key)) errors.Add("Section '" + sectionName + "' already exists for that campus and grade.");
        if (errors.Count > 0) return null;

        lookup.SectionKeys.Add(key);
        var request = new CreateSectionRequest(campusId, gradeLevelId, sectionName, capacity, isActive, null);
        return async token => await adminSettings.CreateSectionAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildSubjectAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var subjectCode = Required(row, "SubjectCode", errors);
        var subjectName = Required(row, "SubjectName", errors);
        // A blank DefaultMaxMarks becomes 100. Values are parsed with the invariant culture, so
        // "75.5" is accepted.
        var defaultMaxMarks = ParseDecimal(row, "DefaultMaxMarks", 100m, errors);
        var isPractical = ParseBool(row, "IsPractical", false, errors);
        var isActive = ParseBool(row, "IsActive", true, errors);
        if (errors.Count > 0) return null;
        if (lookup.SubjectCodes.Contains(subjectCode)) errors.Add("Subject code '" + subjectCode + "' already exists.");
        if (errors.Count > 0) return null;

        lookup.SubjectCodes.Add(subjectCode);
        var request = new CreateSubjectRequest(subjectCode, subjectName, defaultMaxMarks, isPractical, isActive);
        return async token => await adminSettings.CreateSubjectAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildDesignationAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var designationName = Required(row, "DesignationName", errors);
        var staffCategory = Required(row, "StaffCategory", errors);
        var isTeachingStaff = ParseBool(row, "IsTeachingStaff", true, errors);
        if (errors.Count > 0) return null;
        // The name check uses DesignationsByName, and there is no separate name set for
        // designations.
        if (lookup.DesignationsByName.ContainsKey(designationName)) errors.Add("Designation '" + designationName + "' already exists.");
        if (errors.Count > 0) return null;

        // A designation added from this file is stored with id 0. That catches later duplicates,
        // but BuildStaffAction treats ids of 0 or less as not found.
        lookup.DesignationsByName[designationName] = 0;
        var request = new CreateStaffDesignationRequest(designationName, staffCategory, isTeachingStaff);
        return async token => await adminSettings.CreateStaffDesignationAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildStaffAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var staffCode = Required(row, "StaffCode", errors);
        var firstName = Required(row, "FirstName", errors);
        var campusCode = Required(row, "CampusCode", errors);
        var designationName = Required(row, "DesignationName", errors);
        // Blank EmploymentStatus and SalaryMode fall back to "Active" and "Monthly"; any other
        // text is passed on unchanged.
        var employmentStatus = Optional(row, "EmploymentStatus") ?? "Active";
        var salaryMode = Optional(row, "SalaryMode") ?? "Monthly";
        // A blank BaseSalary becomes 0. NumberStyles.Number accepts "50,000" as 50000.
        var baseSalary = ParseDecimal(row, "BaseSalary", 0m, errors);
        var isActive = ParseBool(row, "IsActive", true, errors);
        // JoinDate is optional, and a blank cell yields null instead of an error.
        var joinDate = ParseNullableDate(row, "JoinDate", errors);
        if (errors.Count > 0) return null;
        if (!lookup.CampusesByCode.TryGetValue(campusCode, out var campusId)) errors.Add("Campus code '" + campusCode + "' was not found.");
        // A name mapped to a non-positive id counts as missing, which excludes the 0 placeholders
        // written by BuildDesignationAction.
        if (!lookup.DesignationsByName.TryGetValue(designationName, out var designationId) || designationId <= 0) errors.Add("Designation '" + designationName + "' was not found. Create designations first.");
        if (lookup.StaffCodes.Contains(staffCode)) errors.Add("Staff code '" + staffCode + "' already exists.");
        if (errors.Count > 0) return null;

        lookup.StaffCodes.Add(staffCode);
        var request = new CreateStaffRequest(staffCode, campusId, designationId, firstName, Optional(row, "LastName"), Optional(row, "Email"), Optional(row, "Phone"), joinDate, employmentStatus, salaryMode, baseSalary, null, isActive, null, null);
        return async token => await adminSettings.CreateStaffAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildCategoryAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var categoryName = Required(row, "CategoryName", errors);
        var parentCategoryName = Optional(row, "ParentCategoryName");
        var isActive = ParseBool(row, "IsActive", true, errors);
        // This stays null for a top-level category and is set only when a parent name resolves to
        // a positive id.
        long? parentCategoryId = null;
        if (errors.Count > 0) return null;
        if (!string.IsNullOrWhiteSpace(parentCategoryName))
        {
            // Categories added from this file are stored with id 0, so naming one of them as a
            // parent is reported as not found. A parent has to be in the lookups loaded before the
            // import started.
            if (!lookup.CategoriesByName.TryGetValue(parentCategoryName, out var parentId) || parentId <= 0)
            {
                errors.Add("Parent category '" + parentCategoryName + "' was not found.");
            }
            else
            {
                parentCategoryId = parentId;
            }
        }

        if (lookup.CategoriesByName.ContainsKey(categoryName)) errors.Add("Category '" + categoryName + "' already exists.");
        if (errors.Count > 0) return null;

        // The 0 placeholder only supports the duplicate check for later rows.
        lookup.CategoriesByName[categoryName] = 0;
        var request = new CreateCategoryRequest(categoryName, parentCategoryId, isActive);
        return async token => await adminSettings.CreateCategoryAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildSupplierAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var supplierName = Required(row, "SupplierName", errors);
        var isActive = ParseBool(row, "IsActive", true, errors);
        if (errors.Count > 0) return null;
        // Supplier names are unique ignoring case, so "abc supplies" clashes with "ABC Supplies".
        if (lookup.SupplierNames.Contains(supplierName)) errors.Add("Supplier '" + supplierName + "' already exists.");
        if (errors.Count > 0) return null;

        lookup.SupplierNames.Add(supplierName);
        var request = new CreateSupplierRequest(supplierName, Optional(row, "ContactPerson"), Optional(row, "Phone"), Optional(row, "Email"), Optional(row, "Address"), isActive);
        return async token => await adminSettings.CreateSupplierAsync(request, token).ConfigureAwait(false);
    }

    private Func<CancellationToken, Task>? BuildWarehouseAction(IReadOnlyDictionary<string, string> row, LookupCache lookup, long userId, List<string> errors)
    {
        var campusCode = Required(row, "CampusCode", errors);
        var warehouseName = Required(row, "WarehouseName", errors);
        var isActive = ParseBool(row, "IsActive", true, errors);
        if (errors.Count > 0) return null;
        if (!lookup.CampusesByCode.TryGetValue(campusCode, out var campusId)) errors.Add("Campus code '" + campusCode + "' was not found.");
        // The key has the same campus|warehouse shape as the one LoadLookupsAsync builds, for
        // example "MAIN|Main Store". The same warehouse name may therefore repeat under different
        // campuses.
        var key = campusCode + "|" + warehouseName;
        if (lookup.WarehouseKeys.Contains(key)) errors.Add("Warehouse '" + warehouseName + "' already exists for that campus.");
        if (errors.Count > 0) return null;

        lookup.WarehouseKeys.Add(key);
        var request = new CreateWarehouseRequest(campusId, warehouseName, Optional(row, "Location"), isActive);
        return async token => await adminSettings.CreateWarehouseAsync(request, token).ConfigureAwait(false);
    }

    private static Func<CancellationToken, Task>? Unsupported(string entityKey, List<string> errors)
    {
        errors.Add("Unsupported entity '" + entityKey + "'.");
        return null;
    }

    /// <summary>
    /// Ten reads run one after another. Campuses, sections, staff and warehouses are fetched with
    /// userId and isSuperAdmin, while the other six lists are not. ToDictionary throws if two
    /// existing records share a code or name ignoring case, and ImportAsync does not catch
    /// exceptions from this call.
    /// </summary>
    private async Task<LookupCache> LoadLookupsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var campuses = await adminSettings.GetCampusesAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        var years = await adminSettings.GetAcademicYearsAsync(cancellationToken).ConfigureAwait(false);
        var grades = await adminSettings.GetGradeLevelsAsync(cancellationToken).ConfigureAwait(false);
        var sections = await adminSettings.GetSectionsAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        var subjects = await adminSettings.GetSubjectsAsync(cancellationToken).ConfigureAwait(false);
        var designations = await adminSettings.GetStaffDesignationsAsync(cancellationToken).ConfigureAwait(false);
        var staff = await adminSettings.GetStaffMembersAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        var categories = await adminSettings.GetCategoriesAsync(cancellationToken).ConfigureAwait(false);
        var suppliers = await adminSettings.GetSuppliersAsync(cancellationToken).ConfigureAwait(false);
        var warehouses = await adminSettings.GetWarehousesAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);

        return new LookupCache
        {
            CampusesByCode = campuses.ToDictionary(static item => item.CampusCode, static item => item.CampusId, StringComparer.OrdinalIgnoreCase),
            CampusCodes = campuses.Select(static item => item.CampusCode).ToHashSet(StringComparer.OrdinalIgnoreCase),
            YearNames = years.Select(static item => item.YearName).ToHashSet(StringComparer.OrdinalIgnoreCase),
            GradesByName = grades.ToDictionary(static item => item.GradeName, static item => item.GradeLevelId, StringComparer.OrdinalIgnoreCase),
            GradeNames = grades.Select(static item => item.GradeName).ToHashSet(StringComparer.OrdinalIgnoreCase),
            SectionKeys = sections.Select(item => campuses.FirstOrDefault(c => c.CampusId == item.CampusId) is { } campus ? $"{campus.CampusCode}|{item.GradeName}|{item.SectionName}" : string.Empty).Where(static value => !string.IsNullOrWhiteSpace(value)).ToHashSet(StringComparer.OrdinalIgnoreCase),
            SubjectCodes = subjects.Select(static item => item.SubjectCode).ToHashSet(StringComparer.OrdinalIgnoreCase),
            DesignationsByName = designations.ToDictionary(static item => item.DesignationName, static item => item.DesignationId, StringComparer.OrdinalIgnoreCase),
            StaffCodes = staff.Select(static item => item.StaffCode).ToHashSet(StringComparer.OrdinalIgnoreCase),
            CategoriesByName = categories.ToDictionary(static item => item.CategoryName, static item => item.CategoryId, StringComparer.OrdinalIgnoreCase),
            SupplierNames = suppliers.Select(static item => item.SupplierName).ToHashSet(StringComparer.OrdinalIgnoreCase),
            WarehouseKeys = warehouses.Select(item => campuses.FirstOrDefault(c => c.CampusId == item.CampusId) is { } campus ? campus.CampusCode + "|" + item.WarehouseName : string.Empty).Where(static value => !string.IsNullOrWhiteSpace(value)).ToHashSet(StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// The lookup ignores case and returns the stored definition, so callers continue with its
    /// lowercase Key.
    /// </summary>
    private static EntityDefinition RequireDefinition(string entityKey)
        => Definitions.TryGetValue(entityKey, out var definition)
            ? definition
            : throw new InvalidOperationException($"Excel import is not configured for '{entityKey}'.");

    /// <summary>
    /// Failures carry no file. The three trailing nulls are the file name, content type and bytes
    /// that the rejected-workbook response fills in.
    /// </summary>
    private static MasterDataExcelImportResponse Fail(EntityDefinition definition, int total, int failed, string message)
        => new(false, definition.Key, total, 0, failed, message, null, null, null);

    /// <summary>
    /// Only the first sheet in workbook order is read, and its first Row element serves as the
    /// header. Each data row becomes a dictionary keyed by header text ignoring case, holding
    /// trimmed values; header columns missing from a row become empty strings.
    /// </summary>
    private static List<Dictionary<string, string>> ReadDataRows(Stream stream, IReadOnlyList<string> expectedColumns)
    {
        using var spreadsheet = SpreadsheetDocument.Open(stream, false);
        var workbookPart = spreadsheet.WorkbookPart ?? throw new InvalidOperationException("Workbook part is missing.");
        var sheet = workbookPart.Workbook.Sheets?.Elements<Sheet>().FirstOrDefault() ?? throw new InvalidOperationException("The workbook has no worksheet.");
        // The sheet's relationship id leads to its worksheet part; the order of sheet names plays
        // no part in this.
        var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id!);
        var sheetRows = (worksheetPart.Worksheet!.GetFirstChild<SheetData>() ?? throw new InvalidOperationException("Worksheet data is missing.")).Elements<Row>().ToArray();
        if (sheetRows.Length == 0)
        {
            throw new InvalidOperationException("The worksheet is empty.");
        }

        var shared = workbookPart.SharedStringTablePart?.SharedStringTable;
        // The header is recorded as (0-based column taken from the cell reference, text). Blank headers and
        // "Remarks" are dropped, so a rejected file can be uploaded again as it is.
        var headers = sheetRows[0].Elements<Cell>().Select(cell => (index: GetColumnIndex(cell.CellReference?.Value), Value: GetCellText(cell, shared).Trim())).Where(static item => !string.IsNullOrWhiteSpace(item.Value) && !item.Value.Equals("Remarks", StringComparison.OrdinalIgnoreCase)).ToArray();
        // Headers are matched ignoring case and in any order. Extra columns are read into the row
        // dictionaries too but are never looked up by the builders.
        foreach (var column in expectedColumns)
        {
            if (!headers.Any(header => header.Value.Equals(column, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"Required column '{column}' is missing. Download the official template.");
            }
        }

        var rows = new List<Dictionary<string, string>>();
        // Data rows start at the element after the header, whatever row numbers they carry in the
        // file.
        for (var rowIndex = 1; rowIndex < sheetRows.Length; rowIndex++)
        {
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Cells are keyed by their column position, so a sparse row whose cells skip columns
            // still lines up with the headers. Two cells that map to the same position, such as
            // two without a reference (both 0), make ToDictionary throw, and ImportAsync turns
            // that into a read failure.
            var cells = sheetRows[rowIndex].Elements<Cell>().ToDictionary(cell => GetColumnIndex(cell.CellReference?.Value), static cell => cell);
            var hasValue = false;
            foreach (var header in headers)
            {
                cells.TryGetValue(header.index, out var cell);
                var value = GetCellText(cell, shared).Trim();
                row[header.Value] = value;
                hasValue |= !string.IsNullOrWhiteSpace(value);
            }

            // Rows that are entirely blank are skipped, so trailing formatted but empty rows do
            // not count as data.
            if (hasValue)
            {
                rows.Add(row);
            }
        }

        return rows;
    }

    /// <summary>
    /// The output columns follow definition.Columns order rather than the uploaded order, and
    /// Remarks is last. Extra uploaded columns are not copied. Data starts at row 2, with rows[i]
    /// written to row i + 2.
    /// </summary>
    private static byte[] BuildRejectedWorkbook(EntityDefinition definition, IReadOnlyList<Dictionary<string, string>> rows, IReadOnlyList<string> remarks)
    {
        using var stream = new MemoryStream();
        using (var spreadsheet = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook, true))
        {
            var workbookPart = spreadsheet.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            workbookPart.Workbook.AppendChild(new Sheets(new Sheet
            {
                Id = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = "Data"
            }));

            var columns = definition.Columns.Concat(["Remarks"]).ToArray();
            sheetData.AppendChild(CreateRow(1, columns.Select(static (column, index) => ((int)index + 1, column))));
            for (var index = 0; index < rows.Count; index++)
            {
                // GetValueOrDefault goes through the row's case-insensitive dictionary, so a
                // header typed "campuscode" still fills the CampusCode column.
                var values = definition.Columns.Select((column, columnIndex) => ((int)columnIndex + 1, rows[index].GetValueOrDefault(column, string.Empty))).Append((definition.Columns.Length + 1, remarks[index]));
                sheetData.AppendChild(CreateRow((uint)(index + 2), values));
            }

            workbookPart.Workbook.Save();
        }

        return stream.ToArray();
    }

    /// <summary>
    /// Every value is written as an inline string, so no shared string table is needed; numbers and
    /// dates also appear as text. Each cell reference is built from its 1-based column, for example
    /// column 6 of row 2 becomes "F2".
    /// </summary>
    private static Row CreateRow(uint rowIndex, IEnumerable<(int Index, string Value)> values)
    {
        var row = new Row { RowIndex = rowIndex };
        foreach (var item in values)
        {
            row.AppendChild(new Cell
            {
                CellReference = $"{GetColumnName(item.Index)}{rowIndex}",
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new Text(item.Value ?? string.Empty))
            });
        }

        return row;
    }

    /// <summary>
    /// Shared-string cells hold an index into the shared table. Inline-string cells carry their own
    /// text. Any other cell returns its stored value as is: a boolean cell gives "1" or "0", which
    /// ParseBool accepts, and a date cell gives its serial number, which the date parsers accept.
    /// </summary>
    private static string GetCellText(Cell? cell, SharedStringTable? shared)
    {
        if (cell is null) return string.Empty;
        var raw = cell.CellValue?.InnerText ?? string.Empty;
        if (cell.DataType?.Value == CellValues.SharedString && int.TryParse(raw, out var sharedIndex) && shared is not null)
        {
            return shared.ElementAt(sharedIndex).InnerText;
        }

        return cell.InlineString?.Text?.Text ?? raw;
    }

    /// <summary>
    /// Converts the leading letters of a reference into a 0-based column. "C5" gives 3 and then 2.
    /// For "AB12", A gives 1, then 1 × 26 + 2 = 28, which yields 27. A null reference or one with
    /// no letters yields 0.
    /// </summary>
    private static int GetColumnIndex(string? reference)
    {
        if (string.IsNullOrWhiteSpace(reference)) return 0;
        var letters = new string(reference.TakeWhile(char.IsLetter).ToArray());
        var index = 0;
        foreach (var character in letters)
        {
            index = (index * 26) + (char.ToUpperInvariant(character) - 'A' + 1);
        }

        return Math.Max(0, index - 1);
    }

    /// <summary>
    /// This is the inverse of GetColumnIndex, but it takes a 1-based column. For 28: it decrements
    /// to 27, 27 % 26 = 1 gives 'B', and 27 / 26 = 1; then it decrements to 0, which gives 'A'. The
    /// result is "AB". An input of 0 or less returns an empty string.
    /// </summary>
    private static string GetColumnName(int index)
    {
        var builder = new StringBuilder();
        while (index > 0)
        {
            index--;
            builder.Insert(0, (char)('A' + index % 26));
            index /= 26;
        }

        return builder.ToString();
    }

    /// <summary>
    /// A blank value adds "&lt;column&gt; is required." and returns an empty string. Callers return
    /// before using that placeholder.
    /// </summary>
    private static string Required(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value))
        {
            errors.Add(column + " is required.");
            return string.Empty;
        }

        return value;
    }

    /// <summary>
    /// A missing key, an empty value or a whitespace-only value all give null; anything else comes
    /// back trimmed.
    /// </summary>
    private static string? Optional(IReadOnlyDictionary<string, string> row, string column)
        => row.TryGetValue(column, out var value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

    /// <summary>
    /// A blank cell returns the fallback without an error. bool.TryParse handles "true" and "false"
    /// in any case, and the token lists add forms such as "yes", "1" or "inactive". An unrecognised
    /// value such as "maybe" adds an error and returns the fallback.
    /// </summary>
    private static bool ParseBool(IReadOnlyDictionary<string, string> row, string column, bool fallback, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        if (bool.TryParse(value, out var parsed)) return parsed;
        var normalized = value.ToUpperInvariant();
        if (normalized is "1" or "Y" or "YES" or "TRUE" or "ACTIVE") return true;
        if (normalized is "0" or "N" or "NO" or "FALSE" or "INACTIVE") return false;
        errors.Add(column + " must be TRUE/FALSE.");
        return fallback;
    }

    /// <summary>
    /// With NumberStyles.Integer and the invariant culture, "12" and "-3" parse, but "1,000" and
    /// "1.0" do not.
    /// </summary>
    private static int ParseInt(IReadOnlyDictionary<string, string> row, string column, int fallback, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)) return parsed;
        errors.Add(column + " must be a whole number.");
        return fallback;
    }

    /// <summary>
    /// Unlike ParseInt, a blank cell gives null instead of a fallback, and invalid text also gives
    /// null after adding an error.
    /// </summary>
    private static int? ParseNullableInt(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)) return parsed;
        errors.Add(column + " must be a whole number.");
        return null;
    }

    /// <summary>
    /// NumberStyles.Number allows a sign, a decimal point and thousands separators, so "1,250.50"
    /// parses as 1250.50.
    /// </summary>
    private static decimal ParseDecimal(IReadOnlyDictionary<string, string> row, string column, decimal fallback, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed)) return parsed;
        errors.Add(column + " must be a number.");
        return fallback;
    }

    /// <summary>
    /// Text dates such as "2026-04-01" are tried first. A date-formatted cell arrives as a numeric
    /// serial and is converted with DateTime.FromOADate. A blank or invalid value adds an error and
    /// returns default(DateOnly), which callers never use because they return early.
    /// </summary>
    private static DateOnly ParseDate(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value))
        {
            errors.Add(column + " is required.");
            return default;
        }

        if (DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)) return parsed;
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial)) return DateOnly.FromDateTime(DateTime.FromOADate(serial));
        errors.Add(column + " must be a date (yyyy-MM-dd).");
        return default;
    }

    /// <summary>
    /// Same parsing as ParseDate, except that a blank cell gives null with no error, so the column
    /// is optional.
    /// </summary>
    private static DateOnly? ParseNullableDate(IReadOnlyDictionary<string, string> row, string column, List<string> errors)
    {
        var value = Optional(row, column);
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)) return parsed;
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial)) return DateOnly.FromDateTime(DateTime.FromOADate(serial));
        errors.Add(column + " must be a date (yyyy-MM-dd).");
        return null;
    }

    /// <summary>
    /// Columns and Sample are parallel arrays; every entry in Definitions gives them the same
    /// length.
    /// </summary>
    private sealed record EntityDefinition(string Key, string Title, string[] Columns, string[] Sample);

    /// <summary>
    /// Holds the state of a single import and is rebuilt by each ImportAsync call. Dictionaries map
    /// codes or names to ids for resolving references, and sets serve only for duplicate checks.
    /// All comparisons ignore case, and the initializers are replaced by LoadLookupsAsync.
    /// </summary>
    private sealed class LookupCache
    {
        public Dictionary<string, long> CampusesByCode { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> CampusCodes { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> YearNames { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, long> GradesByName { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> GradeNames { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> SectionKeys { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> SubjectCodes { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, long> DesignationsByName { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> StaffCodes { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, long> CategoriesByName { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> SupplierNames { get; init; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> WarehouseKeys { get; init; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
