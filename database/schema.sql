-- BelbeTro database schema (SQL Server). Run on an empty database, then Apply-Outbox-Messaging.sql, then seed.sql.

CREATE SCHEMA academic;
GO
CREATE SCHEMA admin;
GO
CREATE SCHEMA attendance;
GO
CREATE SCHEMA communication;
GO
CREATE SCHEMA content;
GO
CREATE SCHEMA core;
GO
CREATE SCHEMA finance;
GO
CREATE SCHEMA inventory;
GO
CREATE SCHEMA security;
GO

CREATE TABLE academic.AssessmentBlueprint (
    BlueprintID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BlueprintName NVARCHAR(200) NULL,
    CreatedByStaffID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Active'),
    SubjectID BIGINT NULL,
    TargetMarks DECIMAL(18,2) NULL,
    TargetQuestionCount INT NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME())
);
GO

CREATE TABLE academic.AssessmentBlueprintRule (
    BlueprintRuleID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BlueprintID BIGINT NULL,
    CognitiveLevel NVARCHAR(50) NULL,
    CurriculumOutcome NVARCHAR(200) NULL,
    Difficulty NVARCHAR(200) NULL,
    MarksPerQuestion DECIMAL(18,2) NULL,
    QuestionCount INT NULL,
    SortOrder INT NULL,
    Topic NVARCHAR(200) NULL
);
GO

CREATE TABLE academic.AssessmentBlueprintRun (
    BlueprintRunID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BlueprintID BIGINT NULL,
    GeneratedByStaffID BIGINT NULL,
    OnlineAssessmentID BIGINT NULL,
    RandomSeed INT NULL,
    SelectedMarks DECIMAL(18,2) NULL,
    SelectedQuestionCount INT NULL
);
GO

CREATE TABLE academic.AssessmentQuestionBank (
    BankQuestionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CognitiveLevel NVARCHAR(50) NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByStaffID BIGINT NULL,
    CurriculumOutcome NVARCHAR(200) NULL,
    Difficulty NVARCHAR(200) NULL,
    ExplanationHtml NVARCHAR(MAX) NULL,
    GradeLevelID BIGINT NULL,
    Marks DECIMAL(18,2) NULL,
    NegativeMarks DECIMAL(18,2) NULL,
    RetiredAt DATETIME2 NULL,
    RootQuestionID BIGINT NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Active'),
    StemHtml NVARCHAR(MAX) NULL,
    SubjectID BIGINT NULL,
    TimeLimitSeconds INT NULL,
    Topic NVARCHAR(200) NULL,
    VersionNumber INT NULL
);
GO

CREATE TABLE academic.AssessmentQuestionBankOption (
    BankOptionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BankQuestionID BIGINT NULL,
    ContentHtml NVARCHAR(MAX) NULL,
    IsCorrect BIT NULL,
    SortOrder INT NULL
);
GO

