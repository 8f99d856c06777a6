using Newtonsoft.Json.Linq;
using Talletro.Shared.Models;

namespace Talletro.Shared.Graphql;

/// <summary>
/// The answer to a batched query: one connection per requested type, found by the query name
/// that type was asked under.
/// </summary>
public class PaginationConnectionCollection
{
    private readonly Dictionary<Type, string> _QueryNames = [];
    private readonly Dictionary<string, JToken> _Values = [];

    public void SetQueryName(Type type, string queryName) => _QueryNames[type] = queryName;

    public void Set(KeyValuePair<string, JToken>[] values)
    {
        foreach (var (key, value) in values)
            _Values[key] = value;
    }

    /// <summary>
    /// The connection asked for under the given query name, or else under the last one its type
    /// was asked under, since one type can be asked for twice.
    /// </summary>
    public PaginationConnection<T>? Get<T>(string? queryName = null) where T : IModelBase
        => (queryName ?? _QueryNames.GetValueOrDefault(typeof(T))) is { } name && _Values.TryGetValue(name, out var value)
            ? value?.ToObject<PaginationConnection<T>>()
            : null;
}
