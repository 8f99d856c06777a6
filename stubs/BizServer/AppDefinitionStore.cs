// Stand-in storage of the "biz" server: the AppDefinition rows in memory, keyed by AppId.
using HotChocolate;
using Talletro.Shared.Models;

namespace BizServer;

public class AppDefinitionStore
{
    private readonly List<AppDefinition> _Rows = [];

    /// <summary>
    /// Copies of the matching rows, ordered by each sort input in turn.
    /// </summary>
    public IEnumerable<AppDefinition> Find(AppDefinitionFilterInput? where, List<AppDefinitionSortInput>? order)
    {
        List<AppDefinition> rows;
        lock (_Rows)
            rows = _Rows.Where(r => where?.Matches(r) ?? true).Select(Copy).ToList();

        IOrderedEnumerable<AppDefinition>? sorted = null;
        foreach (var sort in order ?? [])
        {
            if (sort.AppId is { } appId)
                sorted = ThenBy(rows, sorted, r => r.AppId, appId);
            if (sort.SortOrder is { } sortOrder)
                sorted = ThenBy(rows, sorted, r => r.SortOrder, sortOrder);
        }
        return sorted ?? (IEnumerable<AppDefinition>)rows;
    }

    private static IOrderedEnumerable<AppDefinition> ThenBy<TKey>(List<AppDefinition> rows, IOrderedEnumerable<AppDefinition>? sorted, Func<AppDefinition, TKey> key, SortEnumType direction)
        => (sorted, direction) switch
        {
            (null, SortEnumType.Asc) => rows.OrderBy(key),
            (null, _) => rows.OrderByDescending(key),
            (_, SortEnumType.Asc) => sorted.ThenBy(key),
            _ => sorted.ThenByDescending(key),
        };

    /// <summary>
    /// Adds new AppIds and updates existing ones as allowed; nothing is written when one row fails.
    /// </summary>
    public int Write(List<AppDefinition?>? items, bool add, bool update)
    {
        lock (_Rows)
        {
            var rows = items?.OfType<AppDefinition>().ToList() ?? [];
            foreach (var item in rows)
            {
                var exists = _Rows.Any(r => r.AppId == item.AppId);
                if (exists && !update)
                    throw new GraphQLException($"AppDefinition '{item.AppId}' already exists.");
                if (!exists && !add)
                    throw new GraphQLException($"AppDefinition '{item.AppId}' does not exist.");
            }
            foreach (var item in rows)
            {
                _Rows.RemoveAll(r => r.AppId == item.AppId);
                _Rows.Add(Copy(item));
            }
            return rows.Count;
        }
    }

    public int Delete(List<AppDefinition?>? items)
    {
        lock (_Rows)
        {
            var rows = items?.OfType<AppDefinition>().ToList() ?? [];
            var missing = rows.FirstOrDefault(i => !_Rows.Any(r => r.AppId == i.AppId));
            if (missing is not null)
                throw new GraphQLException($"AppDefinition '{missing.AppId}' does not exist.");
            return rows.Sum(i => _Rows.RemoveAll(r => r.AppId == i.AppId));
        }
    }

    private static AppDefinition Copy(AppDefinition row) => new() { AppId = row.AppId, SortOrder = row.SortOrder };
}
