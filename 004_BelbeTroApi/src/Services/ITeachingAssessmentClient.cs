using BelbeTro.Academics.Application;

namespace BelbeTro.Api.Services;

/// <summary>
/// Teaching-and-assessment surface over the Academics modules.
/// </summary>
public interface ITeachingAssessmentClient
{
    /// <summary>
    /// Each Academics module is exposed as its own property.
    /// </summary>
    IAcademicService Academics { get; }
    IExamManagementService ExamManagement { get; }
    IOnlineAssessmentService OnlineAssessments { get; }
    IOnlineAssessmentIntelligenceService AssessmentIntelligence { get; }
    ILessonPlannerService LessonPlanner { get; }
    IIdentityCardService IdentityCards { get; }
}

/// <summary>
/// The in-process client: each property is the module's registered service.
/// </summary>
public sealed class InProcessTeachingAssessmentClient(
    IAcademicService academics,
    IExamManagementService examManagement,
    IOnlineAssessmentService onlineAssessments,
    IOnlineAssessmentIntelligenceService assessmentIntelligence,
    ILessonPlannerService lessonPlanner,
    IIdentityCardService identityCards) : ITeachingAssessmentClient
{
    public IAcademicService Academics { get; } = academics;
    public IExamManagementService ExamManagement { get; } = examManagement;
    public IOnlineAssessmentService OnlineAssessments { get; } = onlineAssessments;
    public IOnlineAssessmentIntelligenceService AssessmentIntelligence { get; } = assessmentIntelligence;
    public ILessonPlannerService LessonPlanner { get; } = lessonPlanner;
    public IIdentityCardService IdentityCards { get; } = identityCards;
}
