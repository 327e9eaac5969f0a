/*
 * Routable component state for the page at /communication/{Workspace} and
 * /communication/{Workspace}/{Action}, held in private fields: location filters, a scheduled time,
 * recipient-group and broadcast selections, channel and provider flags, busy flags and homework
 * form values.
 */
using System.Net.Http.Headers;
using BelbeTro.Web.Client;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages
{
    [Route("/communication/{Workspace}")]
    [Route("/communication/{Workspace}/{Action}")]
    public partial class CommunicationWorkspace : ComponentBase
    {
        private string? initializedRoute;
        private long? campusId;
        private long? gradeId;
        private long? sectionId;
        private DateTime? scheduledFor;
        private long? selectedRecipientGroupId;
        private long? editingGroupId;
        private bool isSavingGroup;
        /// <summary>
        /// Email starts selected and WhatsApp unselected, since sendEmail is initialized to true
        /// while sendWhatsApp keeps the bool default of false.
        /// </summary>
        private bool sendEmail = true;
        private bool sendWhatsApp;
        private bool feedbackIsError;
        private long? broadcastSourceRecordId;
        private BroadcastResponse? savedBroadcast;
        private BroadcastResponse? selectedBroadcast;
        private BroadcastRecipientResponse? previewRecipient;
        private PrintableResultCardResponse? previewResultCard;
        private bool isLoadingAttachment;
        private BroadcastRecipientResponse? rejectingRecipient;
        private bool isSavingBroadcast;
        private bool isStartingBroadcast;
        private bool isCancellingBroadcast;
        /// <summary>
        /// None of the three provider flags has an initializer, so each starts false.
        /// </summary>
        private bool emailProviderEnabled;
        private bool whatsAppProviderEnabled;
        private bool smsProviderEnabled;
        private long? editingHomeworkId;
        /// <summary>
        /// These three ids are plain longs, unlike the nullable section and subject ids, so they
        /// start at 0 rather than null.
        /// </summary>
        private long homeworkAcademicYearId;
        private long homeworkCampusId;
        private long homeworkGradeId;
        private long? homeworkSectionId;
        private long? homeworkSubjectId;
        private DateTime? homeworkDueDate;
        /// <summary>
        /// Homework starts as published because this field is initialized to true.
        /// </summary>
        private bool homeworkIsPublished = true;
        private bool isSavingHomework;
        private HomeworkAssignmentFileRequest? homeworkFile;
        private string? existingHomeworkFileName;
    }
}
