/*
 * Exercises the comment store reached through host.Comments against the shared migrated database.
 * Each test builds its own Host and a fresh container, creates comments linked to one or more
 * sample times of a new double series, and reads them back with FindAsync. The Creation record
 * implements the persistence interface directly, and Comment and Between shorten the creation and
 * criteria arguments. The tests cover lookup by id, interval filters with open bounds, updates,
 * deleting links at chosen times, and the exceptions for a comment with no times or an unknown id.
 */
using Lordetro.Em2s.TimeSeries.PostgreSql.Models;
using RallavikSystems.Em2s.TimeSeries;
using static Lordetro.Em2s.TimeSeries.PostgreSql.Tests.Host;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Tests;

[Collection(nameof(DatabaseCollection))]
public class CommentTests(DatabaseFixture database)
{
    /// <summary>
    /// Positional record that satisfies IDataSamplesCommentCreationPersistence, so tests can hand
    /// CreateAsync plain values; Times lists every sample time the comment is linked to.
    /// </summary>
    private sealed record Creation(string Type, string Message, DateTime CreatedDateTime, string CreatedBy, DateTime UpdatedDateTime,
        string UpdatedBy, IReadOnlyCollection<DateTime> Times) : IDataSamplesCommentCreationPersistence;

    /// <summary>
    /// Fixes type "note", author "ann" and both timestamps at At(12) for every created comment, so
    /// only the message and the linked times vary between calls; the update test relies on "ann"
    /// staying as CreatedBy.
    /// </summary>
    private static Creation Comment(string message, params DateTime[] times) => new("note", message, At(12), "ann", At(12), "ann", times);

    /// <summary>
    /// Criteria with a null id, so only the interval filters; a null bound leaves that side open.
    /// </summary>
    private static DataSamplesCommentCriteria Between(DateTime? start, DateTime? end) => new(null, new IntervalTime(start, end));

    [Fact]
    public async Task CreateAsyncLinksACommentToSeveralSampleTimesThatFindAsyncFindsByItsId()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();

        var id = await host.Comments.CreateAsync(container, series, Comment("spike", At(1), At(2)));
        // A second comment on the shared At(1) time checks that the id criterion, not the time,
        // decides which comments come back.
        await host.Comments.CreateAsync(container, series, Comment("other", At(1)));

        var found = await host.Comments.FindAsync(container, series, new DataSamplesCommentCriteria(id, new IntervalTime(null, null)));
        // Results are grouped per sample time, so one comment linked to two times yields two
        // entries; Order removes any dependence on row order.
        Assert.Equal([At(1), At(2)], found.Select(time => time.Time).Order());
        // Single on the first time's comments confirms that the "other" comment at At(1) was
        // filtered out by id.
        var comment = Assert.Single(found.First().Comments);
        Assert.Equal((id, "spike", "note", "ann", At(12)), (comment.Id, comment.Message, comment.Type, comment.CreatedBy, comment.CreatedDateTime));
    }

    [Fact]
    public async Task FindAsyncFindsTheCommentsWithinAnIntervalOrAllWhenBothBoundsAreNull()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        await host.Comments.CreateAsync(container, series, Comment("early", At(1)));
        await host.Comments.CreateAsync(container, series, Comment("late", At(5)));
        // Same container but a different series: FindAsync for series must not return "elsewhere"
        // even though it shares the At(1) time.
        await host.Comments.CreateAsync(container, Series<double>.New(), Comment("elsewhere", At(1)));

        var within = await host.Comments.FindAsync(container, series, Between(At(4), At(6)));
        var all = await host.Comments.FindAsync(container, series, Between(null, null));

        Assert.Equal("late", Assert.Single(Assert.Single(within).Comments).Message);
        // One open bound at a time: a start-only interval and then an end-only interval, each
        // matching just one of the two comments.
        Assert.Equal("late", Assert.Single(Assert.Single(await host.Comments.FindAsync(container, series, Between(At(4), null))).Comments).Message);
        Assert.Equal("early", Assert.Single(Assert.Single(await host.Comments.FindAsync(container, series, Between(null, At(2)))).Comments).Message);
        Assert.Equal(["early", "late"], all.OrderBy(time => time.Time).Select(time => Assert.Single(time.Comments).Message));
    }

    [Fact]
    public async Task UpdateAsyncChangesTheMessageTypeAndUpdateFields()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        var id = await host.Comments.CreateAsync(container, series, Comment("draft", At(1)));

        // The update carries only id, message, type and the update fields; the assertion below
        // also checks that CreatedBy keeps "ann" from creation.
        await host.Comments.UpdateAsync(new PostgreSqlDataSampleComment { Id = id, Message = "final", Type = "review", UpdatedBy = "bob", UpdatedDateTime = At(13) });

        var comment = Assert.Single(Assert.Single(await host.Comments.FindAsync(container, series, Between(null, null))).Comments);
        Assert.Equal(("final", "review", "bob", At(13), "ann"), (comment.Message, comment.Type, comment.UpdatedBy, comment.UpdatedDateTime, comment.CreatedBy));
    }

    [Fact]
    public async Task DeleteAsyncRemovesTheLinksAtTheGivenTimes()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();
        var series = Series<double>.New();
        var id = await host.Comments.CreateAsync(container, series, Comment("spike", At(1), At(2), At(3)));

        // Deletion names times for this comment, so only the link at At(2) survives and the
        // comment stays findable there.
        await host.Comments.DeleteAsync(container, series, new DataSamplesCommentDeletion(id, [At(1), At(3)]));

        Assert.Equal([At(2)], (await host.Comments.FindAsync(container, series, Between(null, null))).Select(time => time.Time));
    }

    [Fact]
    public async Task ACommentWithoutTimesOrAnUnknownCommentIsRefused()
    {
        var host = new Host(database);
        var container = await host.NewContainerAsync();

        // Comment with no times yields an empty Times collection, which CreateAsync refuses with
        // NoDataSampleToLinkForCommentException.
        await Assert.ThrowsAsync<NoDataSampleToLinkForCommentException>(() => host.Comments.CreateAsync(container, Series<double>.New(), Comment("alone")));
        // int.MaxValue serves as an id that none of the created comments is expected to have.
        await Assert.ThrowsAsync<DataSamplesCommentNotFoundException>(() => host.Comments.UpdateAsync(
            new PostgreSqlDataSampleComment { Id = int.MaxValue, Message = "m", Type = "t", UpdatedBy = "u", UpdatedDateTime = At(1) }));
    }
}
