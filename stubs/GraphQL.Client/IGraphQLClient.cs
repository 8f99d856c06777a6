// Stand-in for GraphQL.Client.Abstractions (not served): the send calls in the form the client
// makes them.
namespace GraphQL.Client.Abstractions;

public interface IGraphQLClient
{
    /// <summary>
    /// Sends a query; defineResponseType only fixes TResponse, as with an anonymous type.
    /// </summary>
    Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(string query, object? variables = null, string? operationName = null,
        Func<TResponse>? defineResponseType = null, CancellationToken cancellationToken = default);

    Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(string query, object? variables = null, string? operationName = null,
        Func<TResponse>? defineResponseType = null, CancellationToken cancellationToken = default);
}
