namespace BelbeTro.Academics.Contracts;

/// <summary>A file being uploaded for a course's study materials.</summary>
/// <param name="FileName">The original file name, including its extension.</param>
/// <param name="ContentType">The MIME content type the client sent.</param>
/// <param name="Content">The raw file bytes.</param>
public sealed record StudyMaterialFileRequest(
    string FileName,
    string ContentType,
    byte[] Content);
