/*
 * Drives the master-data spreadsheet import against a substituted repository, with the real
 * AdminSettingsService in between so its duplicate checks run on the repository's lookups.
 * Generated templates are either read back with the OpenXML SDK or fed straight into ImportAsync.
 * Each test then checks the create calls the repository received or the rejected workbook that
 * came back. xUnit builds a new instance per test, so every test starts with a fresh substitute.
 */
using BelbeTro.AdminSettings.Application;
using BelbeTro.AdminSettings.Contracts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NSubstitute;

namespace BelbeTro.AdminSettings.Tests;

public sealed class MasterDataExcelImportTests
{
    private readonly IAdminSettingsRepository repository = Substitute.For<IAdminSettingsRepository>();
    private readonly MasterDataExcelImportService service;

    public MasterDataExcelImportTests() => service = new MasterDataExcelImportService(new AdminSettingsService(repository));

    [Fact]
    public void Template_has_the_entity_columns_a_remarks_column_and_a_sample_row()
    {
        // Entity keys resolve regardless of case: "Campus" works here and the import tests use
        // "campus", while an unknown key such as "fee-head" throws InvalidOperationException.
        var template = service.CreateTemplate("Campus");

        var rows = ReadRows(template.Content);
        Assert.Equal("campus-import-template.xlsx", template.FileName);
        Assert.Equal(["CampusCode", "CampusName", "City", "Country", "IsActive", "Remarks"], rows[0]);
        Assert.Equal("MAIN", rows[1][0]);
        Assert.Throws<InvalidOperationException>(() => service.CreateTemplate("fee-head"));
    }

    [Fact]
    public async Task Import_parses_the_rows_and_creates_each_record_through_the_service()
    {
        var result = await ImportTemplateAsync("campus");

        Assert.True(result.Succeeded);
        Assert.Equal(1, result.ImportedRows);
        // The sample row becomes exactly one create call, and the 7 given to ImportAsync arrives
        // as that call's second argument.
        await repository.Received(1).CreateCampusAsync(new CreateCampusRequest("MAIN", "Main Campus", "Sahiwal", "Pakistan", true), 7, Arg.Any<CancellationToken>());
    }

    [Fact]
    public async Task A_failing_row_imports_nothing_and_returns_the_rows_with_remarks()
    {
        // An existing campus coded "main" makes the sample's "MAIN" a duplicate, so the code
        // comparison ignores case.
        repository.GetCampusesAsync(default, default, default).ReturnsForAnyArgs([new CampusResponse(1, "main", "Main", "", "", true)]);

        var result = await ImportTemplateAsync("campus");
        // An empty stream under a .csv name must come back as a failed result rather than an
        // exception.
        var wrongType = await service.ImportAsync("campus", new MemoryStream(), "campus.csv", 7, false, CancellationToken.None);

        Assert.False(result.Succeeded);
        Assert.Equal((1, 0), (result.FailedRows, result.ImportedRows));
        Assert.Contains("Campus code 'MAIN' already exists.", ReadRows(result.RejectedContent!)[1].Last());
        // One failed row blocks every create call, so the import is all or nothing.
        await repository.DidNotReceiveWithAnyArgs().CreateCampusAsync(default!, default, default);
        Assert.False(wrongType.Succeeded);
    }

    [Fact]
    public async Task Values_are_read_under_their_headers_when_the_header_row_skips_a_column()
    {
        var content = new MemoryStream();
        using (var document = SpreadsheetDocument.Create(content, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
        {
            var workbookPart = document.AddWorkbookPart();
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            // The header row has no B1 cell, while the data row puts "note" in B2. Cells must
            // therefore be matched to headers by column letter, not by position, or "note" would
            // be read as CampusName.
            worksheetPart.Worksheet = new Worksheet(new SheetData(
                new Row(Cells(("A1", "CampusCode"), ("C1", "CampusName"), ("D1", "City"), ("E1", "Country"), ("F1", "IsActive"))),
                new Row(Cells(("A2", "MAIN"), ("B2", "note"), ("C2", "Main Campus"), ("D2", "Sahiwal"), ("E2", "Pakistan"), ("F2", "true")))));
            workbookPart.Workbook = new Workbook(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Campus" }));
        }

        // Disposing the document wrote it into the stream and left the position at its end;
        // without rewinding, the import would read nothing.
        content.Position = 0;
        var result = await service.ImportAsync("campus", content, "campus.xlsx", 7, false, CancellationToken.None);

        Assert.True(result.Succeeded);
        await repository.Received(1).CreateCampusAsync(new CreateCampusRequest("MAIN", "Main Campus", "Sahiwal", "Pakistan", true), 7, Arg.Any<CancellationToken>());
    }

    private static Cell[] Cells(params (string Reference, string Text)[] cells)
        => cells.Select(static cell => new Cell { CellReference = cell.Reference, CellValue = new CellValue(cell.Text) }).ToArray();

    private Task<MasterDataExcelImportResponse> ImportTemplateAsync(string entityKey)
        => service.ImportAsync(entityKey, new MemoryStream(service.CreateTemplate(entityKey).Content), entityKey + ".xlsx", 7, false, CancellationToken.None);

    private static List<string[]> ReadRows(byte[] content)
    {
        // Single requires exactly one worksheet, and InnerText gives the stored cell value, so the
        // assertions rely on the generated cells holding their text directly.
        using var document = SpreadsheetDocument.Open(new MemoryStream(content), false);
        var sheet = document.WorkbookPart!.WorksheetParts.Single().Worksheet!;
        return sheet.Descendants<Row>().Select(row => row.Elements<Cell>().Select(cell => cell.InnerText).ToArray()).ToList();
    }
}
