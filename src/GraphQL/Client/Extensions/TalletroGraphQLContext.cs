/*
 * Builds GraphQL query text for a model type from chained settings, sends it through a client and
 * maps the response's root field back to models. The abstract base keeps the shared settings and
 * maps runtime values to GraphQL type names for variable declarations. The generic context reads
 * one object, while the pagination context reads a connection with nodes, pageInfo, totalCount and
 * optional edges. The fluent setters only store strings and dictionaries; GetQuery assembles them
 * into "name(args){select includes}", and Query prefixes a header declaring each non-null variable
 * before sending. The include contexts copy a source context and share its collections by
 * reference.
 */
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Extensions;
using Talletro.Shared;
using Talletro.Shared.Extensions;
using Talletro.Shared.Graphql;
using Talletro.Shared.Models;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Text;

namespace GraphQL.Client.Extensions;

/// <summary>
/// All properties except IncludeStack are stored through Get/Set of NotifyPropertyChangeObject;
/// Variables and ArgumentNames pass Get a factory for their default empty dictionary.
/// </summary>
public abstract class TalletroGraphQLContext : NotifyPropertyChangeObject
{
    public Talletro.Client.GraphQLClient? GraphQLClient { get => Get<Talletro.Client.GraphQLClient?>(); set => Set(value); }
    public Type Type { get => Get<Type>(); set => Set(value); }
    /// <summary>
    /// When true, GetQuery appends "AsSplitQuery" to the root field name, so "customer" becomes
    /// "customerAsSplitQuery", and the response is read under that longer name.
    /// </summary>
    public bool QueryAsSplitQuery { get => Get(false); set => Set(value); }
    public string? QueryName { get => Get<string?>(); set => Set(value); }
    /// <summary>
    /// GetQuery fills this from the type when it is blank and keeps it, so later calls reuse the
    /// same selection.
    /// </summary>
    public string? SelectQuery { get => Get<string?>(); set => Set(value); }
    public string? WhereQuery { get => Get<string?>(); set => Set(value); }
    public string? OrderQuery { get => Get<string?>(); set => Set(value); }
    public string? IncludeQuery { get => Get<string?>(); set => Set(value); }
    /// <summary>
    /// Each entry is a format string taking {0} plus a stack of nested path formats; GetQuery only
    /// reads it, emitting entries oldest first.
    /// </summary>
    public Stack<(string, Stack<string>)> IncludeStack = new();
    /// <summary>
    /// Keys are variable names without the "$". Entries whose value is null are left out of the
    /// argument list and the header, though the whole dictionary is still passed to SendQueryAsync.
    /// </summary>
    public Dictionary<string, object?> Variables { get => Get(() => new Dictionary<string, object?>()); set => Set(value); }
    /// <summary>
    /// Maps a variable name to the field argument that receives it; variable "id" with argument
    /// name "orderId" renders "orderId:$id".
    /// </summary>
    public Dictionary<string, string?> ArgumentNames { get => Get(() => new Dictionary<string, string?>()); set => Set(value); }

    public TalletroGraphQLContext(Type type)
    {
        Type = type;
    }

    /// <summary>
    /// Pattern order matters: string and byte[] are matched before IEnumerable, so they become
    /// String! and ByteArray! rather than lists. A list takes its element type from the first
    /// element, or from ElementSample when that is null, so new List&lt;int&gt;{1,2} gives
    /// "[Int!]"; the list itself gets no "!". Enums use their own type name, and any other object
    /// gets the suffix "Input!", so a FilterModel value gives "FilterModelInput!". A list whose
    /// element type is abstract and has no first element yields "[]".
    /// </summary>
    public static string? ConvertGraphQLTypeName(object? value)
      => value switch
      {
          null => null,
          string _ => $"String!",
          int _ => $"Int!",
          double _ => $"Float!",
          float _ => $"Float!",
          Guid _ => $"UUID!",
          bool _ => $"Boolean!",
          DateTime _ => $"DateTime!",
          DateOnly _ => $"DateTime!",
          TimeSpan _ => $"TimeSpan!",
          TimeOnly _ => $"TimeSpan!",
          byte[] _ => $"ByteArray!",
          byte _ => $"Byte!",
          short _ => $"Short!",
          long _ => $"Long!",
          decimal _ => $"Decimal!",
          Uri _ => $"URL!",
          Enum _ => $"{value.GetType().Name}!",
          System.Collections.IEnumerable e => $"[{ConvertGraphQLTypeName(e.Cast<object?>().FirstOrDefault() ?? ElementSample(e))}]",
          _ => $"{value.GetType().Name}Input!",
      };

