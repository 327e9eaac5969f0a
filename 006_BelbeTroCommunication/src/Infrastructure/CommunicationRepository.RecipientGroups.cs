/*
 * Manages recipient group members. Adding a contact runs one SQL batch that checks the group
 * exists and inserts the member, then reloads the group's members so the new one comes back in the
 * same computed shape as a listing. Both deletes return true only when at least one row was
 * removed. The member loader works out the name, detail and contact text for each member from its
 * MemberType.
 */
using Dapper;
using BelbeTro.Communication.Contracts;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository
{
    /// <summary>Adds a manually entered external contact to a recipient group.</summary>
    public async Task<RecipientGroupMemberResponse> AddRecipientGroupContactAsync(
      long recipientGroupId,
      AddRecipientGroupContactRequest request,
      CancellationToken cancellationToken)
    {
        // The opened connection is used only for the insert and is disposed when the method ends.
        // The reload afterwards goes through the base QueryAsync helper.
        using var connection = await this.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // THROW 51120 stops the batch before the insert when the group id is absent. NULLIF stores
        // an empty phone or email as NULL, so a value of "   " that trims to "" is saved as NULL.
        const string command =
            """
            IF NOT EXISTS(SELECT 1 FROM communication.RecipientGroup WHERE RecipientGroupID=@RecipientGroupId)
                THROW 51120,'Recipient group was not found.',1;
            INSERT INTO communication.RecipientGroupMember(RecipientGroupID,MemberType,ContactName,Phone,Email)
            OUTPUT INSERTED.RecipientGroupMemberID
            VALUES(@RecipientGroupId,N'Contact',@Name,NULLIF(@Phone,N''),NULLIF(@Email,N''));
            """;
        // Name.Trim() requires a non-null Name, while a null Phone or Email passes through as
        // null. The OUTPUT clause makes the scalar result the new RecipientGroupMemberID.
        long memberId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            command, new { RecipientGroupId = recipientGroupId, Name = request.Name.Trim(), Phone = request.Phone?.Trim(),
                Email = request.Email?.Trim() }, flags: CommandFlags.Buffered, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Reloading the members gives the new member the same Name, Detail and Contact values the
        // listing computes. Single throws unless exactly one loaded member has the inserted id.
        return (await this.LoadRecipientGroupMembersAsync(recipientGroupId, cancellationToken).ConfigureAwait(false))
            .Single(member => member.RecipientGroupMemberId == memberId);
    }

    public async Task<bool> DeleteRecipientGroupMemberAsync(
      long recipientGroupId,
      long recipientGroupMemberId,
      CancellationToken cancellationToken)
    {
        // Matching on both ids means a member id that belongs to another group deletes nothing,
        // and the method returns false.
        const string command = "DELETE FROM communication.RecipientGroupMember WHERE RecipientGroupID=@RecipientGroupId AND RecipientGroupMemberID=@RecipientGroupMemberId;";
        return await this.ExecuteAsync(command, new { RecipientGroupId = recipientGroupId, RecipientGroupMemberId = recipientGroupMemberId }, cancellationToken).ConfigureAwait(false) > 0;
    }

    public async Task<bool> DeleteRecipientGroupAsync(long recipientGroupId, CancellationToken cancellationToken)
    {
        const string command = "DELETE FROM communication.RecipientGroup WHERE RecipientGroupID=@RecipientGroupId;";
        // A positive affected count counts as deleted, so an unknown group id yields false.
        return await this.ExecuteAsync(command, new { RecipientGroupId = recipientGroupId }, cancellationToken).ConfigureAwait(false) > 0;
    }

    private async Task<IReadOnlyCollection<RecipientGroupMemberResponse>> LoadRecipientGroupMembersAsync(
        long recipientGroupId,
        CancellationToken cancellationToken)
    {
        // MemberId is the first non-null of the student, parent and staff ids, which is NULL for
        // Contact rows. Any MemberType other than Student, Parent or Contact falls into the ELSE
        // branches and is read as staff. For a Contact, a phone P and email E give "P | E", and a
        // phone alone gives "P". Student and Parent show PrimaryPhone, falling back to Email.
        // Results are ordered by MemberType, then by the computed Name.
        const string query =
            """
            SELECT member.RecipientGroupMemberID AS RecipientGroupMemberId,member.MemberType,COALESCE(member.StudentID,member.ParentID,member.StaffID) AS MemberId,
            CASE member.MemberType
             WHEN N'Student' THEN LTRIM(RTRIM(CONCAT(studentPerson.FirstName,N' ',ISNULL(studentPerson.LastName,N''))))
             WHEN N'Parent' THEN LTRIM(RTRIM(CONCAT(parentPerson.FirstName,N' ',ISNULL(parentPerson.LastName,N''))))
             WHEN N'Contact' THEN member.ContactName
             ELSE LTRIM(RTRIM(CONCAT(staffPerson.FirstName,N' ',ISNULL(staffPerson.LastName,N'')))) END AS Name,
            CASE member.MemberType
             WHEN N'Student' THEN CONCAT(student.StudentCode,N' | ',ISNULL(grade.GradeName,N''),N' ',ISNULL(section.SectionName,N''))
             WHEN N'Parent' THEN parent.ParentCode
             WHEN N'Contact' THEN N'Custom contact'
             ELSE CONCAT(staff.StaffCode,N' | ',designation.DesignationName) END AS Detail,
            CASE member.MemberType WHEN N'Student' THEN COALESCE(studentPerson.PrimaryPhone,studentPerson.Email)
             WHEN N'Parent' THEN COALESCE(parentPerson.PrimaryPhone,parentPerson.Email)
             WHEN N'Contact' THEN CONCAT(ISNULL(member.Phone,N''),CASE WHEN member.Phone IS NOT NULL AND member.Email IS NOT NULL THEN N' | ' ELSE N'' END,ISNULL(member.Email,N''))
             ELSE COALESCE(staffPerson.PrimaryPhone,staffPerson.Email) END AS Contact
            FROM communication.RecipientGroupMember member
            LEFT JOIN core.Student student ON student.StudentID=member.StudentID
            LEFT JOIN core.Person studentPerson ON studentPerson.PersonID=student.PersonID
            LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=student.CurrentGradeLevelID
            LEFT JOIN core.Section section ON section.SectionID=student.CurrentSectionID
            LEFT JOIN core.Parent parent ON parent.ParentID=member.ParentID
            LEFT JOIN core.Person parentPerson ON parentPerson.PersonID=parent.PersonID
            LEFT JOIN core.Staff staff ON staff.StaffID=member.StaffID
            LEFT JOIN core.Person staffPerson ON staffPerson.PersonID=staff.PersonID
            LEFT JOIN core.StaffDesignation designation ON designation.DesignationID=staff.DesignationID
            WHERE member.RecipientGroupID=@RecipientGroupId
            ORDER BY member.MemberType,Name;
            """;
        // The rows are materialised once with ToArray, so both the caller and the Single lookup in
        // the add method read the same collection.
        return (await this.QueryAsync<RecipientGroupMemberResponse>(query, new { RecipientGroupId = recipientGroupId }, cancellationToken).ConfigureAwait(false)).ToArray();
    }
}