CREATE TABLE academic.CertificateIssue (
    CertificateIssueID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CertificateNumber NVARCHAR(50) NULL,
    Conduct NVARCHAR(200) NULL,
    DocumentType NVARCHAR(50) NULL,
    ExperienceEndDate DATE NULL,
    IssueDate DATE NULL,
    IssuedByUserID BIGINT NULL,
    LeavingDate DATE NULL,
    LeavingReason NVARCHAR(MAX) NULL,
    Purpose NVARCHAR(200) NULL,
    SignatoryName NVARCHAR(200) NULL,
    SignatoryTitle NVARCHAR(200) NULL,
    StaffID BIGINT NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE academic.ClassSubject (
    CampusID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    IsMandatory BIT NULL,
    SortOrder INT NULL,
    SubjectID BIGINT NULL
);
GO

CREATE TABLE academic.ClassTeacherAssignment (
    AssignmentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    CampusID BIGINT NULL,
    FromDate DATE NULL,
    GradeLevelID BIGINT NULL,
    IsHomeroomTeacher BIT NULL,
    SectionID BIGINT NULL,
    StaffID BIGINT NULL,
    ToDate DATE NULL
);
GO

CREATE TABLE academic.CurriculumStandard (
    StandardID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Code NVARCHAR(50) NULL,
    Description NVARCHAR(MAX) NULL,
    Framework NVARCHAR(200) NULL,
    GradeLevelID BIGINT NULL,
    IsActive BIT NULL DEFAULT (1),
    SubjectID BIGINT NULL,
    Title NVARCHAR(200) NULL,
    CONSTRAINT UQ_CurriculumStandard_Framework_Code UNIQUE (Framework, Code)
);
GO

CREATE TABLE academic.Exam (
    ExamID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApprovedAt DATETIME2 NULL,
    ApprovedByStaffID BIGINT NULL,
    CampusID BIGINT NULL,
    EndTime TIME NULL,
    ExamDate DATE NULL,
    ExamName NVARCHAR(200) NULL,
    ExamTermID BIGINT NULL,
    ExamType NVARCHAR(50) NULL,
    GradeLevelID BIGINT NULL,
    IsPublished BIT NULL,
    MaxMarks DECIMAL(18,2) NULL,
    SectionID BIGINT NULL,
    StartTime TIME NULL,
    Status NVARCHAR(50) NULL,
    SubjectID BIGINT NULL,
    TeacherStaffID BIGINT NULL,
    WeightagePercent DECIMAL(18,2) NULL
);
GO

CREATE TABLE academic.ExamAdmitCard (
    AttendancePercent DECIMAL(18,2) NULL,
    BarcodeValue NVARCHAR(200) NULL,
    CardNumber NVARCHAR(50) NULL,
    EligibilityStatus NVARCHAR(50) NULL,
    ExamTermID BIGINT NOT NULL,
    IsReissued BIT NULL DEFAULT (0),
    IssuedAt DATETIME2 NULL,
    IssuedByStaffID BIGINT NULL,
    OutstandingFees DECIMAL(18,2) NULL,
    StudentID BIGINT NOT NULL,
    CONSTRAINT PK_ExamAdmitCard PRIMARY KEY (ExamTermID, StudentID)
);
GO

CREATE TABLE academic.ExamEligibilityRule (
    ExamTermID BIGINT NOT NULL,
    MinimumAttendancePercent DECIMAL(18,2) NULL,
    RequireFeeClearance BIT NULL,
    CONSTRAINT PK_ExamEligibilityRule PRIMARY KEY (ExamTermID)
);
GO

CREATE TABLE academic.ExamGradeScale (
    GradeScaleID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GradeName NVARCHAR(200) NULL,
    GradePoint DECIMAL(18,2) NULL,
    GradeSchemeID BIGINT NULL,
    MaxPercent DECIMAL(18,2) NULL,
    MinPercent DECIMAL(18,2) NULL,
    Remarks NVARCHAR(MAX) NULL
);
GO

CREATE TABLE academic.ExamGradeScheme (
    GradeSchemeID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    CampusID BIGINT NULL,
    SchemeName NVARCHAR(200) NULL,
    CONSTRAINT UQ_ExamGradeScheme_SchemeName_AcademicYearID_CampusID UNIQUE (SchemeName, AcademicYearID, CampusID)
);
GO

CREATE TABLE academic.ExamHall (
    ExamHallID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    Capacity INT NULL,
    HallCode NVARCHAR(50) NULL,
    HallName NVARCHAR(200) NULL,
    IsActive BIT NULL,
    Location NVARCHAR(200) NULL,
    SeatColumns INT NULL,
    SeatRows INT NULL
);
GO

CREATE TABLE academic.ExamMark (
    ExamMarkID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApprovedAt DATETIME2 NULL,
    ApprovedByStaffID BIGINT NULL,
    EnteredAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    EnteredByStaffID BIGINT NULL,
    ExamID BIGINT NULL,
    GradeName NVARCHAR(200) NULL,
    GradePoint DECIMAL(18,2) NULL,
    IsPublished BIT NULL,
    LockedAt DATETIME2 NULL,
    PracticalMarks DECIMAL(18,2) NULL,
    Remarks NVARCHAR(MAX) NULL,
    StudentID BIGINT NULL,
    SubjectID BIGINT NULL,
    TheoryMarks DECIMAL(18,2) NULL,
    TotalMarks DECIMAL(18,2) NULL,
    WorkflowStatus NVARCHAR(50) NULL,
    CONSTRAINT UQ_ExamMark_ExamID_StudentID_SubjectID UNIQUE (ExamID, StudentID, SubjectID)
);
GO

CREATE TABLE academic.ExamRoomAllocation (
    ExamRoomAllocationID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ExamHallID BIGINT NULL,
    ExamID BIGINT NULL,
    SeatingPlanID UNIQUEIDENTIFIER NULL
);
GO

CREATE TABLE academic.ExamSeat (
    ExamRoomAllocationID BIGINT NULL,
    SeatColumn INT NULL,
    SeatNumber NVARCHAR(50) NULL,
    SeatRow INT NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE academic.ExamSubjectEligibility (
    AttendancePercent DECIMAL(18,2) NULL,
    DisciplineCleared BIT NULL DEFAULT (0),
    ExamID BIGINT NOT NULL,
    HomeworkCleared BIT NULL DEFAULT (0),
    IsEligible BIT NULL,
    IsManualOverride BIT NULL DEFAULT (0),
    ModifiedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    OutstandingFees DECIMAL(18,2) NULL,
    OverrideReason NVARCHAR(MAX) NULL,
    Reason NVARCHAR(MAX) NULL,
    StudentID BIGINT NOT NULL,
    CONSTRAINT PK_ExamSubjectEligibility PRIMARY KEY (ExamID, StudentID)
);
GO

CREATE TABLE academic.ExamSubjectEligibilityRule (
    ExamID BIGINT NOT NULL,
    MinimumAttendancePercent DECIMAL(18,2) NULL,
    ModifiedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    ModifiedByStaffID BIGINT NULL,
    RequireDisciplinaryClearance BIT NULL,
    RequireFeeClearance BIT NULL,
    RequireHomeworkClearance BIT NULL,
    CONSTRAINT PK_ExamSubjectEligibilityRule PRIMARY KEY (ExamID)
);
GO

CREATE TABLE academic.ExamTerm (
    ExamTermID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    CampusID BIGINT NULL,
    EndDate DATE NULL,
    GradeSchemeID BIGINT NULL,
    IsFinalTerm BIT NULL,
    StartDate DATE NULL,
    TermName NVARCHAR(200) NULL
);
GO

CREATE TABLE academic.HomeworkAssignment (
    HomeworkID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    AssetID BIGINT NULL,
    CampusID BIGINT NULL,
    Details NVARCHAR(MAX) NULL,
    DueDate DATE NULL,
    GradeLevelID BIGINT NULL,
    IsPublished BIT NULL,
    RecipientGroupID BIGINT NULL,
    SectionID BIGINT NULL,
    StaffID BIGINT NULL,
    SubjectID BIGINT NULL,
    Title NVARCHAR(200) NULL
);
GO

CREATE TABLE academic.IdentityCardTemplate (
    TemplateID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AccentColor NVARCHAR(200) NULL,
    BackInstructions NVARCHAR(MAX) NULL,
    CardTitle NVARCHAR(200) NULL,
    CreatedByUserID BIGINT NULL,
    FooterText NVARCHAR(MAX) NULL,
    IsActive BIT NULL DEFAULT (1),
    IsDefault BIT NULL,
    LayoutKey NVARCHAR(200) NULL,
    ShowBack BIT NULL,
    ShowBarcode BIT NULL,
    ShowBloodGroup BIT NULL,
    ShowEmergencyPhone BIT NULL,
    ShowParentName BIT NULL,
    ShowPhoto BIT NULL,
    ShowValidity BIT NULL,
    TemplateName NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    UpdatedByUserID BIGINT NULL,
    ValidUntil DATETIME2 NULL,
    CONSTRAINT UQ_IdentityCardTemplate_TemplateName UNIQUE (TemplateName)
);
GO

CREATE TABLE academic.LessonPlan (
    LessonPlanID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    Assessment NVARCHAR(MAX) NULL,
    CampusID BIGINT NULL,
    Closure NVARCHAR(MAX) NULL,
    ClosureMinutes INT NULL,
    CourseCode NVARCHAR(50) NULL,
    CreatedByUserID BIGINT NULL,
    Differentiation NVARCHAR(MAX) NULL,
    DirectInstruction NVARCHAR(200) NULL,
    DirectInstructionMinutes INT NULL,
    DurationMinutes INT NULL,
    GradeLevelID BIGINT NULL,
    GuidedPractice NVARCHAR(MAX) NULL,
    GuidedPracticeMinutes INT NULL,
    Hook NVARCHAR(MAX) NULL,
    HookMinutes INT NULL,
    IndependentPractice NVARCHAR(MAX) NULL,
    IndependentPracticeMinutes INT NULL,
    LessonDate DATE NULL,
    Materials NVARCHAR(MAX) NULL,
    Objectives NVARCHAR(MAX) NULL,
    PeriodLabel NVARCHAR(200) NULL,
    Reflection NVARCHAR(MAX) NULL,
    ResourceLinks NVARCHAR(MAX) NULL,
    ReviewComments NVARCHAR(MAX) NULL,
    ReviewedAt DATETIME2 NULL,
    ReviewedByUserID BIGINT NULL,
    SectionID BIGINT NULL,
    SourceLessonPlanID BIGINT NULL,
    StaffID BIGINT NULL,
    StandardsNotes NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NULL,
    SubjectID BIGINT NULL,
    SubmittedAt DATETIME2 NULL,
    SubmittedByUserID BIGINT NULL,
    Topic NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    UpdatedByUserID BIGINT NULL
);
GO

CREATE TABLE academic.LessonPlanStandard (
    LessonPlanID BIGINT NOT NULL,
    StandardID BIGINT NOT NULL,
    CONSTRAINT PK_LessonPlanStandard PRIMARY KEY (LessonPlanID, StandardID)
);
GO

CREATE TABLE academic.OnlineAssessment (
    OnlineAssessmentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AvailableFrom DATETIME2 NULL,
    AvailableUntil DATETIME2 NULL,
    CampusID BIGINT NULL,
    CreatedByStaffID BIGINT NULL,
    ExamID BIGINT NULL,
    ExamTermID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    InstructionsHtml NVARCHAR(MAX) NULL,
    MaxAttempts INT NULL,
    PassPercentage DECIMAL(18,2) NULL,
    PublishedAt DATETIME2 NULL,
    RecipientGroupID BIGINT NULL,
    SectionID BIGINT NULL,
    ShuffleOptions BIT NULL,
    ShuffleQuestions BIT NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Draft'),
    SubjectID BIGINT NULL,
    Title NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME())
);
GO

CREATE TABLE academic.OnlineAssessmentAttempt (
    AttemptID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AttemptNumber INT NULL,
    MaximumScore DECIMAL(18,2) NULL,
    OnlineAssessmentID BIGINT NULL,
    Passed BIT NULL DEFAULT (0),
    Percentage DECIMAL(18,2) NULL,
    Score DECIMAL(18,2) NULL,
    StartedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    Status NVARCHAR(50) NULL DEFAULT (N'InProgress'),
    StudentID BIGINT NULL,
    SubmittedAt DATETIME2 NULL
);
GO

CREATE TABLE academic.OnlineAssessmentAttemptOption (
    AttemptQuestionID BIGINT NULL,
    DisplayOrder INT NULL DEFAULT (0),
    OptionID BIGINT NULL
);
GO

CREATE TABLE academic.OnlineAssessmentAttemptQuestion (
    AttemptQuestionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AnsweredAt DATETIME2 NULL,
    AttemptID BIGINT NULL,
    DisplayOrder INT NULL,
    ExpiresAt DATETIME2 NULL,
    IsCorrect BIT NULL DEFAULT (0),
    MarksAwarded DECIMAL(18,2) NULL,
    PresentedAt DATETIME2 NULL,
    QuestionID BIGINT NULL,
    SelectedOptionID BIGINT NULL
);
GO

CREATE TABLE academic.OnlineAssessmentModerationDecision (
    Comments NVARCHAR(MAX) NULL,
    DecidedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    Decision NVARCHAR(50) NULL,
    ReviewerStaffID BIGINT NULL,
    RevisionID BIGINT NULL
);
GO

CREATE TABLE academic.OnlineAssessmentNotificationSchedule (
    NotificationScheduleID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreatedByStaffID BIGINT NULL,
    NotificationType NVARCHAR(50) NULL,
    OnlineAssessmentID BIGINT NULL,
    ProcessedAt DATETIME2 NULL,
    RecipientCount INT NULL DEFAULT (0),
    ScheduledAt DATETIME2 NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Scheduled')
);
GO

CREATE TABLE academic.OnlineAssessmentOption (
    OptionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ContentHtml NVARCHAR(MAX) NULL,
    IsCorrect BIT NULL,
    QuestionID BIGINT NULL,
    SortOrder INT NULL
);
GO

CREATE TABLE academic.OnlineAssessmentQuestion (
    QuestionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BankQuestionID BIGINT NULL,
    Difficulty NVARCHAR(200) NULL,
    ExplanationHtml NVARCHAR(MAX) NULL,
    IsActive BIT NULL DEFAULT (1),
    Marks DECIMAL(18,2) NULL,
    NegativeMarks DECIMAL(18,2) NULL,
    OnlineAssessmentID BIGINT NULL,
    SortOrder INT NULL,
    StemHtml NVARCHAR(MAX) NULL,
    TimeLimitSeconds INT NULL,
    Topic NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME())
);
GO

CREATE TABLE academic.OnlineAssessmentRemediation (
    RemediationID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AttemptID BIGINT NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByStaffID BIGINT NULL,
    CurriculumOutcome NVARCHAR(200) NULL,
    DueAt DATETIME2 NULL,
    Instructions NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Assigned'),
    StudentID BIGINT NULL,
    SubjectID BIGINT NULL,
    Title NVARCHAR(200) NULL,
    Topic NVARCHAR(200) NULL
);
GO

CREATE TABLE academic.OnlineAssessmentRevision (
    RevisionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    OnlineAssessmentID BIGINT NULL,
    RevisionNumber INT NULL,
    SnapshotJson NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Pending'),
    SubmittedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    SubmittedByStaffID BIGINT NULL
);
GO

CREATE TABLE academic.OnlineAssessmentStudent (
    OnlineAssessmentID BIGINT NOT NULL,
    StudentID BIGINT NOT NULL,
    CONSTRAINT PK_OnlineAssessmentStudent PRIMARY KEY (OnlineAssessmentID, StudentID)
);
GO

