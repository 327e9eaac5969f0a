using CsvHelper.Configuration.Attributes;
using System.Net.Http.Json;
using System.Text.Json;

namespace BelbeTro.Web.Client;

/// <summary>
/// MonthlyIncome is optional; null means none given.
/// </summary>
public sealed record StudentParentDetailsRequest(
    string FirstName,
    string LastName,
    string NationalId,
    string PrimaryPhone,
    string Occupation,
    string Profession,
    string Education,
    decimal? MonthlyIncome);

/// <summary>
/// Record equality compares Content by array reference, not byte contents.
/// </summary>
public sealed record StudentDocumentUploadRequest(
    string DocumentType,
    string FileName,
    string ContentType,
    byte[] Content);