    /// <summary>
    /// A value of the list's element type, so that a list of value types, or an empty list, still
    /// declares the type of its elements.
    /// </summary>
    private static object? ElementSample(System.Collections.IEnumerable list)
        => (list.GetType().GetElementType() ?? list.GetType().GetGenericArguments().FirstOrDefault()) is { IsAbstract: false } type
            ? (type == typeof(string) ? "" : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type))
            : null;

    /// <summary>
    /// Returns the root field name, used to read the response, and the query body without the outer
    /// braces or the variable header.
    /// </summary>
    public abstract (string, string) GetQuery();
}


/// <summary>
/// Queries a single object of T; Query returns it, or the default value when there is none.
/// </summary>
public class TalletroGraphQLContext<T> : TalletroGraphQLContext where T : ModelBase
{
    public TalletroGraphQLContext() : base(typeof(T))
    {

    }

    /// <summary>
    /// Wraps the raw client in a new Talletro.Client.GraphQLClient, which provides SendQueryAsync.
    /// </summary>
    public TalletroGraphQLContext(IGraphQLClient client) : base(typeof(T))
    {
        GraphQLClient = new Talletro.Client.GraphQLClient() { Client = client };
    }

    public TalletroGraphQLContext(Talletro.Client.GraphQLClient graphQLClient) : base(typeof(T))
    {
        GraphQLClient = graphQLClient;
    }

    public override (string, string) GetQuery()
    {
        if (string.IsNullOrWhiteSpace(SelectQuery))
        {
            SelectQuery = SharedGraphQLExtensions.ToGraphQLSelectString(Type);
        }

        // A local copy, so appending include entries never changes IncludeQuery and repeated calls
        // do not duplicate them.
        var includeQuery = IncludeQuery;
        if (IncludeStack.Count > 0)
        {
            if (string.IsNullOrWhiteSpace(includeQuery))
            {
                includeQuery = "";
            }

            // Stack.ToArray lists the newest entry first; reversing it emits includes in the order
            // they were pushed.
            var array = IncludeStack.ToArray();
            Array.Reverse(array);

            foreach (var item in array)
            {
                var includePath = "";
                // Each include entry holds a format string plus a stack of nested path formats.
                // Taking them newest first wraps the text built so far into the next format, so
                // the last pushed path ends up innermost. For example, "b{{{0}}}" and then
                // "a{{{0}}}" give " a{ b{ }}". The stacks are only read and the text is built
                // afresh, so a second call to GetQuery gives the same query.
                foreach (var path in item.Item2)
                {
                    includePath = " " + string.Format(path, includePath);
                }
                // Item1 receives the built nested path as its {0}, and the leading space keeps
                // consecutive entries apart.
                includeQuery += " " + string.Format(item.Item1, includePath);
            }
        }

        // A set QueryName wins; otherwise the type name is camel-cased, so type Customer queries
        // the field "customer".
        var queryName = !string.IsNullOrWhiteSpace(QueryName) ? QueryName.ToCamelCase() : Type.Name.ToCamelCase() ?? "";
        var fullQueryName = queryName;
        if (QueryAsSplitQuery)
        {
            fullQueryName += "AsSplitQuery";
        }

        var queryArguments = new List<string>();
        // Only non-null variables become arguments; without a mapping the argument takes the
        // variable's own name, so Variables["id"] = 5 gives "id:$id".
        foreach (var i in Variables.Where(v => v.Value != null))
        {
            if (ArgumentNames.TryGetValue(i.Key, out var argName))
            {
                queryArguments.Add($"{argName}:${i.Key}");
            }
            else
            {
                queryArguments.Add($"{i.Key}:${i.Key}");
            }
        }

        // Where sits in braces and order in brackets, after the variable arguments.
        if (!string.IsNullOrWhiteSpace(WhereQuery))
        {
            queryArguments.Add($"where:{{{WhereQuery}}}");
        }
        if (!string.IsNullOrWhiteSpace(OrderQuery))
        {
            queryArguments.Add($"order:[{OrderQuery}]");
        }

        // GraphQL treats commas as optional, so a space separates arguments; with no arguments the
        // parentheses are left out entirely.
        var arguments = queryArguments.Count == 0 ? "" : $"({string.Join(" ", queryArguments)})";
        // Gives text such as "customer(id:$id){id name  posts{...}}": the selection, then the
        // includes.
        var query = $"{fullQueryName}{arguments}{{{SelectQuery} {includeQuery}}}";

        Serilog.Log.Debug(fullQueryName + " graphql query : " + query);

        // The returned name includes the split-query suffix, so Query reads the response under the
        // same key that was requested.
        return (fullQueryName, query);
    }

