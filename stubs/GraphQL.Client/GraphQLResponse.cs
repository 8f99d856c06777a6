// Stand-in for GraphQL.Primitives (not served): the response shape the client reads.
namespace GraphQL;

/// <summary>
/// The "data" and "errors" members of a GraphQL response body.
/// </summary>
public class GraphQLResponse<T>
{
    public T Data { get; set; } = default!;
    public GraphQLError[]? Errors { get; set; }
}

public class GraphQLError
{
    public string Message { get; set; } = string.Empty;
}
