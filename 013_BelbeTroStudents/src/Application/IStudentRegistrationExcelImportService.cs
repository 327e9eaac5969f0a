/*
 * Declares how to build a student registration Excel template and how to import an uploaded stream
 * for a given user.
 */
using BelbeTro.Students.Contracts;

namespace BelbeTro.Students.Application;

public interface IStudentRegistrationExcelImportService
{
    StudentRegistrationExcelTemplateResponse CreateTemplate();

    Task<StudentRegistrationExcelImportResponse> ImportAsync(
        Stream uploadStream,
        string fileName,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
}
