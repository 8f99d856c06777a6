using System.Globalization;
using System.Linq.Expressions;

namespace Talletro.Client.Tests;

public class QueryTextTests
{
    const string PageInfo = "pageInfo{hasNextPage hasPreviousPage startCursor endCursor} totalCount";

    [Fact]
    public void PagedQueryHasSelectionWhereOrderAndPaging()
    {
        var (name, query) = new TalletroGraphQLPaginationContext<Order>()
            .Where(x => x.Code == "A")
            .OrderBy(new SortInput(nameof(Order.Id), SortEnumType.DESC), new SortInput(nameof(Order.Code)))
            .Pagging(first: 5, after: "c1")
            .GetQuery();

        Assert.Equal("orders", name);
        Assert.Equal($"orders(first:5 after:\"c1\" where:{{code:{{eq:\"A\"}}}} order:[{{id:DESC}}{{code:ASC}}]){{nodes{{id code active }} {PageInfo} }}", query);
    }

    [Fact]
    public void SingleQueryNamesVariablesArgumentsAndSplitQuery()
    {
        var (name, query) = new TalletroGraphQLContext<Order>()
            .AddVariable("orderId", 5, "id").AddVariable("unset")
            .UseSplitQuery()
            .GetQuery();

        Assert.Equal("orderAsSplitQuery", name);
        Assert.Equal("orderAsSplitQuery(id:$orderId){id code active }", query);
    }

    [Fact]
    public void VariableTypesFollowTheirValues()
    {
        Assert.Equal(["String!", "Int!", "UUID!", "Boolean!", "SortEnumType!", "[String!]", "[Int!]", "[UUID!]", "OrderInput!", null],
            new object?[] { "a", 1, Guid.Empty, true, SortEnumType.ASC, new[] { "a" }, new[] { 1 }, new List<Guid>(), new Order(), null }.Select(TalletroGraphQLContext.ConvertGraphQLTypeName));
    }

    [Fact]
    public void SelectorPicksNamedMembers()
    {
        Expression<Func<Order, object>> anonymous = x => new { x.Id, x.Code };
        Expression<Func<Order, object>> member = x => x.Code!;

        Assert.Equal("id code", anonymous.ToGraphQLSelectString());
        Assert.Equal("code", member.ToGraphQLSelectString());
        Assert.Equal("id code active", ((Expression<Func<Order, object>>?)null).ToGraphQLSelectString());
    }

    public static TheoryData<Expression<Func<Order, bool>>, string> Filters()
    {
        var code = "B";
        var bound = new { Id = 3 };
        var price = 1.5m;
        var date = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        return new()
        {
            { x => x.Id != 1, "id:{neq:1}" },
            { x => x.Id >= 1 && x.Id < 10, "and:[{id:{gte:1}},{id:{lt:10}}]" },
            { x => x.Id > 1 || x.Id <= 0, "or:[{id:{gt:1}},{id:{lte:0}}]" },
            { x => x.Code!.StartsWith("a"), "code:{startsWith:\"a\"}" },
            { x => !x.Code!.Contains("a"), "code:{ncontains:\"a\"}" },
            { x => x.Code == code, "code:{eq:\"B\"}" },
            { x => x.Id > bound.Id, "id:{gt:3}" },
            { x => x.Active == true, "active:{eq:true}" },
            { x => x.Code == "say \"hi\"", "code:{eq:\"say \\\"hi\\\"\"}" },
            { x => x.Code == null, "code:{eq:null}" },
            { x => x.Customer!.Name == "K", "customer:{name:{eq:\"K\"}}" },
            { x => x.Customer!.Address!.City == "Seoul", "customer:{address:{city:{eq:\"Seoul\"}}}" },
            { x => !(x.Id > 1), "id:{ngt:1}" },
            { x => !(x.Id != 1), "id:{eq:1}" },
            { x => !(x.Id > 1 && x.Code == "A"), "or:[{id:{ngt:1}},{code:{neq:\"A\"}}]" },
            { x => x.Active, "active:{eq:true}" },
            { x => !x.Active || x.Id == 1, "or:[{active:{neq:true}},{id:{eq:1}}]" },
            { x => x.Price > price && x.Price < 2.5m, "and:[{price:{gt:1.5}},{price:{lt:2.5}}]" },
            { x => x.Created > date, "created:{gt:\"2024-01-02T03:04:05.0000000Z\"}" },
        };
    }

    [Theory, MemberData(nameof(Filters))]
    public void WhereExpressionBecomesFilter(Expression<Func<Order, bool>> condition, string expected)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try { Assert.Equal(expected, condition.ToGraphQLFilterString()); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void IncludeNestsThenIncludeInsideTheLastInclude()
    {
        var context = new TalletroGraphQLContext<Order>().AddVariable("orderId", 5, "id")
            .Include(x => x.Customer, c => c.Name!)
            .ThenInclude(c => c.Address, a => a.City!);

        Assert.Equal("order(id:$orderId){id code active  customer{name address{city}}}", context.GetQuery().Item2);
        Assert.Equal("order(id:$orderId){id code active  customer{name address{city}}}", context.GetQuery().Item2);
    }

    [Fact]
    public void PagedCollectionIncludeCarriesFilterOrderAndPaging()
    {
        var context = new TalletroGraphQLPaginationContext<Order>()
            .Include(x => x.Lines!, l => l.Item!, l => l.Qty > 1, first: 3, withEdge: true, orderBy: new SortInput(nameof(OrderLine.Qty)))
            .Include(x => x.Notes!, l => l.Item!, first: 3);

        Assert.Equal("orders{nodes{id code active  "
            + $"lines(where:{{qty:{{gt:1}}}} order:[{{qty:ASC}}] first:3){{{PageInfo} edges{{cursor node{{item}}}} nodes{{item}}}} "
            + $"notes{{item}}}} {PageInfo} }}", context.GetQuery().Item2);
    }

    [Fact]
    public void ThenIncludeWithoutIncludeIsDropped()
    {
        var context = new IncludeTalletroGraphQLContext<Order, Customer>(new TalletroGraphQLContext<Order>())
            .ThenInclude(c => c.Address);

        Assert.Equal("order{id code active }", context.GetQuery().Item2);
    }
}
