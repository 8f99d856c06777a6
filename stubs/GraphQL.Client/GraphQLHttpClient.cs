// Stand-in for GraphQL.Client.Http (not served): a client that POSTs each request as JSON to one
// endpoint.
using System.Text;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Serializer.Newtonsoft;

namespace GraphQL.Client.Http;

public class GraphQLHttpClient(string endPoint, NewtonsoftJsonSerializer serializer) : IGraphQLClient, IDisposable
{
    private readonly HttpClient _HttpClient = new();

    public Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(string query, object? variables = null, string? operationName = null,
        Func<TResponse>? defineResponseType = null, CancellationToken cancellationToken = default)
        => SendAsync<TResponse>(query, variables, operationName, cancellationToken);

    public Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(string query, object? variables = null, string? operationName = null,
        Func<TResponse>? defineResponseType = null, CancellationToken cancellationToken = default)
        => SendAsync<TResponse>(query, variables, operationName, cancellationToken);

    /// <summary>
    /// A GraphQL error comes back in the body, often with a non-success status, so the body is
    /// read whatever the status; only a body that is not a GraphQL response fails the HTTP way.
    /// </summary>
    private async Task<GraphQLResponse<TResponse>> SendAsync<TResponse>(string query, object? variables, string? operationName, CancellationToken cancellationToken)
    {
        using var content = new StringContent(serializer.SerializeRequest(query, variables, operationName), Encoding.UTF8, "application/json");
        using var response = await _HttpClient.PostAsync(endPoint, content, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode && !body.TrimStart().StartsWith('{'))
            response.EnsureSuccessStatusCode();
        return serializer.DeserializeResponse<TResponse>(body);
    }

    public void Dispose() => _HttpClient.Dispose();
}