CREATE TABLE academic.ReportCard (
    ReportCardID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    AttendancePercent DECIMAL(18,2) NULL,
    CampusID BIGINT NULL,
    ExamTermID BIGINT NULL,
    GeneratedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    GeneratedByStaffID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    GradeName NVARCHAR(200) NULL,
    Percentage DECIMAL(18,2) NULL,
    PositionInClass INT NULL,
    PublishedAt DATETIME2 NULL,
    Remarks NVARCHAR(MAX) NULL,
    SectionID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    StudentID BIGINT NULL,
    TotalMarks DECIMAL(18,2) NULL,
    VerificationCode NVARCHAR(50) NULL,
    CONSTRAINT UQ_ReportCard_StudentID_ExamTermID UNIQUE (StudentID, ExamTermID)
);
GO

CREATE TABLE academic.StudyMaterial (
    StudyMaterialID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    CampusID BIGINT NULL,
    ContentType NVARCHAR(50) NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    Description NVARCHAR(MAX) NULL,
    ExternalUrl NVARCHAR(1000) NULL,
    FileContent VARBINARY(MAX) NULL,
    FileName NVARCHAR(200) NULL,
    FileSizeBytes BIGINT NULL,
    GradeLevelID BIGINT NULL,
    IsPublished BIT NULL,
    MaterialType NVARCHAR(50) NULL,
    SectionID BIGINT NULL,
    StaffID BIGINT NULL,
    SubjectID BIGINT NULL,
    Title NVARCHAR(200) NULL
);
GO

CREATE TABLE academic.StudyMaterialRecipientGroup (
    RecipientGroupID BIGINT NOT NULL,
    StudyMaterialID BIGINT NOT NULL,
    CONSTRAINT PK_StudyMaterialRecipientGroup PRIMARY KEY (StudyMaterialID, RecipientGroupID)
);
GO

CREATE TABLE academic.Subject (
    SubjectID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DefaultMaxMarks DECIMAL(18,2) NULL,
    IsActive BIT NULL,
    IsPractical BIT NULL,
    SubjectCode NVARCHAR(50) NULL,
    SubjectName NVARCHAR(200) NULL
);
GO

CREATE TABLE academic.SubjectDiscipline (
    DisciplineID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description NVARCHAR(MAX) NULL,
    DisciplineCode NVARCHAR(50) NULL,
    DisciplineName NVARCHAR(200) NULL,
    IsActive BIT NULL
);
GO

CREATE TABLE academic.SubjectDisciplineSubject (
    DisciplineID BIGINT NOT NULL,
    IsMandatory BIT NULL,
    SortOrder INT NULL,
    SubjectID BIGINT NOT NULL,
    CONSTRAINT PK_SubjectDisciplineSubject PRIMARY KEY (DisciplineID, SubjectID)
);
GO

CREATE TABLE academic.SubjectTeacherAssignment (
    AssignmentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    CampusID BIGINT NULL,
    FromDate DATE NULL,
    GradeLevelID BIGINT NULL,
    SectionID BIGINT NULL,
    StaffID BIGINT NULL,
    SubjectID BIGINT NULL,
    ToDate DATE NULL
);
GO

CREATE TABLE academic.Timetable (
    TimetableID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    CampusID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    IsPublished BIT NULL,
    SectionID BIGINT NULL,
    TimetableName NVARCHAR(200) NULL
);
GO

CREATE TABLE academic.TimetableSlot (
    TimetableSlotID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DayOfWeek INT NULL,
    EndTime TIME NULL,
    PeriodNumber INT NULL,
    RoomName NVARCHAR(200) NULL,
    StaffID BIGINT NULL,
    StartTime TIME NULL,
    SubjectID BIGINT NULL,
    TimetableID BIGINT NULL
);
GO

CREATE TABLE admin.CustomerPackageAssignment (
    AssignmentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AssignedAt DATETIME2 NULL,
    CustomerID BIGINT NULL,
    RootUsername NVARCHAR(256) NULL,
    RootUserProvisioned BIT NULL,
    SalePackageID BIGINT NULL
);
GO

CREATE TABLE admin.CustomerPayment (
    PaymentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Amount DECIMAL(18,2) NULL,
    CreatedByUserID BIGINT NULL,
    Currency NVARCHAR(50) NULL,
    CustomerID BIGINT NULL,
    LeadID BIGINT NULL,
    Method NVARCHAR(200) NULL,
    Notes NVARCHAR(MAX) NULL,
    PaidAt DATETIME2 NULL,
    Reference NVARCHAR(200) NULL
);
GO

CREATE TABLE admin.ImplementerProgress (
    CompletedAt DATETIME2 NULL,
    LastVisitedAt DATETIME2 NULL,
    StartedAt DATETIME2 NULL,
    Status NVARCHAR(50) NULL,
    StepKey NVARCHAR(200) NOT NULL,
    TrackKey NVARCHAR(200) NOT NULL,
    UserID BIGINT NOT NULL,
    CONSTRAINT PK_ImplementerProgress PRIMARY KEY (UserID, TrackKey, StepKey)
);
GO

CREATE TABLE admin.IssuedLicense (
    IssuedLicenseID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AssignmentID BIGINT NULL,
    CustomerID BIGINT NULL,
    InstallationID NVARCHAR(200) NULL,
    IssuedAt DATETIME2 NULL,
    LicenseNumber NVARCHAR(50) NULL,
    LicensePayload NVARCHAR(MAX) NULL,
    PublicKeyThumbprint NVARCHAR(200) NULL,
    SalePackageID BIGINT NULL,
    Signature NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NULL,
    ValidFrom DATETIME2 NULL,
    ValidUntil DATETIME2 NULL
);
GO

CREATE TABLE admin.IssuedLicenseComponent (
    ComponentKey NVARCHAR(200) NOT NULL,
    IssuedLicenseID BIGINT NOT NULL,
    LicenseKey NVARCHAR(MAX) NULL,
    CONSTRAINT PK_IssuedLicenseComponent PRIMARY KEY (IssuedLicenseID, ComponentKey)
);
GO

CREATE TABLE admin.LeadsInfo (
    LeadID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ContactName NVARCHAR(200) NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CurrentStepKey NVARCHAR(200) NULL,
    CustomerStatus NVARCHAR(50) NULL,
    Email NVARCHAR(256) NULL,
    ExtensionCount INT NULL DEFAULT (0),
    JourneyCompletedAt DATETIME2 NULL,
    JourneyPercentComplete INT NULL,
    JourneyReminderSentAt DATETIME2 NULL,
    JourneyStatus NVARCHAR(50) NULL,
    LastExtendedAt DATETIME2 NULL,
    LastExtendedByUserID BIGINT NULL,
    LastJourneyActivityAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    NextDueDate DATE NULL,
    OutstandingBalance DECIMAL(18,2) NULL DEFAULT (0),
    PackageCode NVARCHAR(50) NULL,
    Phone NVARCHAR(50) NULL,
    SchoolName NVARCHAR(200) NULL,
    ShortSchoolName NVARCHAR(200) NULL,
    Status NVARCHAR(50) NULL,
    TrialExpiresAt DATETIME2 NULL,
    TrialStartsAt DATETIME2 NULL,
    TrialUserID BIGINT NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME())
);
GO

CREATE TABLE admin.LeadsInfoTrialExtension (
    ExtendedByUserID BIGINT NULL,
    ExtensionDays INT NULL,
    LeadID BIGINT NULL,
    NewTrialExpiresAt DATETIME2 NULL,
    PreviousTrialExpiresAt DATETIME2 NULL,
    Reason NVARCHAR(MAX) NULL
);
GO

CREATE TABLE admin.LeadTrialPersona (
    LeadID BIGINT NULL,
    RoleLabel NVARCHAR(200) NULL,
    TrackKey NVARCHAR(200) NULL,
    UserID BIGINT NULL,
    Username NVARCHAR(256) NULL
);
GO

CREATE TABLE admin.LicenseActivation (
    ActivatedAt DATETIME2 NULL,
    ComponentID BIGINT NOT NULL,
    InstallationID NVARCHAR(200) NOT NULL,
    LicenseKey NVARCHAR(MAX) NULL,
    LicenseNumber NVARCHAR(50) NULL,
    Status NVARCHAR(50) NULL,
    ValidFrom DATETIME2 NULL,
    ValidUntil DATETIME2 NULL,
    CONSTRAINT PK_LicenseActivation PRIMARY KEY (ComponentID, InstallationID)
);
GO

CREATE TABLE admin.LicenseComponent (
    ComponentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ComponentKey NVARCHAR(200) NULL,
    ComponentName NVARCHAR(200) NULL,
    Description NVARCHAR(MAX) NULL,
    IsCore BIT NULL,
    SortOrder INT NULL,
    CONSTRAINT UQ_LicenseComponent_ComponentKey UNIQUE (ComponentKey)
);
GO

CREATE TABLE admin.LicenseComponentDependency (
    ComponentID BIGINT NOT NULL,
    Remarks NVARCHAR(MAX) NULL,
    RequiredComponentID BIGINT NOT NULL,
    CONSTRAINT PK_LicenseComponentDependency PRIMARY KEY (ComponentID, RequiredComponentID)
);
GO

CREATE TABLE admin.LicenseComponentRoute (
    ComponentID BIGINT NOT NULL,
    RoutePrefix NVARCHAR(200) NOT NULL,
    CONSTRAINT PK_LicenseComponentRoute PRIMARY KEY (ComponentID, RoutePrefix)
);
GO

