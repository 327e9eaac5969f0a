/*
 * Maps a student name and grade straight into a new domain admission application, with no
 * validation or defaults.
 */
namespace BelbeTro.Admissions.Application;

public sealed class AdmissionApplicationFactory
{
    public BelbeTro.Admissions.Domain.AdmissionApplication Create(string studentName, string grade)
    {
        return new BelbeTro.Admissions.Domain.AdmissionApplication
        {
            ApplicantName = studentName,
            DesiredGrade = grade
        };
    }
}
