using BelbeTro.Admissions.Application;
using BelbeTro.Students.Application;

namespace BelbeTro.Api.Services;

/// <summary>
/// Holds the injected admissions and students services unchanged, so lifecycle calls run in this
/// process.
/// </summary>
public sealed class InProcessStudentLifecycleClient : IStudentLifecycleClient
{
    public InProcessStudentLifecycleClient(IAdmissionsService admissions, IStudentsService students)
    {
        Admissions = admissions;
        Students = students;
    }

    public IAdmissionsService Admissions { get; }

    public IStudentsService Students { get; }
}