    /// <summary>
    /// Replaces any earlier ordering rather than adding to it.
    /// </summary>
    public TalletroGraphQLContext<T> OrderBy(params SortInput[] orderBy)
    {
        OrderQuery = orderBy.ToGraphQLOrderString();

        return this;
    }

    public TalletroGraphQLContext<T> SetInclude(string query)
    {
        IncludeQuery = query;
        return this;
    }

    public TalletroGraphQLContext<T> SetName(string name)
    {
        QueryName = name;
        return this;
    }
    public TalletroGraphQLContext<T> UseSplitQuery(bool use = true)
    {
        QueryAsSplitQuery = use;
        return this;
    }

    public TalletroGraphQLContext<T> ClearVariables()
    {
        Variables.Clear();
        ArgumentNames.Clear();
        return this;
    }

    /// <summary>
    /// A repeated name overwrites its value; a blank argName leaves an earlier mapping for that
    /// name in place. A null value is stored but left out of the query.
    /// </summary>
    public TalletroGraphQLContext<T> AddVariable(string name, object? value = null, string? argName = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentNullException(nameof(name));
        }
        Variables[name] = value;

        if (!string.IsNullOrWhiteSpace(argName))
        {
            ArgumentNames[name] = argName;
        }
        return this;
    }

    /// <summary>
    /// Unlike AddVariable, entries with a blank name are skipped silently instead of throwing.
    /// </summary>
    public TalletroGraphQLContext<T> AddVariables(IEnumerable<(string, object?, string?)> variables)
    {
        foreach (var item in variables)
        {
            if (!string.IsNullOrWhiteSpace(item.Item1))
            {
                Variables[item.Item1] = item.Item2;
                if (!string.IsNullOrWhiteSpace(item.Item3))
                {
                    ArgumentNames[item.Item1] = item.Item3;
                }
            }
        }
        return this;
    }

    public TalletroGraphQLContext<T> Where(Expression<Func<T, bool>>? condition = null)
    {
        WhereQuery = condition != null ? condition.ToGraphQLFilterString() : null;
        return this;
    }

    /// <summary>
    /// Replaces WhereQuery before querying, so a null condition clears an earlier Where filter, and
    /// the filter stays on the context afterwards.
    /// </summary>
    public Task<T?> FirstOrDefault(Expression<Func<T, bool>>? condition = null, T? defaultValue = default)
    {
        WhereQuery = condition != null ? condition.ToGraphQLFilterString() : null;
        return Query(defaultValue);
    }

    /// <summary>
    /// Without a client it returns defaultValue at once, without building a query. Errors are
    /// logged and rethrown, so callers still see them.
    /// </summary>
    public async Task<T?> Query(T? defaultValue = default)
    {
        if (GraphQLClient?.Client == null)
        {
            return defaultValue;
        }

        try
        {
            var (queryName, query) = GetQuery();
            var variableBuilder = new StringBuilder();
            // The "query(...)" header is built only when a variable has a value, since an empty
            // "query()" is not valid GraphQL.
            if (Variables.Any(v => v.Value != null))
            {
                variableBuilder.Append("query(");
                // Variables {id: some Guid, name: null} give the header "query($id:UUID!)".
                variableBuilder.Append(string.Join(" ", Variables.Where(s => s.Value != null).Select(v => $"${v.Key}:{ConvertGraphQLTypeName(v.Value)}")));
                variableBuilder.Append(")");
            }
            // The full text looks like "query($id:UUID!){customer(id:$id){...}}", or the shorthand
            // "{...}" when no variable has a value.
            var queryResult = await GraphQLClient.SendQueryAsync($"{variableBuilder}{{{query}}}", Variables);

            // If the root field is missing or null in the response, defaultValue is returned.
            var result = queryResult[queryName]?.ToObject<T>();

            result?.UseTraceDataChanges();

            return result ?? defaultValue;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "TalletroGraphQLContext Query Error");
            throw;
        }
    }
}