CREATE TABLE admin.LicenseInstallation (
    InstallationID NVARCHAR(200) NOT NULL PRIMARY KEY,
    ActivatedAt DATETIME2 NULL,
    AssignmentID BIGINT NULL,
    CustomerID BIGINT NULL,
    SchoolAddress NVARCHAR(MAX) NULL,
    SchoolName NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL
);
GO

CREATE TABLE admin.MarketplaceDownload (
    AssignmentID BIGINT NULL,
    ContactEmail NVARCHAR(256) NULL,
    DownloadToken NVARCHAR(500) NULL,
    ExpiresAt DATETIME2 NULL,
    IssuedLicenseID BIGINT NULL,
    LicenseJson NVARCHAR(MAX) NULL,
    OrderID UNIQUEIDENTIFIER NOT NULL,
    PackageBlobPath NVARCHAR(1000) NULL,
    PackageLocalPath NVARCHAR(1000) NULL,
    PackageStatus NVARCHAR(50) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CONSTRAINT PK_MarketplaceDownload PRIMARY KEY (OrderID)
);
GO

CREATE TABLE admin.MarketplaceModulePrice (
    ComponentKey NVARCHAR(200) NOT NULL,
    IsBillable BIT NULL,
    MonthlyPriceUsd DECIMAL(18,2) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CONSTRAINT PK_MarketplaceModulePrice PRIMARY KEY (ComponentKey)
);
GO

CREATE TABLE admin.SaleCustomer (
    CustomerID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ContactEmail NVARCHAR(256) NULL,
    ContactName NVARCHAR(200) NULL,
    ContactPhone NVARCHAR(50) NULL,
    CreatedAt DATETIME2 NULL,
    CustomerCode NVARCHAR(50) NULL,
    CustomerStatus NVARCHAR(50) NULL,
    IsActive BIT NULL,
    LogoContent VARBINARY(MAX) NULL,
    LogoContentType NVARCHAR(50) NULL,
    NextDueDate DATE NULL,
    OtherInfo NVARCHAR(200) NULL,
    OutstandingBalance DECIMAL(18,2) NULL DEFAULT (0),
    PackageCode NVARCHAR(50) NULL,
    SchoolAddress NVARCHAR(MAX) NULL,
    SchoolName NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL
);
GO

CREATE TABLE admin.SalePackage (
    SalePackageID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreatedAt DATETIME2 NULL,
    Description NVARCHAR(MAX) NULL,
    PackageCode NVARCHAR(50) NULL,
    PackageName NVARCHAR(200) NULL,
    Status NVARCHAR(50) NULL,
    UpdatedAt DATETIME2 NULL,
    CONSTRAINT UQ_SalePackage_PackageCode UNIQUE (PackageCode)
);
GO

CREATE TABLE admin.SalePackageComponent (
    ComponentID BIGINT NOT NULL,
    SalePackageID BIGINT NOT NULL,
    CONSTRAINT PK_SalePackageComponent PRIMARY KEY (SalePackageID, ComponentID)
);
GO

CREATE TABLE admin.StripeCheckoutOrder (
    OrderID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    AssignmentID BIGINT NULL,
    BillingMode NVARCHAR(50) NULL,
    ComponentKeysJson NVARCHAR(MAX) NULL,
    ContactEmail NVARCHAR(256) NULL,
    Currency NVARCHAR(50) NULL,
    DeliveryMode NVARCHAR(50) NULL,
    LastEventType NVARCHAR(50) NULL,
    LeadID BIGINT NULL,
    LocalCustomerID BIGINT NULL,
    SalePackageID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    StripeCheckoutSessionID NVARCHAR(200) NULL,
    StripePaymentIntentID NVARCHAR(200) NULL,
    StripeSubscriptionId NVARCHAR(200) NULL,
    StudentCapacity INT NULL,
    TotalAmountCents BIGINT NULL,
    UpdatedAt DATETIME2 NULL
);
GO

CREATE TABLE admin.SystemSetting (
    SettingID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    IsEncrypted BIT NULL,
    Scope NVARCHAR(50) NULL,
    SettingKey NVARCHAR(200) NULL,
    SettingValue NVARCHAR(MAX) NULL,
    ValueType NVARCHAR(50) NULL,
    CONSTRAINT UQ_SystemSetting_SettingKey_Scope_CampusID UNIQUE (SettingKey, Scope, CampusID)
);
GO

CREATE TABLE admin.TrialJourneyProgress (
    CompletedAt DATETIME2 NULL,
    LastVisitedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    LeadID BIGINT NOT NULL,
    StartedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    Status NVARCHAR(50) NULL,
    StepKey NVARCHAR(200) NOT NULL,
    CONSTRAINT PK_TrialJourneyProgress PRIMARY KEY (LeadID, StepKey)
);
GO

CREATE TABLE admin.TrialJourneyStep (
    ControlGuidance NVARCHAR(MAX) NULL,
    EstimatedMinutes INT NULL,
    ExcelHint NVARCHAR(200) NULL,
    IsActive BIT NULL,
    Outcome NVARCHAR(200) NULL,
    PrerequisiteKeys NVARCHAR(200) NULL,
    Problem NVARCHAR(200) NULL,
    Route NVARCHAR(200) NULL,
    SortOrder INT NULL,
    StageKey NVARCHAR(200) NULL,
    StageTitle NVARCHAR(200) NULL,
    StepKey NVARCHAR(200) NOT NULL,
    Title NVARCHAR(200) NULL,
    UsesExcel BIT NULL,
    WhyItMatters NVARCHAR(200) NULL,
    CONSTRAINT PK_TrialJourneyStep PRIMARY KEY (StepKey)
);
GO

CREATE TABLE admin.TrialJourneyWorkItem (
    CompletedAt DATETIME2 NULL,
    LastVisitedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    LeadID BIGINT NOT NULL,
    ModuleKey NVARCHAR(200) NULL,
    StartedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    Status NVARCHAR(50) NULL,
    WorkItemKey NVARCHAR(200) NOT NULL,
    CONSTRAINT PK_TrialJourneyWorkItem PRIMARY KEY (LeadID, WorkItemKey)
);
GO

CREATE TABLE admin.VoiceCommandAudit (
    Accepted BIT NULL,
    CommandText NVARCHAR(MAX) NULL,
    CreatedAtUtc DATETIME2 NULL,
    FormID NVARCHAR(200) NULL,
    Language NVARCHAR(200) NULL,
    PlanJson NVARCHAR(MAX) NULL,
    Route NVARCHAR(200) NULL,
    UserID BIGINT NULL
);
GO

CREATE TABLE attendance.AttendanceSession (
    AttendanceSessionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AttendanceDate DATE NULL,
    AttendanceType NVARCHAR(50) NULL,
    CampusID BIGINT NULL,
    Remarks NVARCHAR(MAX) NULL,
    SubjectID BIGINT NULL
);
GO

CREATE TABLE attendance.StaffAttendance (
    AttendanceSessionID BIGINT NULL,
    InTime DATETIME2 NULL,
    StaffID BIGINT NULL,
    Status NVARCHAR(50) NULL
);
GO

CREATE TABLE attendance.StudentAttendance (
    StudentAttendanceID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AttendanceSessionID BIGINT NULL,
    MarkedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    SourceMethod NVARCHAR(200) NULL,
    Status NVARCHAR(50) NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE communication.Broadcast (
    BroadcastID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BroadcastType NVARCHAR(50) NULL,
    Channels NVARCHAR(50) NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByUserID BIGINT NULL,
    DeliveryMode NVARCHAR(50) NULL,
    MessageBody NVARCHAR(MAX) NULL,
    RecipientGroupID BIGINT NULL,
    ReviewedAt DATETIME2 NULL,
    ReviewedByUserID BIGINT NULL,
    ReworkComments NVARCHAR(MAX) NULL,
    RowVersion ROWVERSION NOT NULL,
    ScheduledAt DATETIME2 NULL,
    SourceRecordID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    Subject NVARCHAR(200) NULL,
    SubmittedAt DATETIME2 NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME())
);
GO

CREATE TABLE communication.BroadcastDecision (
    BroadcastID BIGINT NULL,
    BroadcastRecipientID BIGINT NULL,
    Comments NVARCHAR(MAX) NULL,
    DecidedByUserID BIGINT NULL,
    Decision NVARCHAR(50) NULL
);
GO

