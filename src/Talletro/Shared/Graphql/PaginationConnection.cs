using Talletro.Shared.Models;

namespace Talletro.Shared.Graphql;

/// <summary>
/// A page of records as a cursor-paged GraphQL field returns it.
/// </summary>
public class PaginationConnection<T> where T : IModelBase
{
    public List<T>? Nodes { get; set; }
    public PageInfo? PageInfo { get; set; }
    public int TotalCount { get; set; }
    public List<PaginationEdge<T>>? Edges { get; set; }
}

public class PageInfo
{
    public bool HasNextPage { get; set; }
    public bool HasPreviousPage { get; set; }
    public string? StartCursor { get; set; }
    public string? EndCursor { get; set; }
}

public class PaginationEdge<T>
{
    public string? Cursor { get; set; }
    public T? Node { get; set; }
}

public static class PaginationConnectionExtensions
{
    /// <summary>
    /// The page's records as a traced collection, ready for a view to edit; a missing connection
    /// gives null.
    /// </summary>
    public static ModelCollection<T>? GetItems<T>(this PaginationConnection<T>? connection) where T : IModelBase
    {
        if (connection is null)
            return null;
        var items = new ModelCollection<T>(connection.Nodes ?? []);
        items.UseTraceDataChanges();
        return items;
    }
}
