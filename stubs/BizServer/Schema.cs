// Stand-in schema of the "biz" server for AppDefinition: the query and mutation fields, filter and
// sort inputs that the client writes, applied for real to the in-memory rows.
using HotChocolate;
using HotChocolate.Types;
using Talletro.Shared.Models;

namespace BizServer;

public class Query
{
    [UsePaging(IncludeTotalCount = true)]
    public IEnumerable<AppDefinition> GetAppDefinitions(AppDefinitionFilterInput? where, List<AppDefinitionSortInput>? order, [Service] AppDefinitionStore store)
        => store.Find(where, order);

    /// <summary>
    /// What the client asks for with UseSplitQuery; in memory there is nothing to split.
    /// </summary>
    [UsePaging(IncludeTotalCount = true)]
    public IEnumerable<AppDefinition> GetAppDefinitionsAsSplitQuery(AppDefinitionFilterInput? where, List<AppDefinitionSortInput>? order, [Service] AppDefinitionStore store)
        => GetAppDefinitions(where, order, store);

    public AppDefinition? GetAppDefinition(AppDefinitionFilterInput? where, [Service] AppDefinitionStore store)
        => store.Find(where, null).FirstOrDefault();
}

/// <summary>
/// Each mutation answers the number of rows it wrote; a row it cannot write fails the whole call
/// with a GraphQL error.
/// </summary>
public class Mutation
{
    public int AddAppDefinitions(List<AppDefinition?>? items, [Service] AppDefinitionStore store) => store.Write(items, add: true, update: false);

    public int UpdateAppDefinitions(List<AppDefinition?>? items, [Service] AppDefinitionStore store) => store.Write(items, add: false, update: true);

    public int AddOrUpdateAppDefinitions(List<AppDefinition?>? items, [Service] AppDefinitionStore store) => store.Write(items, add: true, update: true);

    public int DeleteAppDefinitions(List<AppDefinition?>? items, [Service] AppDefinitionStore store) => store.Delete(items);
}

public class AppDefinitionFilterInput
{
    public List<AppDefinitionFilterInput>? And { get; set; }
    public List<AppDefinitionFilterInput>? Or { get; set; }
    public StringOperationFilterInput? AppId { get; set; }
    public IntOperationFilterInput? SortOrder { get; set; }

    public bool Matches(AppDefinition row)
        => (And?.All(f => f.Matches(row)) ?? true)
            && (Or?.Any(f => f.Matches(row)) ?? true)
            && (AppId?.Matches(row.AppId) ?? true)
            && (SortOrder?.Matches(row.SortOrder) ?? true);
}

/// <summary>
/// HotChocolate's string filter also offers in and nin lists; this stub has neither.
/// </summary>
public class StringOperationFilterInput
{
    public string? Eq { get; set; }
    public string? Neq { get; set; }
    public string? Contains { get; set; }
    [GraphQLName("ncontains")] public string? NotContains { get; set; }
    public string? StartsWith { get; set; }
    [GraphQLName("nstartsWith")] public string? NotStartsWith { get; set; }
    public string? EndsWith { get; set; }
    [GraphQLName("nendsWith")] public string? NotEndsWith { get; set; }

    public bool Matches(string? value)
    {
        var text = value ?? string.Empty;
        return (Eq is null || value == Eq) && (Neq is null || value != Neq)
            && (Contains is null || text.Contains(Contains, StringComparison.Ordinal))
            && (NotContains is null || !text.Contains(NotContains, StringComparison.Ordinal))
            && (StartsWith is null || text.StartsWith(StartsWith, StringComparison.Ordinal))
            && (NotStartsWith is null || !text.StartsWith(NotStartsWith, StringComparison.Ordinal))
            && (EndsWith is null || text.EndsWith(EndsWith, StringComparison.Ordinal))
            && (NotEndsWith is null || !text.EndsWith(NotEndsWith, StringComparison.Ordinal));
    }
}

/// <summary>
/// HotChocolate's int filter also offers in and nin lists; this stub has neither.
/// </summary>
public class IntOperationFilterInput
{
    public int? Eq { get; set; }
    public int? Neq { get; set; }
    public int? Gt { get; set; }
    public int? Gte { get; set; }
    public int? Lt { get; set; }
    public int? Lte { get; set; }
    [GraphQLName("ngt")] public int? NotGt { get; set; }
    [GraphQLName("ngte")] public int? NotGte { get; set; }
    [GraphQLName("nlt")] public int? NotLt { get; set; }
    [GraphQLName("nlte")] public int? NotLte { get; set; }

    public bool Matches(int value)
        => (Eq is null || value == Eq) && (Neq is null || value != Neq) && (Gt is null || value > Gt)
            && (Gte is null || value >= Gte) && (Lt is null || value < Lt) && (Lte is null || value <= Lte)
            && (NotGt is null || !(value > NotGt)) && (NotGte is null || !(value >= NotGte))
            && (NotLt is null || !(value < NotLt)) && (NotLte is null || !(value <= NotLte));
}

public enum SortEnumType { Asc, Desc }

public class AppDefinitionSortInput
{
    public SortEnumType? AppId { get; set; }
    public SortEnumType? SortOrder { get; set; }
}
