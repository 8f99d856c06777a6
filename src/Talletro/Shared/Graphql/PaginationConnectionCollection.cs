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

    public PaginationConnection<T>? Get<T>() where T : IModelBase
        => _QueryNames.TryGetValue(typeof(T), out var queryName) && _Values.TryGetValue(queryName, out var value)
            ? value?.ToObject<PaginationConnection<T>>()
            : null;
}
