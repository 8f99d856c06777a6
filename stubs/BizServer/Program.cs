// Stand-in for the "biz" GraphQL server that the Talletro apps talk to (not part of this
// repository): HotChocolate over an in-memory list of AppDefinition rows that starts empty, behind
// one POST /graphql endpoint. Start it with: dotnet run --project stubs/BizServer -- --urls http://127.0.0.1:5080
using System.Text.Json;
using HotChocolate;
using HotChocolate.Execution;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace BizServer;

public static class BizServerApp
{
    /// <summary>
    /// Starts the server at the address given with --urls and returns once it listens; a port of
    /// 0 takes a free one, which app.Urls then names.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string[] args)
    {
        var executor = await new ServiceCollection()
            .AddSingleton<AppDefinitionStore>()
            .AddGraphQL()
            .AddQueryType<Query>()
            .AddMutationType<Mutation>()
            .ModifyPagingOptions(o => { o.DefaultPageSize = 1000; o.MaxPageSize = 1000; o.IncludeTotalCount = true; })
            .BuildRequestExecutorAsync();

        var app = WebApplication.CreateBuilder(args).Build();
        app.MapPost("/graphql", async (JsonElement body, CancellationToken cancellationToken) =>
        {
            var request = OperationRequestBuilder.New().SetDocument(body.GetProperty("query").GetString()!);
            if (body.TryGetProperty("operationName", out var operationName) && operationName.ValueKind == JsonValueKind.String)
                request.SetOperationName(operationName.GetString());
            if (body.TryGetProperty("variables", out var variables) && variables.ValueKind == JsonValueKind.Object)
                request.SetVariableValues(variables.GetRawText());
            var result = await executor.ExecuteAsync(request.Build(), cancellationToken);
            return Results.Content(result.ToJson(false), "application/json");
        });
        await app.StartAsync();
        return app;
    }

    public static async Task Main(string[] args) => await (await StartAsync(args)).WaitForShutdownAsync();
}
