/*
 * Bundles six academic services as get-only properties behind one dependency: academics, exam
 * management, online assessments and their intelligence layer, lesson planning and identity cards.
 */
using BelbeTro.Academics.Application;

namespace BelbeTro.Api.Services;

/// <summary>
/// Teaching-and-assessment surface over the Academics modules.
/// </summary>
public interface ITeachingAssessmentClient
{
    IAcademicService Academics { get; }
    IExamManagementService ExamManagement { get; }
    IOnlineAssessmentService OnlineAssessments { get; }
    IOnlineAssessmentIntelligenceService AssessmentIntelligence { get; }
    ILessonPlannerService LessonPlanner { get; }
    IIdentityCardService IdentityCards { get; }
}