public class IncludeTalletroGraphQLContext<T, TProperty> : TalletroGraphQLContext<T> where T : ModelBase
{
    /// <summary>
    /// This calls the parameterless base constructor and then copies state. IncludeStack,
    /// Variables and ArgumentNames are shared by reference, so includes added through this
    /// context also change the source context.
    /// </summary>
    public IncludeTalletroGraphQLContext(TalletroGraphQLContext<T> context)
    {
        // Settings are copied into this object's own store, so a later SetName or Where on either
        // context leaves the other unchanged; only the shared collections link them.
        GraphQLClient = context.GraphQLClient;
        Type = context.Type;

        QueryName = context.QueryName;
        QueryAsSplitQuery = context.QueryAsSplitQuery;
        SelectQuery = context.SelectQuery;
        WhereQuery = context.WhereQuery;
        OrderQuery = context.OrderQuery;
        IncludeQuery = context.IncludeQuery;
        IncludeStack = context.IncludeStack;
        Variables = context.Variables;
        ArgumentNames = context.ArgumentNames;
    }
}


public class IncludeTalletroGraphQLPaginationContext<T, TProperty> : TalletroGraphQLPaginationContext<T> where T : ModelBase
{
    /// <summary>
    /// As with the non-paged include context, IncludeStack, Variables and ArgumentNames are shared
    /// by reference. Connection is shared as well.
    /// </summary>
    public IncludeTalletroGraphQLPaginationContext(TalletroGraphQLPaginationContext<T> context)
    {
        GraphQLClient = context.GraphQLClient;
        Type = context.Type;

        QueryName = context.QueryName;
        QueryAsSplitQuery = context.QueryAsSplitQuery;
        SelectQuery = context.SelectQuery;
        WhereQuery = context.WhereQuery;
        OrderQuery = context.OrderQuery;
        IncludeQuery = context.IncludeQuery;
        IncludeStack = context.IncludeStack;
        Variables = context.Variables;
        ArgumentNames = context.ArgumentNames;

        // Paging values are copied, so paging set on the include context does not change the
        // source.
        First = context.First;
        Last = context.Last;
        After = context.After;
        Before = context.Before;

        WithEdge = context.WithEdge;
        Connection = context.Connection;
    }
}

/// <summary>
/// Queries a paged connection of T; Query stores the whole connection in Connection and returns its
/// items.
/// </summary>
public class TalletroGraphQLPaginationContext<T> : TalletroGraphQLContext where T : ModelBase
{
    public TalletroGraphQLPaginationContext() : base(typeof(T))
    {

    }

    public TalletroGraphQLPaginationContext(IGraphQLClient client) : base(typeof(T))
    {
        GraphQLClient = new Talletro.Client.GraphQLClient() { Client = client };
    }

    public TalletroGraphQLPaginationContext(Talletro.Client.GraphQLClient graphQLClient) : base(typeof(T))
    {
        GraphQLClient = graphQLClient;
    }

