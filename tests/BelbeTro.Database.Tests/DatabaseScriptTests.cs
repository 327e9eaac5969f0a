/*
 * Checks the SQL scripts in the repository's database folder in two ways. Each script must parse
 * with the ScriptDom T-SQL parser without errors, and every schema-qualified table that the
 * program's C# sources read or write must be created by a CREATE TABLE in one of the scripts.
 * FindRepoRoot locates the repository once, when the class loads. Parse reads a named script and
 * returns both the syntax tree and its errors, and CreateTableVisitor walks each tree to collect
 * the created table names. The source scan covers the src folders of top-level parts and leaves
 * out files that a part's project removes from compile.
 */
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace BelbeTro.Database.Tests;

public sealed class DatabaseScriptTests
{
    /// <summary>
    /// Set in the static initializer, so if the solution file is missing, every test in the class
    /// fails with a type initialization error.
    /// </summary>
    private static readonly string RepoRoot = FindRepoRoot();
    private static readonly string[] Scripts = ["schema.sql", "Apply-Outbox-Messaging.sql", "seed.sql"];

    // A schema-qualified name right after a keyword that reads or writes a table.
    private static readonly Regex TableReference = new(
        @"\b(?:FROM|JOIN|INTO|UPDATE|MERGE|DELETE|INSERT)\s+(\w+)\.(\w+)\b",
        RegexOptions.Compiled);

    [Fact]
    public void ScriptsParseWithoutErrors()
    {
        foreach (var script in Scripts)
        {
            var errors = Parse(script).Errors;
            Assert.True(errors.Count == 0, $"{script}: " + string.Join("; ", errors.Select(e => $"line {e.Line}: {e.Message}")));
        }
    }

    [Fact]
    public void EveryTableTheServerSqlNamesIsCreated()
    {
        // Case-insensitive, so a reference written dbo.Students in code matches a table created as
        // DBO.STUDENTS in a script.
        var created = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var script in Scripts)
        {
            var visitor = new CreateTableVisitor();
            Parse(script).Fragment.Accept(visitor);
            created.UnionWith(visitor.Tables);
        }

        // Scans every top-level folder whose name starts with 0 and that has a src folder, except
        // folders starting with 014. References into the sys schema are dropped, since those name
        // catalog views rather than tables the scripts create.
        var named = Directory.GetDirectories(RepoRoot, "0*")
            .Where(dir => !Path.GetFileName(dir).StartsWith("014", StringComparison.Ordinal) && Directory.Exists(Path.Combine(dir, "src")))
            .SelectMany(dir => Directory.EnumerateFiles(Path.Combine(dir, "src"), "*.cs", SearchOption.AllDirectories).Except(LeftOutOfCompile(dir)))
            .SelectMany(file => TableReference.Matches(File.ReadAllText(file)).Select(match => (File: Path.GetFileName(file), Schema: match.Groups[1].Value, Table: match.Groups[2].Value)))
            .Where(reference => !reference.Schema.Equals("sys", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Guards against a vacuous pass: if the scan found no messaging reference, the folder
        // filter or the pattern matched nothing useful.
        Assert.Contains(named, reference => reference.Schema == "messaging");
        // Each missing table is reported once for each file that names it, sorted, so the failure
        // message shows where to look.
        var missing = named.Where(reference => !created.Contains($"{reference.Schema}.{reference.Table}"))
            .Select(reference => $"{reference.Schema}.{reference.Table} ({reference.File})")
            .Distinct()
            .Order()
            .ToList();
        Assert.True(missing.Count == 0, "Not created: " + string.Join(", ", missing));
    }

    // Files a part's project removes from compile one by one (left-out or repeated files) are not the program's SQL.
    private static IEnumerable<string> LeftOutOfCompile(string partDir) =>
        Directory.EnumerateFiles(partDir, "*.csproj")
            .SelectMany(project => Regex.Matches(File.ReadAllText(project), @"<Compile Remove=""([^""*]+\.cs)""").Select(match => match.Groups[1].Value))
            .Select(path => Path.GetFullPath(Path.Combine(partDir, path)));

    private static (TSqlFragment Fragment, IList<ParseError> Errors) Parse(string script)
    {
        using var reader = new StreamReader(Path.Combine(RepoRoot, "database", script));
        // Setting initialQuotedIdentifiers to true makes double-quoted text an identifier, as with
        // QUOTED_IDENTIFIER ON.
        var fragment = new TSql170Parser(initialQuotedIdentifiers: true).Parse(reader, out var errors);
        return (fragment, errors);
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder until a folder holds BelbeTro.slnx; passing the
        // root of the drive leaves dir null.
        while (dir is not null && !File.Exists(Path.Combine(dir.FullName, "BelbeTro.slnx")))
        {
            dir = dir.Parent;
        }

        return dir?.FullName ?? throw new DirectoryNotFoundException("BelbeTro.slnx was not found above the test output.");
    }

    private sealed class CreateTableVisitor : TSqlFragmentVisitor
    {
        public List<string> Tables { get; } = [];

        /// <summary>
        /// A CREATE TABLE without a schema is recorded under dbo, so unqualified tables match dbo
        /// references in code.
        /// </summary>
        public override void Visit(CreateTableStatement node) =>
            Tables.Add($"{node.SchemaObjectName.SchemaIdentifier?.Value ?? "dbo"}.{node.SchemaObjectName.BaseIdentifier.Value}");
    }
}
