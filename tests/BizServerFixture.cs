/*
 * Starts the BizServer app once per test class on a loopback port that the OS picks (port 0), and
 * hands tests GraphQL clients aimed at it. Seeded writes rows through the same save path that the
 * tests check.
 */
using BizServer;
using Microsoft.AspNetCore.Builder;

namespace Talletro.Client.Tests;

/// <summary>
/// The server stand-in on a free loopback port, empty at start, for one test class.
/// </summary>
public class BizServerFixture : IAsyncLifetime
{
    WebApplication? _App;

    /// <summary>
    /// Valid only after InitializeAsync has run. With port 0, the bound address holds the real
    /// port.
    /// </summary>
    public string Url => _App!.Urls.First() + "/graphql";

    public AppInfo AppInfo => new("test", "Test", [new ServerInfo("biz", Url)]);

    public GraphQLClient NewClient() => new() { Client = new GraphQLClientFactory(AppInfo).CreateGraphQLClient("biz") };

    public async Task<GraphQLClient> Seeded(params (string AppId, int SortOrder)[] rows)
    {
        var client = NewClient();
        var bag = new GraphQLMutationBag();
        bag.UpdateItems(rows.Select(r => new AppDefinition { AppId = r.AppId, SortOrder = r.SortOrder }), addWithUpdate: true);
        await client.SaveItems(bag);
        return client;
    }

    public async Task InitializeAsync() => _App = await BizServerApp.StartAsync(["--urls", "http://127.0.0.1:0"]);

    public async Task DisposeAsync() => await _App!.DisposeAsync();
}