    /// <summary>
    /// Paging values go into the query text directly: First and Last as numbers, After and Before
    /// as quoted strings, never as variables.
    /// </summary>
    public int? First { get => Get<int?>(); set => Set(value); }
    public int? Last { get => Get<int?>(); set => Set(value); }
    public string? After { get => Get<string?>(); set => Set(value); }
    public string? Before { get => Get<string?>(); set => Set(value); }
    public bool WithEdge { get => Get(false); set => Set(value); }
    /// <summary>
    /// A plain auto-property rather than a Get/Set value; each Query overwrites it, with null when
    /// the root field is missing.
    /// </summary>
    public PaginationConnection<T>? Connection { get; set; }

    public override (string, string) GetQuery()
    {
        if (string.IsNullOrWhiteSpace(SelectQuery))
        {
            SelectQuery = SharedGraphQLExtensions.ToGraphQLSelectString(Type);
        }

        var includeQuery = IncludeQuery;
        if (IncludeStack.Count > 0)
        {
            if (string.IsNullOrWhiteSpace(includeQuery))
            {
                includeQuery = "";
            }

            var array = IncludeStack.ToArray();
            Array.Reverse(array);

            foreach (var item in array)
            {
                var includePath = "";
                foreach (var path in item.Item2)
                {
                    includePath = " " + string.Format(path, includePath);
                }
                includeQuery += " " + string.Format(item.Item1, includePath);
            }
        }

        // Without QueryName, the type name goes through ToPluralize before camel-casing, since a
        // connection field is queried.
        var queryName = !string.IsNullOrWhiteSpace(QueryName) ? QueryName.ToCamelCase() : Type.Name.ToPluralize().ToCamelCase() ?? "";
        var fullQueryName = queryName;
        if (QueryAsSplitQuery)
        {
            fullQueryName += "AsSplitQuery";
        }

        var queryArguments = new List<string>();
        foreach (var i in Variables.Where(v => v.Value != null))
        {
            if (ArgumentNames.TryGetValue(i.Key, out var argName))
            {
                queryArguments.Add($"{argName}:${i.Key}");
            }
            else
            {
                queryArguments.Add($"{i.Key}:${i.Key}");
            }
        }
        // Arguments come in this order: variables, paging, where, order; First = 10 and After =
        // "abc" add "first:10 after:\"abc\"".
        if (First.HasValue)
        {
            queryArguments.Add($"first:{First}");
        }
        if (Last.HasValue)
        {
            queryArguments.Add($"last:{Last}");
        }
        if (!string.IsNullOrWhiteSpace(After))
        {
            queryArguments.Add($"after:\"{After}\"");
        }
        if (!string.IsNullOrWhiteSpace(Before))
        {
            queryArguments.Add($"before:\"{Before}\"");
        }
        if (!string.IsNullOrWhiteSpace(WhereQuery))
        {
            queryArguments.Add($"where:{{{WhereQuery}}}");
        }
        if (!string.IsNullOrWhiteSpace(OrderQuery))
        {
            queryArguments.Add($"order:[{OrderQuery}]");
        }

        var arguments = queryArguments.Count == 0 ? "" : $"({string.Join(" ", queryArguments)})";
        // With WithEdge the selection is repeated under edges.node next to each item's cursor, so
        // every item's cursor comes back too.
        var edge = WithEdge ? $"edges{{cursor node{{{SelectQuery} {includeQuery}}}}}" : "";
        // Always asks for the nodes, the four pageInfo fields and totalCount, so a result carries
        // what the next page needs.
        var query = $"{fullQueryName}{arguments}{{nodes{{{SelectQuery} {includeQuery}}} pageInfo{{hasNextPage hasPreviousPage startCursor endCursor}} totalCount {edge}}}";

        Serilog.Log.Debug(fullQueryName + " graphql query : " + query);

        return (fullQueryName, query);
    }

    public TalletroGraphQLPaginationContext<T> Where(Expression<Func<T, bool>>? condition = null)
    {
        WhereQuery = condition != null ? condition.ToGraphQLFilterString() : null;
        return this;
    }

    /// <summary>
    /// Sets all five paging values on every call, so any left out go back to null or false.
    /// </summary>
    public TalletroGraphQLPaginationContext<T> Pagging(int? first = null, string? after = null, int? last = null, string? before = null, bool withEdge = false)
    {
        First = first;
        After = after;
        Last = last;
        Before = before;
        WithEdge = withEdge;
        return this;
    }