CREATE TABLE communication.BroadcastRecipient (
    BroadcastRecipientID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AttachmentStatus NVARCHAR(50) NULL DEFAULT (N'Pending'),
    BroadcastID BIGINT NULL,
    DocumentFileName NVARCHAR(200) NULL,
    DocumentSourceID BIGINT NULL,
    DocumentType NVARCHAR(50) NULL,
    ReviewComments NVARCHAR(MAX) NULL,
    ReviewedAt DATETIME2 NULL,
    ReviewedByUserID BIGINT NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE communication.LeaveApprovalStage (
    ActivatedAt DATETIME2 NULL,
    AssignedStaffID BIGINT NULL,
    CompletedAt DATETIME2 NULL,
    LeaveRequestID BIGINT NULL,
    StageKey NVARCHAR(200) NULL,
    StageOrder INT NULL,
    Status NVARCHAR(50) NULL
);
GO

CREATE TABLE communication.LeaveDecision (
    LeaveDecisionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Comments NVARCHAR(MAX) NULL,
    DecidedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    DecidedByUserID BIGINT NULL,
    Decision NVARCHAR(50) NULL,
    FromStatus NVARCHAR(50) NULL,
    LeaveRequestID BIGINT NULL,
    StageKey NVARCHAR(200) NULL,
    ToStatus NVARCHAR(50) NULL
);
GO

CREATE TABLE communication.LeaveDocument (
    LeaveDocumentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Content VARBINARY(MAX) NULL,
    ContentType NVARCHAR(50) NULL,
    FileName NVARCHAR(200) NULL,
    FileSizeBytes BIGINT NULL,
    LeaveRequestID BIGINT NULL,
    UploadedAt DATETIME2 NULL
);
GO

CREATE TABLE communication.LeaveProxyCoverage (
    LeaveProxyCoverageID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LeaveRequestID BIGINT NULL,
    ProxyStaffID BIGINT NULL,
    RespondedAt DATETIME2 NULL,
    RespondedByUserID BIGINT NULL,
    ResponseComments NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NULL
);
GO

CREATE TABLE communication.LeaveRequest (
    LeaveRequestID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CurrentStage NVARCHAR(50) NULL,
    DurationDays DECIMAL(18,2) NULL,
    FromDate DATE NULL,
    LeaveTypeID BIGINT NULL,
    Reason NVARCHAR(MAX) NULL,
    RequestedByPersonID BIGINT NULL,
    RequesterType NVARCHAR(50) NULL,
    ReviewedAt DATETIME2 NULL,
    RowVersion ROWVERSION NOT NULL,
    StaffID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    StudentID BIGINT NULL,
    SubmittedAt DATETIME2 NULL,
    ToDate DATE NULL
);
GO

CREATE TABLE communication.LeaveType (
    LeaveTypeID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AnnualEntitlementDays DECIMAL(18,2) NULL,
    AppliesToStaff BIT NULL,
    AppliesToStudent BIT NULL,
    EvidenceRequiredAfterDays DECIMAL(18,2) NULL,
    HODReviewAfterDays DECIMAL(18,2) NULL,
    IsActive BIT NULL,
    IsPaid BIT NULL,
    LeaveTypeCode NVARCHAR(50) NULL,
    LeaveTypeName NVARCHAR(200) NULL,
    RequiresEvidence BIT NULL,
    RequiresHrReview BIT NULL,
    RequiresPrincipalReview BIT NULL,
    TracksBalance BIT NULL,
    CONSTRAINT UQ_LeaveType_LeaveTypeCode UNIQUE (LeaveTypeCode)
);
GO

CREATE TABLE communication.NotificationQueue (
    NotificationID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Body NVARCHAR(MAX) NULL,
    Channel NVARCHAR(50) NULL,
    ErrorMessage NVARCHAR(MAX) NULL,
    ParentID BIGINT NULL,
    RecipientPersonID BIGINT NULL,
    ScheduledAt DATETIME2 NULL,
    SentAt DATETIME2 NULL,
    SourceModule NVARCHAR(200) NULL,
    SourceRecordID BIGINT NULL,
    StaffID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    StudentID BIGINT NULL,
    Subject NVARCHAR(200) NULL
);
GO

CREATE TABLE communication.ParentTeacherMessage (
    MessageID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MessageBody NVARCHAR(MAX) NULL,
    SenderUserID BIGINT NULL,
    SentAt DATETIME2 NULL,
    ThreadID BIGINT NULL
);
GO

CREATE TABLE communication.ParentTeacherThread (
    ThreadID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Channel NVARCHAR(50) NULL,
    CreatedAt DATETIME2 NULL,
    LastMessageAt DATETIME2 NULL,
    ParentID BIGINT NULL,
    StudentID BIGINT NULL,
    SubjectID BIGINT NULL,
    TeacherStaffID BIGINT NULL
);
GO

CREATE TABLE communication.PublicMessageReply (
    ReplyID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RepliedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    RepliedByPersonID BIGINT NULL,
    RepliedByStaffID BIGINT NULL,
    ReplyBody NVARCHAR(MAX) NULL,
    ThreadID BIGINT NULL
);
GO

CREATE TABLE communication.PublicMessageThread (
    ThreadID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    LastReplyAt DATETIME2 NULL,
    MessageBody NVARCHAR(MAX) NULL,
    SenderEmail NVARCHAR(256) NULL,
    SenderName NVARCHAR(200) NULL,
    SenderPhone NVARCHAR(50) NULL,
    Status NVARCHAR(50) NULL,
    Subject NVARCHAR(200) NULL
);
GO

CREATE TABLE communication.RecipientGroup (
    RecipientGroupID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByUserID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    GroupName NVARCHAR(200) NULL,
    IsActive BIT NULL,
    Purpose NVARCHAR(200) NULL,
    SectionID BIGINT NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CONSTRAINT UQ_RecipientGroup_GroupName UNIQUE (GroupName)
);
GO

CREATE TABLE communication.RecipientGroupMember (
    RecipientGroupMemberID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ContactName NVARCHAR(200) NULL,
    Email NVARCHAR(256) NULL,
    MemberType NVARCHAR(50) NULL,
    ParentID BIGINT NULL,
    Phone NVARCHAR(50) NULL,
    RecipientGroupID BIGINT NULL,
    StaffID BIGINT NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE communication.StaffLeaveEntitlement (
    EntitledDays DECIMAL(18,2) NULL,
    EntitlementYear INT NOT NULL,
    LeaveTypeID BIGINT NOT NULL,
    StaffID BIGINT NOT NULL,
    CONSTRAINT PK_StaffLeaveEntitlement PRIMARY KEY (StaffID, LeaveTypeID, EntitlementYear)
);
GO

CREATE TABLE communication.StaffLeaveLedger (
    CreatedByUserID BIGINT NULL,
    Days DECIMAL(18,2) NULL,
    EntitlementYear INT NULL,
    EntryType NVARCHAR(50) NULL,
    LeaveRequestID BIGINT NULL,
    LeaveTypeID BIGINT NULL,
    Notes NVARCHAR(MAX) NULL,
    StaffID BIGINT NULL
);
GO

CREATE TABLE content.GalleryItem (
    GalleryItemID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AssetID BIGINT NULL,
    CampusID BIGINT NULL,
    Description NVARCHAR(MAX) NULL,
    IsPublished BIT NULL,
    SortOrder INT NULL,
    Title NVARCHAR(200) NULL
);
GO

CREATE TABLE content.MediaAsset (
    AssetID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Checksum NVARCHAR(200) NULL,
    ContentType NVARCHAR(50) NULL,
    FileContent VARBINARY(MAX) NULL,
    FileName NVARCHAR(200) NULL,
    FileSizeBytes BIGINT NULL,
    IsPublic BIT NULL,
    OriginalFileName NVARCHAR(200) NULL,
    StoragePath NVARCHAR(1000) NULL,
    StorageProvider NVARCHAR(200) NULL,
    UploadedByUserID BIGINT NULL
);
GO

CREATE TABLE content.NoticeboardPost (
    NoticeID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ActionLabel NVARCHAR(200) NULL,
    ActionUrl NVARCHAR(1000) NULL,
    AssetID BIGINT NULL,
    Body NVARCHAR(MAX) NULL,
    CampusID BIGINT NULL,
    CreatedByStaffID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    IsPinned BIT NULL,
    IsPublished BIT NULL,
    PublishEnd DATETIME2 NULL,
    PublishStart DATETIME2 NULL,
    RecipientGroupID BIGINT NULL,
    SectionID BIGINT NULL,
    Title NVARCHAR(200) NULL
);
GO

CREATE TABLE content.NoticeboardPostView (
    NoticeViewID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    NoticeID BIGINT NULL,
    UserID BIGINT NULL,
    ViewedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CONSTRAINT UQ_NoticeboardPostView_NoticeID_UserID UNIQUE (NoticeID, UserID)
);
GO

CREATE TABLE content.WebsiteSetting (
    SettingID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IsPublic BIT NULL,
    SettingGroup NVARCHAR(200) NULL,
    SettingKey NVARCHAR(200) NULL,
    SettingValue NVARCHAR(200) NULL,
    CONSTRAINT UQ_WebsiteSetting_SettingKey UNIQUE (SettingKey)
);
GO

CREATE TABLE core.AcademicYear (
    AcademicYearID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EndDate DATE NULL,
    IsCurrent BIT NULL,
    StartDate DATE NULL,
    YearName NVARCHAR(200) NULL
);
GO

CREATE TABLE core.AdmissionRequest (
    AdmissionRequestID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AdmissionStatus NVARCHAR(50) NULL,
    DesiredCampusID BIGINT NULL,
    DesiredGradeLevelID BIGINT NULL,
    MonthlyFeeOffered DECIMAL(18,2) NULL,
    Notes NVARCHAR(MAX) NULL,
    PreviousSchool NVARCHAR(200) NULL,
    RequestDate DATE NULL,
    SourceType NVARCHAR(50) NULL
);
GO

CREATE TABLE core.Campus (
    CampusID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusCode NVARCHAR(50) NULL,
    CampusName NVARCHAR(200) NULL,
    City NVARCHAR(200) NULL,
    Country NVARCHAR(200) NULL,
    IsActive BIT NULL
);
GO

CREATE TABLE core.CampusWorkingDay (
    CampusID BIGINT NOT NULL,
    DayOfWeek TINYINT NOT NULL,
    CONSTRAINT PK_CampusWorkingDay PRIMARY KEY (CampusID, DayOfWeek)
);
GO

CREATE TABLE core.GradeLevel (
    GradeLevelID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GradeName NVARCHAR(200) NULL,
    IsActive BIT NULL,
    SortOrder INT NULL
);
GO

CREATE TABLE core.Parent (
    ParentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Education NVARCHAR(200) NULL,
    IsActive BIT NULL,
    MonthlyIncome DECIMAL(18,2) NULL,
    Occupation NVARCHAR(200) NULL,
    ParentCode NVARCHAR(50) NULL,
    PersonID BIGINT NULL,
    Profession NVARCHAR(200) NULL
);
GO

CREATE TABLE core.ParentStudent (
    ParentStudentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GuardianPriority INT NULL,
    IsActive BIT NULL,
    IsPrimaryGuardian BIT NULL,
    ParentID BIGINT NULL,
    RelationshipType NVARCHAR(50) NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE core.Person (
    PersonID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AddressLine1 NVARCHAR(200) NULL,
    BloodGroup NVARCHAR(200) NULL,
    DateOfBirth DATE NULL,
    Email NVARCHAR(256) NULL,
    FirstName NVARCHAR(200) NULL,
    Gender NVARCHAR(50) NULL,
    LastName NVARCHAR(200) NULL,
    NationalId NVARCHAR(200) NULL,
    PrimaryPhone NVARCHAR(50) NULL,
    Religion NVARCHAR(200) NULL,
    SecondaryPhone NVARCHAR(50) NULL
);
GO

CREATE TABLE core.Section (
    SectionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    Capacity INT NULL,
    DisciplineID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    IsActive BIT NULL,
    SectionName NVARCHAR(200) NULL
);
GO

CREATE TABLE core.Staff (
    StaffID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AvailabilityTime NVARCHAR(100) NULL,
    BaseSalary DECIMAL(18,2) NULL,
    BiometricEmployeeCode NVARCHAR(50) NULL,
    CampusID BIGINT NULL,
    DesignationID BIGINT NULL,
    EmploymentStatus NVARCHAR(50) NULL,
    IsActive BIT NULL,
    JoinDate DATE NULL,
    PersonID BIGINT NULL,
    PrimarySubjectID BIGINT NULL,
    SalaryMode NVARCHAR(50) NULL,
    StaffCode NVARCHAR(50) NULL
);
GO

CREATE TABLE core.StaffDesignation (
    DesignationID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DesignationName NVARCHAR(200) NULL,
    IsTeachingStaff BIT NULL,
    StaffCategory NVARCHAR(50) NULL
);
GO

CREATE TABLE core.Student (
    StudentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AdmissionDate DATE NULL,
    AdmissionNumber NVARCHAR(50) NULL,
    BarcodeValue NVARCHAR(200) NULL,
    Caste NVARCHAR(200) NULL,
    CurrentCampusID BIGINT NULL,
    CurrentGradeLevelID BIGINT NULL,
    CurrentSectionID BIGINT NULL,
    FeeDiscountPercent DECIMAL(18,2) NULL,
    HealthNotes NVARCHAR(MAX) NULL,
    IdentificationMark NVARCHAR(200) NULL,
    IsDeactivated BIT NULL,
    IsOrphan BIT NULL,
    OtherSpecialCategory NVARCHAR(50) NULL,
    PersonID BIGINT NULL,
    PreviousBoardRollNumber NVARCHAR(50) NULL,
    PreviousSchool NVARCHAR(200) NULL,
    RollNumberCurrent NVARCHAR(200) NULL,
    Status NVARCHAR(50) NULL,
    StudentCode NVARCHAR(50) NULL,
    TotalSiblings INT NULL
);
GO

CREATE TABLE core.StudentDocument (
    StudentDocumentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ContentType NVARCHAR(50) NULL,
    DocumentType NVARCHAR(50) NULL,
    FileContent VARBINARY(MAX) NULL,
    FileName NVARCHAR(200) NULL,
    FileSizeBytes BIGINT NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE core.StudentEnrollment (
    EnrollmentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    AdmissionDate DATE NULL,
    CampusID BIGINT NULL,
    ExitDate DATE NULL,
    ExitReason NVARCHAR(MAX) NULL,
    GradeLevelID BIGINT NULL,
    RollNumber NVARCHAR(50) NULL,
    SectionID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE core.StudentInquiry (
    InquiryID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DesiredCampusID BIGINT NULL,
    DesiredGradeLevelID BIGINT NULL,
    DesiredSectionID BIGINT NULL,
    InquiryDate DATE NULL,
    Message NVARCHAR(MAX) NULL,
    ParentEmail NVARCHAR(256) NULL,
    ParentName NVARCHAR(200) NULL,
    ParentPhone NVARCHAR(50) NULL,
    Status NVARCHAR(50) NULL,
    StudentName NVARCHAR(200) NULL
);
GO

CREATE TABLE core.StudentPromotion (
    PromotionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FromEnrollmentID BIGINT NULL,
    PromotedOn DATETIME2 NULL,
    Remarks NVARCHAR(MAX) NULL,
    StudentID BIGINT NULL,
    ToAcademicYearID BIGINT NULL,
    ToCampusID BIGINT NULL,
    ToGradeLevelID BIGINT NULL,
    ToSectionID BIGINT NULL
);
GO

CREATE TABLE core.StudentTransfer (
    TransferID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FromCampusID BIGINT NULL,
    FromEnrollmentID BIGINT NULL,
    Reason NVARCHAR(MAX) NULL,
    StudentID BIGINT NULL,
    ToCampusID BIGINT NULL,
    ToGradeLevelID BIGINT NULL,
    ToSectionID BIGINT NULL,
    TransferDate DATE NULL
);
GO

CREATE TABLE core.TransportationRoute (
    TransportationRouteID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    IsActive BIT NULL,
    RouteFee DECIMAL(18,2) NULL,
    RouteName NVARCHAR(200) NULL
);
GO

CREATE TABLE finance.AccountingPeriod (
    AccountingPeriodID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ClosedByStaffID BIGINT NULL,
    ClosedOn DATETIME2 NULL,
    EndDate DATE NULL,
    PeriodName NVARCHAR(200) NULL,
    StartDate DATE NULL,
    Status NVARCHAR(50) NULL
);
GO

CREATE TABLE finance.ApprovalDecision (
    ApprovalDecisionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApprovalRequestStageID BIGINT NULL,
    DecidedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    Decision NVARCHAR(50) NULL,
    DecisionByUserID BIGINT NULL,
    PermissionID BIGINT NULL,
    Remarks NVARCHAR(MAX) NULL
);
GO

CREATE TABLE finance.ApprovalPolicy (
    ApprovalPolicyID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByUserID BIGINT NULL,
    IsActive BIT NULL,
    MaxAmount DECIMAL(18,2) NULL,
    MinAmount DECIMAL(18,2) NULL,
    PolicyName NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    UpdatedByUserID BIGINT NULL,
    WorkflowType NVARCHAR(50) NULL
);
GO

CREATE TABLE finance.ApprovalPolicyStage (
    ApprovalStageID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApprovalPolicyID BIGINT NULL,
    CompletionMode NVARCHAR(50) NULL,
    MinimumApprovals INT NULL,
    SequenceNumber INT NULL,
    StageName NVARCHAR(200) NULL
);
GO

CREATE TABLE finance.ApprovalPolicyStagePermission (
    ApprovalStageID BIGINT NOT NULL,
    PermissionID BIGINT NOT NULL,
    CONSTRAINT PK_ApprovalPolicyStagePermission PRIMARY KEY (ApprovalStageID, PermissionID)
);
GO

CREATE TABLE finance.ApprovalRequest (
    ApprovalRequestID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Amount DECIMAL(18,2) NULL,
    ApprovalPolicyID BIGINT NULL,
    CampusID BIGINT NULL,
    CompletedAt DATETIME2 NULL,
    CurrentSequenceNumber INT NULL,
    EntityID BIGINT NULL,
    PayloadJson NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Pending'),
    SubmittedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    SubmittedByUserID BIGINT NULL,
    WorkflowType NVARCHAR(50) NULL
);
GO

CREATE TABLE finance.ApprovalRequestStage (
    ApprovalRequestStageID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApprovalRequestID BIGINT NULL,
    CompletedAt DATETIME2 NULL,
    CompletionMode NVARCHAR(50) NULL,
    MinimumApprovals INT NULL,
    SequenceNumber INT NULL,
    StageName NVARCHAR(200) NULL,
    Status NVARCHAR(50) NULL
);
GO

CREATE TABLE finance.ApprovalRequestStagePermission (
    ApprovalRequestStageID BIGINT NOT NULL,
    PermissionID BIGINT NOT NULL,
    CONSTRAINT PK_ApprovalRequestStagePermission PRIMARY KEY (ApprovalRequestStageID, PermissionID)
);
GO

CREATE TABLE finance.ChartOfAccount (
    AccountID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AccountCode NVARCHAR(50) NULL,
    AccountName NVARCHAR(200) NULL,
    AccountType NVARCHAR(50) NULL,
    AllowDirectPosting BIT NULL,
    IsActive BIT NULL,
    IsControlAccount BIT NULL,
    NormalBalance NVARCHAR(200) NULL,
    ParentAccountID BIGINT NULL,
    CONSTRAINT UQ_ChartOfAccount_AccountCode UNIQUE (AccountCode)
);
GO

CREATE TABLE finance.ExpenseCategory (
    ExpenseCategoryID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CategoryName NVARCHAR(200) NULL,
    ExpenseAccountID BIGINT NULL,
    IsActive BIT NULL
);
GO

CREATE TABLE finance.ExpenseTransaction (
    ExpenseID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Amount DECIMAL(18,2) NULL,
    CampusID BIGINT NULL,
    CreatedByStaffID BIGINT NULL,
    Description NVARCHAR(MAX) NULL,
    ExpenseCategoryID BIGINT NULL,
    ExpenseDate DATE NULL,
    PaymentMode NVARCHAR(50) NULL,
    PostedJournalEntryID BIGINT NULL,
    ReferenceNumber NVARCHAR(50) NULL,
    VendorName NVARCHAR(200) NULL
);
GO

CREATE TABLE finance.FamilyAccount (
    FamilyAccountID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreditLimit DECIMAL(18,2) NULL,
    CurrentBalance DECIMAL(18,2) NULL,
    FamilyCode NVARCHAR(50) NULL,
    IsActive BIT NULL,
    OpeningBalance DECIMAL(18,2) NULL,
    PrimaryParentID BIGINT NULL
);
GO

CREATE TABLE finance.FamilyAccountStudent (
    FamilyAccountID BIGINT NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE finance.FeeConcession (
    FeeConcessionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    ApprovedByUserID BIGINT NULL,
    ConcessionType NVARCHAR(50) NULL,
    FeeHeadID BIGINT NULL,
    IsActive BIT NULL,
    StudentID BIGINT NULL,
    Value DECIMAL(18,2) NULL,
    ValueType NVARCHAR(50) NULL
);
GO

CREATE TABLE finance.FeeHead (
    FeeHeadID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Category NVARCHAR(50) NULL,
    FeeHeadCode NVARCHAR(50) NULL,
    FeeHeadName NVARCHAR(200) NULL
);
GO

CREATE TABLE finance.FeeInvoice (
    InvoiceID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    BalanceAmount AS (TotalAmount - DiscountAmount - PaidAmount),
    CampusID BIGINT NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    DiscountAmount DECIMAL(18,2) NULL,
    DueDate DATE NULL,
    FeeInvoiceBatchID BIGINT NULL,
    GradeLevelID BIGINT NULL,
    InvoiceDate DATE NULL,
    InvoiceNumber NVARCHAR(50) NULL,
    Notes NVARCHAR(MAX) NULL,
    PaidAmount DECIMAL(18,2) NULL,
    PostedJournalEntryID BIGINT NULL,
    SectionID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    StudentID BIGINT NULL,
    TotalAmount DECIMAL(18,2) NULL
);
GO

CREATE TABLE finance.FeeInvoiceBatch (
    FeeInvoiceBatchID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    BatchNumber NVARCHAR(50) NULL,
    CampusID BIGINT NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByStaffID BIGINT NULL,
    DueDate DATE NULL,
    GradeLevelID BIGINT NULL,
    InvoiceDate DATE NULL,
    InvoiceMonth NVARCHAR(200) NULL,
    SectionID BIGINT NULL,
    Status NVARCHAR(50) NULL,
    TotalAmount DECIMAL(18,2) NULL,
    TotalInvoices INT NULL,
    TotalStudents INT NULL
);
GO

CREATE TABLE finance.FeeInvoiceLine (
    InvoiceLineID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description NVARCHAR(MAX) NULL,
    DiscountAmount DECIMAL(18,2) NULL,
    FeeHeadID BIGINT NULL,
    InvoiceID BIGINT NULL,
    NetAmount DECIMAL(18,2) NULL,
    Quantity DECIMAL(18,2) NULL,
    UnitAmount DECIMAL(18,2) NULL
);
GO

CREATE TABLE finance.FeePayment (
    PaymentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Notes NVARCHAR(MAX) NULL,
    PaidOn DATETIME2 NULL,
    PayerParentID BIGINT NULL,
    PaymentMode NVARCHAR(50) NULL,
    PaymentStatus NVARCHAR(50) NULL,
    PostedJournalEntryID BIGINT NULL,
    ReceiptNumber NVARCHAR(50) NULL,
    ReferenceNumber NVARCHAR(50) NULL,
    ReversalJournalEntryID BIGINT NULL,
    ReversalReason NVARCHAR(MAX) NULL,
    ReversedOn DATETIME2 NULL,
    StudentID BIGINT NULL,
    TotalPaid DECIMAL(18,2) NULL
);
GO

CREATE TABLE finance.FeePaymentAllocation (
    AmountApplied DECIMAL(18,2) NULL,
    InvoiceID BIGINT NULL,
    InvoiceLineID BIGINT NULL,
    PaymentID BIGINT NULL
);
GO

CREATE TABLE finance.FeeStructure (
    FeeStructureID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    Amount DECIMAL(18,2) NULL,
    CampusID BIGINT NULL,
    EffectiveFrom DATE NULL,
    EffectiveTo DATE NULL,
    FeeHeadID BIGINT NULL,
    Frequency NVARCHAR(50) NULL,
    GradeLevelID BIGINT NULL,
    IsActive BIT NULL,
    RouteID BIGINT NULL,
    SectionID BIGINT NULL
);
GO

CREATE TABLE finance.FinanceAuditEvent (
    FinanceAuditEventID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ActionName NVARCHAR(200) NULL,
    CampusID BIGINT NULL,
    DetailsJson NVARCHAR(MAX) NULL,
    EntityID BIGINT NULL,
    EntityType NVARCHAR(50) NULL,
    OccurredAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    PerformedByUserID BIGINT NULL
);
GO

CREATE TABLE finance.JournalEntry (
    JournalEntryID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    CreatedByStaffID BIGINT NULL,
    Description NVARCHAR(MAX) NULL,
    JournalDate DATE NULL,
    JournalNumber NVARCHAR(50) NULL,
    PostedOn DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    ReversalOfJournalEntryID BIGINT NULL,
    SourceID BIGINT NULL,
    SourceType NVARCHAR(50) NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Posted')
);
GO

CREATE TABLE finance.JournalLine (
    JournalLineID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AccountID BIGINT NULL,
    CreditAmount DECIMAL(18,2) NULL,
    DebitAmount DECIMAL(18,2) NULL,
    Description NVARCHAR(MAX) NULL,
    JournalEntryID BIGINT NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE finance.PayrollAuditEvent (
    PayrollAuditEventID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ActionName NVARCHAR(200) NULL,
    DetailsJson NVARCHAR(MAX) NULL,
    PayrollRunID BIGINT NULL,
    PerformedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    PerformedByUserID BIGINT NULL
);
GO

CREATE TABLE finance.PayrollComponent (
    PayrollComponentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApplyByDefault BIT NULL,
    CalculationType NVARCHAR(50) NULL,
    ComponentCode NVARCHAR(50) NULL,
    ComponentName NVARCHAR(200) NULL,
    ComponentType NVARCHAR(50) NULL,
    CreatedByUserID BIGINT NULL,
    DefaultValue DECIMAL(18,2) NULL,
    IsActive BIT NULL,
    IsTaxable BIT NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    UpdatedByUserID BIGINT NULL
);
GO

CREATE TABLE finance.PayrollRun (
    PayrollRunID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApprovalRequestID BIGINT NULL,
    ApprovedAt DATETIME2 NULL,
    CalculatedAt DATETIME2 NULL,
    CampusID BIGINT NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByUserID BIGINT NULL,
    DeductionAmount DECIMAL(18,2) NULL DEFAULT (0),
    EmployeeCount INT NULL DEFAULT (0),
    ExceptionCount INT NULL DEFAULT (0),
    GrossAmount DECIMAL(18,2) NULL DEFAULT (0),
    NetAmount DECIMAL(18,2) NULL DEFAULT (0),
    Notes NVARCHAR(MAX) NULL,
    PayrollMonth DATE NULL,
    RunNumber NVARCHAR(50) NULL,
    Status NVARCHAR(50) NULL,
    SubmittedAt DATETIME2 NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    UpdatedByUserID BIGINT NULL
);
GO

CREATE TABLE finance.PayrollRunStaff (
    PayrollRunStaffID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BasicSalary DECIMAL(18,2) NULL,
    DeductionAmount DECIMAL(18,2) NULL,
    ExceptionMessage NVARCHAR(MAX) NULL,
    GrossAmount DECIMAL(18,2) NULL,
    NetAmount DECIMAL(18,2) NULL,
    PayrollRunID BIGINT NULL,
    StaffID BIGINT NULL
);
GO

CREATE TABLE finance.PayrollRunStaffComponent (
    PayrollRunStaffComponentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Amount DECIMAL(18,2) NULL,
    ComponentCode NVARCHAR(50) NULL,
    ComponentName NVARCHAR(200) NULL,
    ComponentType NVARCHAR(50) NULL,
    PayrollComponentID BIGINT NULL,
    PayrollRunStaffID BIGINT NULL,
    SourceDescription NVARCHAR(MAX) NULL
);
GO

CREATE TABLE finance.PostingProfile (
    PostingProfileID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AccountID BIGINT NULL,
    CampusID BIGINT NULL,
    IsActive BIT NULL,
    ProfileKey NVARCHAR(200) NULL,
    UpdatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    UpdatedByUserID BIGINT NULL
);
GO

CREATE TABLE finance.StudentFeeAccount (
    StudentFeeAccountID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AcademicYearID BIGINT NULL,
    CurrentBalance DECIMAL(18,2) NULL,
    IsActive BIT NULL,
    OpeningBalance DECIMAL(18,2) NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE finance.StudentLedgerEntry (
    StudentLedgerEntryID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreditAmount DECIMAL(18,2) NULL,
    DebitAmount DECIMAL(18,2) NULL,
    Description NVARCHAR(MAX) NULL,
    EntryDate DATE NULL,
    EntryType NVARCHAR(50) NULL,
    JournalEntryID BIGINT NULL,
    ReferenceID BIGINT NULL,
    ReferenceNumber NVARCHAR(50) NULL,
    ReferenceType NVARCHAR(50) NULL,
    StudentID BIGINT NULL
);
GO

CREATE TABLE inventory.Category (
    CategoryID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CategoryName NVARCHAR(200) NULL,
    IsActive BIT NULL,
    ParentCategoryID BIGINT NULL
);
GO

CREATE TABLE inventory.GoodsReceipt (
    GoodsReceiptID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Notes NVARCHAR(MAX) NULL,
    PurchaseOrderID BIGINT NULL,
    ReceiptNumber NVARCHAR(50) NULL,
    ReceivedByUserID BIGINT NULL,
    ReceivedOn DATETIME2 NULL,
    Status NVARCHAR(50) NULL DEFAULT (N'Received'),
    WarehouseID BIGINT NULL
);
GO

CREATE TABLE inventory.GoodsReceiptLine (
    BatchNumber NVARCHAR(50) NULL,
    ExpiryDate DATE NULL,
    GoodsReceiptID BIGINT NULL,
    ProductID BIGINT NULL,
    PurchaseOrderLineID BIGINT NULL,
    ReceivedQuantity DECIMAL(18,2) NULL,
    UnitCost DECIMAL(18,2) NULL
);
GO

CREATE TABLE inventory.Product (
    ProductID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Barcode NVARCHAR(50) NULL,
    CategoryID BIGINT NULL,
    CostPrice DECIMAL(18,2) NULL,
    IsActive BIT NULL,
    ProductName NVARCHAR(200) NULL,
    ReorderLevel DECIMAL(18,2) NULL,
    SalePrice DECIMAL(18,2) NULL,
    SKU NVARCHAR(200) NULL,
    UnitName NVARCHAR(200) NULL
);
GO

CREATE TABLE inventory.PurchaseOrder (
    PurchaseOrderID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApprovalRequestID BIGINT NULL,
    ApprovedAt DATETIME2 NULL,
    CampusID BIGINT NULL,
    CreatedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CreatedByUserID BIGINT NULL,
    Notes NVARCHAR(MAX) NULL,
    OrderDate DATE NULL,
    PurchaseOrderNumber NVARCHAR(50) NULL,
    PurposeModule NVARCHAR(200) NULL,
    Status NVARCHAR(50) NULL,
    SubmittedAt DATETIME2 NULL,
    SupplierID BIGINT NULL,
    TotalAmount DECIMAL(18,2) NULL,
    WarehouseID BIGINT NULL
);
GO

CREATE TABLE inventory.PurchaseOrderLine (
    PurchaseOrderLineID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ProductID BIGINT NULL,
    PurchaseOrderID BIGINT NULL,
    Quantity DECIMAL(18,2) NULL,
    UnitCost DECIMAL(18,2) NULL
);
GO

CREATE TABLE inventory.SaleInvoice (
    SaleInvoiceID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BuyerType NVARCHAR(50) NULL,
    CampusID BIGINT NULL,
    CreatedByStaffID BIGINT NULL,
    CreatedByUserID BIGINT NULL,
    CustomerName NVARCHAR(200) NULL,
    DiscountAmount DECIMAL(18,2) NULL,
    GrandTotal DECIMAL(18,2) NULL,
    InvoiceNumber NVARCHAR(50) NULL,
    PaymentMethod NVARCHAR(200) NULL,
    PaymentStatus NVARCHAR(50) NULL,
    SaleDate DATE NULL,
    StaffID BIGINT NULL,
    StudentID BIGINT NULL,
    TaxAmount DECIMAL(18,2) NULL,
    TotalAmount DECIMAL(18,2) NULL,
    WarehouseID BIGINT NULL
);
GO

CREATE TABLE inventory.SaleInvoiceLine (
    SaleInvoiceLineID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LineTotal AS (CONVERT(DECIMAL(18,2), Quantity * UnitPrice)),
    ProductID BIGINT NULL,
    Quantity DECIMAL(18,2) NULL,
    SaleInvoiceID BIGINT NULL,
    UnitPrice DECIMAL(18,2) NULL
);
GO

CREATE TABLE inventory.StockBatch (
    StockBatchID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BatchNumber NVARCHAR(50) NULL,
    CostPrice DECIMAL(18,2) NULL,
    CurrentQty DECIMAL(18,2) NULL,
    ExpiryDate DATE NULL,
    OpeningQty DECIMAL(18,2) NULL,
    ProductID BIGINT NULL,
    WarehouseID BIGINT NULL
);
GO

CREATE TABLE inventory.StockMovement (
    MovementID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreatedByStaffID BIGINT NULL,
    MovementDate DATE NULL,
    MovementType NVARCHAR(50) NULL,
    Notes NVARCHAR(MAX) NULL,
    ProductID BIGINT NULL,
    Quantity DECIMAL(18,2) NULL,
    ReferenceID BIGINT NULL,
    ReferenceType NVARCHAR(50) NULL,
    UnitCost DECIMAL(18,2) NULL,
    WarehouseID BIGINT NULL
);
GO

CREATE TABLE inventory.StoreRequisition (
    StoreRequisitionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    Purpose NVARCHAR(200) NULL,
    RequestedByUserID BIGINT NULL,
    RequestedOn DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    RequisitionNumber NVARCHAR(50) NULL,
    Status NVARCHAR(50) NULL,
    WarehouseID BIGINT NULL
);
GO

CREATE TABLE inventory.StoreRequisitionLine (
    StoreRequisitionLineID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IssuedQuantity DECIMAL(18,2) NULL DEFAULT (0),
    ProductID BIGINT NULL,
    RequestedQuantity DECIMAL(18,2) NULL,
    StoreRequisitionID BIGINT NULL
);
GO

CREATE TABLE inventory.Supplier (
    SupplierID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Address NVARCHAR(MAX) NULL,
    ContactPerson NVARCHAR(200) NULL,
    Email NVARCHAR(256) NULL,
    IsActive BIT NULL,
    Phone NVARCHAR(50) NULL,
    SupplierName NVARCHAR(200) NULL
);
GO

CREATE TABLE inventory.Warehouse (
    WarehouseID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CampusID BIGINT NULL,
    IsActive BIT NULL,
    Location NVARCHAR(200) NULL,
    WarehouseName NVARCHAR(200) NULL
);
GO

CREATE TABLE security.AppRole (
    RoleID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description NVARCHAR(MAX) NULL,
    IsSystemRole BIT NULL,
    RoleName NVARCHAR(200) NULL,
    CONSTRAINT UQ_AppRole_RoleName UNIQUE (RoleName)
);
GO

CREATE TABLE security.AppUser (
    UserID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IsActive BIT NULL,
    IsLocked BIT NULL,
    MustChangePassword BIT NULL,
    PasswordHash NVARCHAR(500) NULL,
    PasswordSalt NVARCHAR(500) NULL,
    PersonID BIGINT NULL,
    Username NVARCHAR(256) NULL,
    CONSTRAINT UQ_AppUser_Username UNIQUE (Username)
);
GO

CREATE TABLE security.AppUserRole (
    UserRoleID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID BIGINT NULL,
    UserID BIGINT NULL,
    CONSTRAINT UQ_AppUserRole_UserID_RoleID UNIQUE (UserID, RoleID)
);
GO

CREATE TABLE security.Permission (
    PermissionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description NVARCHAR(MAX) NULL,
    ModuleName NVARCHAR(200) NULL,
    PermissionKey NVARCHAR(200) NULL,
    CONSTRAINT UQ_Permission_PermissionKey UNIQUE (PermissionKey)
);
GO

CREATE TABLE security.RefreshToken (
    RefreshTokenID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreatedAt DATETIME2 NULL,
    ExpiresAt DATETIME2 NULL,
    RevokedAt DATETIME2 NULL,
    TokenHash NVARCHAR(500) NULL,
    UserID BIGINT NULL
);
GO

CREATE TABLE security.RolePermission (
    RolePermissionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PermissionID BIGINT NULL,
    RoleID BIGINT NULL,
    CONSTRAINT UQ_RolePermission_RoleID_PermissionID UNIQUE (RoleID, PermissionID)
);
GO

CREATE TABLE security.UserCampusAccess (
    AssignedAt DATETIME2 NULL DEFAULT (SYSUTCDATETIME()),
    CampusID BIGINT NOT NULL,
    IsActive BIT NULL,
    UserID BIGINT NOT NULL,
    CONSTRAINT PK_UserCampusAccess PRIMARY KEY (UserID, CampusID)
);
GO

CREATE TABLE security.UserPermission (
    UserPermissionID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PermissionID BIGINT NULL,
    UserID BIGINT NULL,
    CONSTRAINT UQ_UserPermission_UserID_PermissionID UNIQUE (UserID, PermissionID)
);
GO
