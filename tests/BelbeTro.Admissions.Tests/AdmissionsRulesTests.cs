/*
 * Pins two admissions rules without a database. SetStatusAsync must store a status in its listed
 * spelling and refuse unlisted ones, and ParseNotes must split slash-separated notes into student,
 * parent and phone.
 */
using BelbeTro.Admissions.Application;
using NSubstitute;

namespace BelbeTro.Admissions.Tests;

public sealed class AdmissionsRulesTests
{
    [Fact]
    public async Task SetStatus_stores_the_listed_spelling_and_rejects_other_statuses_before_the_repository()
    {
        var repository = Substitute.For<IAdmissionsRepository>();
        // The stub answers only the canonical spelling, so " missing docs " must be trimmed and
        // re-cased before the repository call.
        repository.SetStatusAsync(7, "Missing Docs", Arg.Any<CancellationToken>()).Returns(true);
        var service = new AdmissionsService(repository);

        Assert.True(await service.SetStatusAsync(7, " missing docs ", CancellationToken.None));
        await Assert.ThrowsAsync<ArgumentException>(() => service.SetStatusAsync(7, "Rejected", CancellationToken.None));
        // Exactly one call in total shows "Rejected" was refused before reaching the repository.
        await repository.Received(1).SetStatusAsync(Arg.Any<long>(), Arg.Any<string>(), Arg.Any<CancellationToken>());
    }

    [Theory]
    [InlineData(null, "Unknown", "N/A", "N/A")]
    [InlineData("Ana /  / 555", "Ana", "N/A", "555")]
    [InlineData("Ana / Omar / 555 / extra", "Ana", "Omar", "555")]
    public void ParseNotes_splits_student_parent_phone_with_fallbacks(string? notes, string student, string parent, string phone)
    {
        // Null gives Unknown, N/A, N/A; a blank middle part falls back to N/A; anything past the
        // third part is ignored.
        Assert.Equal((student, parent, phone), AdmissionsRepository.ParseNotes(notes));
    }
}