    public TalletroGraphQLPaginationContext<T> OrderBy(params SortInput[] orderBy)
    {
        OrderQuery = orderBy.ToGraphQLOrderString();

        return this;
    }


    public TalletroGraphQLPaginationContext<T> SetInclude(string query)
    {
        IncludeQuery = query;
        return this;
    }

    public TalletroGraphQLPaginationContext<T> SetName(string name)
    {
        QueryName = name;
        return this;
    }

    public TalletroGraphQLPaginationContext<T> UseSplitQuery(bool use = true)
    {
        QueryAsSplitQuery = use;
        return this;
    }


    public TalletroGraphQLPaginationContext<T> ClearVariables()
    {
        Variables.Clear();
        ArgumentNames.Clear();
        return this;
    }

    public TalletroGraphQLPaginationContext<T> AddVariable(string name, object? value = null, string? argName = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentNullException(nameof(name));
        }
        Variables[name] = value;

        if (!string.IsNullOrWhiteSpace(argName))
        {
            ArgumentNames[name] = argName;
        }
        return this;
    }

    public TalletroGraphQLPaginationContext<T> AddVariables(IEnumerable<(string, object?, string?)> variables)
    {
        foreach (var item in variables)
        {
            if (!string.IsNullOrWhiteSpace(item.Item1))
            {
                Variables[item.Item1] = item.Item2;
                if (!string.IsNullOrWhiteSpace(item.Item3))
                {
                    ArgumentNames[item.Item1] = item.Item3;
                }
            }
        }
        return this;
    }

    public TalletroGraphQLPaginationContext<T> SetSelect(Expression<Func<T, object>> selector)
    {
        SelectQuery = selector.ToGraphQLSelectString();

        return this;
    }

    /// <summary>
    /// With no attributes given, DisplayAttribute and DisplayNameAttribute are used; the selection
    /// is built from a null selector and these attributes.
    /// </summary>
    public TalletroGraphQLPaginationContext<T> SetSelect(params Attribute[] attributes)
    {
        if (attributes == null || !attributes.Any())
        {
            attributes = new Attribute[] {
                new DisplayAttribute(), new DisplayNameAttribute()
            };
        }

        SelectQuery = ((Expression<Func<T, object>>?)null).ToGraphQLSelectString(attributes);

        return this;
    }

    /// <summary>
    /// Sets the selection and runs Query at once; the selection stays on the context for later
    /// calls.
    /// </summary>
    public Task<ModelCollection<T>?> Select(Expression<Func<T, object>> selector)
    {
        SelectQuery = selector.ToGraphQLSelectString();

        return Query();
    }

    public Task<ModelCollection<T>?> Select(params Attribute[] attributes)
    {
        if (attributes == null || !attributes.Any())
        {
            attributes = new Attribute[] {
                new DisplayAttribute(), new DisplayNameAttribute()
            };
        }

        SelectQuery = ((Expression<Func<T, object>>?)null).ToGraphQLSelectString(attributes);

        return Query();
    }

    /// <summary>
    /// Returns null without a client. Otherwise the connection is kept in Connection for paging
    /// data, and its items are returned.
    /// </summary>
    public async Task<ModelCollection<T>?> Query()
    {
        if (GraphQLClient?.Client == null)
        {
            return null;
        }

        try
        {
            var (queryName, query) = GetQuery();

            var variableBuilder = new StringBuilder();
            if (Variables.Any(v => v.Value != null))
            {
                variableBuilder.Append("query(");
                variableBuilder.Append(string.Join(" ", Variables.Where(s => s.Value != null).Select(v => $"${v.Key}:{ConvertGraphQLTypeName(v.Value)}")));
                variableBuilder.Append(")");
            }

            var queryResult = await GraphQLClient.SendQueryAsync($"{variableBuilder}{{{query}}}", variables: Variables);

            // The key includes the split-query suffix, matching the name GetQuery returned.
            Connection = queryResult[queryName]?.ToObject<PaginationConnection<T>>();
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "TalletroGraphQLPaginationContext Query Error");
            throw;
        }

        return Connection.GetItems();
    }
}
