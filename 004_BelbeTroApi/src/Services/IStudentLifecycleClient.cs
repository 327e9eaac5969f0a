/*
 * Exposes admissions and student records as two services behind one injected dependency.
 */
using BelbeTro.Admissions.Application;
using BelbeTro.Students.Application;

namespace BelbeTro.Api.Services;

/// <summary>
/// Admissions-and-student-records surface.
/// </summary>
public interface IStudentLifecycleClient
{
    IAdmissionsService Admissions { get; }
    IStudentsService Students { get; }
}
