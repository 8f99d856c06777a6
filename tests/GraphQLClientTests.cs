/*
 * Runs GraphQLClient against the fixture's live server for reads, paging, batched queries, saves
 * and server errors. It also runs the client against a silent TCP listener to check busy state,
 * cancellation and disposal. Each test seeds rows under its own prefix and filters on that prefix,
 * because the whole class shares one server whose data persists between tests.
 */
using System.Net;
using System.Net.Sockets;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;

namespace Talletro.Client.Tests;

public class GraphQLClientTests(BizServerFixture server) : IClassFixture<BizServerFixture>
{
    [Fact]
    public async Task GetItemReadsOneRecordWithTrackingOn()
    {
        var client = await server.Seeded(("one-A", 1), ("one-B", 2));

        var item = await client.GetItem<AppDefinition>().FirstOrDefault(x => x.AppId == "one-B");
        // A filter that matches nothing yields null. FirstOrDefault with a fallback returns that
        // same instance, even when a variable is added with a name only.
        var missing = await client.GetItem<AppDefinition>().Where(x => x.AppId == "none").Query();
        var fallback = new AppDefinition();
        var unsetVariable = await client.GetItem<AppDefinition>().AddVariable("unset").FirstOrDefault(x => x.AppId == "none", fallback);

        Assert.Equal(2, item!.SortOrder);
        Assert.Null(missing);
        Assert.Same(fallback, unsetVariable);
        // Records read by GetItem are tracked, so an edit marks the record Modified.
        item.SortOrder = 3;
        Assert.Equal(ModelState.Modified, item.ModelState);
    }

    [Fact]
    public async Task GetItemsReadsAPageWithItsInfo()
    {
        var client = await server.Seeded(("page-C", 1), ("page-A", 1), ("page-B", 0), ("page-D", 5));
        // The filter keeps page- rows with SortOrder below 5 (B 0, C 1, A 1). Sorting by
        // SortOrder, then AppId descending, gives B, C, A, and first 2 takes B and C.
        var context = client.GetItems<AppDefinition>()
            .Where(x => x.AppId!.StartsWith("page-") && !(x.SortOrder >= 5))
            .OrderBy(new SortInput(nameof(AppDefinition.SortOrder)), new SortInput(nameof(AppDefinition.AppId), SortEnumType.DESC))
            .Pagging(first: 2, withEdge: true);

        var items = await context.Select(x => x.AppId!);

        Assert.Equal(["page-B", "page-C"], items!.Select(i => i.AppId));
        // TotalCount counts all three matches, not just the page, which is why HasNextPage is
        // true.
        Assert.Equal((3, true, false), (context.Connection!.TotalCount, context.Connection.PageInfo!.HasNextPage, context.Connection.PageInfo.HasPreviousPage));
        Assert.Equal("page-C", context.Connection.Edges![1].Node!.AppId);
        // Paging after EndCursor fetches the one remaining row, A.
        var next = await context.Pagging(first: 2, after: context.Connection.PageInfo.EndCursor).Query();
        Assert.Equal(["page-A"], next!.Select(i => i.AppId));
        Assert.Empty(items!.GetChanges());
    }

    [Fact]
    public async Task BatchSendsOneQueryForSeveralContexts()
    {
        var client = await server.Seeded(("batch-A", 7), ("batch-B", 8));

        // Both contexts go out in one request, with sizes 1 and 2 feeding the first argument. The
        // first result is read by its field name, and the split one with no name given.
        var result = await client.GetItems(
            client.GetItems<AppDefinition>().Where(x => x.AppId!.StartsWith("batch-")).AddVariable("size", 1, "first"),
            client.GetItems<AppDefinition>().UseSplitQuery().Where(x => x.AppId!.StartsWith("batch-")).AddVariable("size", 2, "first").OrderBy(new SortInput(nameof(AppDefinition.AppId), SortEnumType.DESC)));

        Assert.Equal(["batch-A"], result.Get<AppDefinition>("appDefinitions").GetItems()!.Select(i => i.AppId));
        Assert.Equal(["batch-B", "batch-A"], result.Get<AppDefinition>().GetItems()!.Select(i => i.AppId));
    }

    [Fact]
    public async Task SaveSendsAddedEditedAndRemovedRecords()
    {
        var client = await server.Seeded(("save-A", 1), ("save-B", 2), ("save-C", 3));
        var context = client.GetItems<AppDefinition>().Where(x => x.AppId!.StartsWith("save-")).OrderBy(new SortInput(nameof(AppDefinition.AppId)));
        var items = (await context.Query())!;
        items.Add(new AppDefinition { AppId = "save-D", SortOrder = 4 });
        items[0].SortOrder = 10;
        items.Remove(items[1]);

        // The add, the edit and the delete go out together. Re-running the context then shows A at
        // 10, B gone and D added.
        Assert.True(await client.SaveItems(items.GetChanges()));
        Assert.Equal([("save-A", 10), ("save-C", 3), ("save-D", 4)], (await context.Query())!.Select(i => (i.AppId, i.SortOrder)));

        // With addWithUpdate, SaveItem creates a record that does not exist yet.
        Assert.True(await client.SaveItem(new AppDefinition { AppId = "save-E" }, addWithUpdate: true));
        Assert.True(await client.DeleteItem(new AppDefinition { AppId = "save-A" }));
        Assert.Equal(["save-C", "save-D", "save-E"], (await context.Query())!.Select(i => i.AppId));
    }

    [Fact]
    public async Task ServerErrorComesBackAsException()
    {
        var client = await server.Seeded(("error-A", 1));

        var items = Rows.Loaded();
        items.Add(new AppDefinition { AppId = "error-A" });

        // Adding an existing AppId and updating a missing one each come back as a plain Exception
        // carrying the server's message, and IsBusy ends false.
        var added = await Assert.ThrowsAsync<Exception>(() => client.SaveItems(items.GetChanges()));
        var updated = await Assert.ThrowsAsync<Exception>(() => client.SaveItem(new AppDefinition { AppId = "error-X" }));
        var query = await Assert.ThrowsAsync<Exception>(() => client.SendQueryAsync("{ nothing }"));

        Assert.Equal("AppDefinition 'error-A' already exists.", added.Message);
        Assert.Equal("AppDefinition 'error-X' does not exist.", updated.Message);
        Assert.Contains("nothing", query.Message);
        Assert.False(client.IsBusy);
    }

    [Fact]
    public async Task BusyWhileInFlightCancelAndDispose()
    {
        // A listener that never replies keeps requests pending, so the busy and cancel paths can
        // be observed.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var client = new GraphQLClient { Client = new GraphQLHttpClient($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/graphql", new NewtonsoftJsonSerializer()) };
        var busy = new List<bool>();
        // Two overlapping requests are expected to flip IsBusy only once each way: true, then
        // false.
        client.PropertyChanged += (_, e) => busy.Add(client.IsBusy);

        var list = client.GetItems<AppDefinition>().Query();
        var single = client.GetItem<AppDefinition>().Query();
        Assert.True(client.IsBusy);
        client.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => list);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => single);
        Assert.False(client.IsBusy);
        Assert.Equal([true, false], busy);

        var late = client.SendQueryAsync("{ appDefinitions { totalCount } }");
        // CancelAfter cancels a request that is already in flight once the delay ends.
        client.CancelAfter(TimeSpan.FromMilliseconds(50));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => late);

        client.Dispose();
        silent.Stop();
        // After Dispose, Client is null and the calls below return null instead of throwing.
        Assert.Null(client.Client);
        Assert.Null(await client.SendQueryAsync("{ appDefinitions { totalCount } }"));
        Assert.Null(await client.SaveItem(new AppDefinition { AppId = "x" }));
        Assert.Null(await client.GetItems<AppDefinition>().Query());
    }
}
