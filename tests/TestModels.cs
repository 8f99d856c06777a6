/*
 * Model records for the client tests. An Order links to a Customer, the Customer to an Address,
 * and the Order to two OrderLine collections, one paged and one not. Rows builds an AppDefinition
 * collection and turns on change tracing once the collection is filled.
 */
using System.ComponentModel.DataAnnotations;
using HotChocolate;
using HotChocolate.Types;

namespace Talletro.Client.Tests;

// Records with related records, as the query text is written for them.
public class Order : ModelBase
{
    /// <summary>
    /// Each property reads through Get and writes through Set from ModelBase, so no record declares
    /// its own backing fields.
    /// </summary>
    [Display] public int Id { get => Get(0); set => Set(value); }
    [Display] public string? Code { get => Get<string?>(); set => Set(value); }
    [Display] public bool Active { get => Get(false); set => Set(value); }
    /// <summary>
    /// Secret has both Display and GraphQLIgnore, so one property carries both attributes together.
    /// </summary>
    [Display, GraphQLIgnore] public string? Secret { get => Get<string?>(); set => Set(value); }
    [Display] public Customer? Customer { get => Get<Customer?>(); set => Set(value); }
    /// <summary>
    /// Lines and Notes have the same item type and differ only in UsePaging, so the paged and
    /// unpaged cases can be compared.
    /// </summary>
    [UsePaging] public IEnumerable<OrderLine>? Lines { get => Get<IEnumerable<OrderLine>?>(); set => Set(value); }
    public IEnumerable<OrderLine>? Notes { get => Get<IEnumerable<OrderLine>?>(); set => Set(value); }
    public decimal Price { get => Get(0m); set => Set(value); }
    public DateTime Created { get => Get(default(DateTime)); set => Set(value); }
}

public class Customer : ModelBase
{
    [Display] public string? Name { get => Get<string?>(); set => Set(value); }
    public Address? Address { get => Get<Address?>(); set => Set(value); }
}

public class Address : ModelBase
{
    [Display] public string? City { get => Get<string?>(); set => Set(value); }
}

public class OrderLine : ModelBase
{
    [Display] public string? Item { get => Get<string?>(); set => Set(value); }
    [Display] public int Qty { get => Get(0); set => Set(value); }
}

static class Rows
{
    /// <summary>
    /// A traced list as it comes from the server.
    /// </summary>
    public static ModelCollection<AppDefinition> Loaded(params string[] appIds)
    {
        // Each id gets its position as SortOrder, so Loaded("a", "b") gives SortOrder 0 and 1.
        var items = new ModelCollection<AppDefinition>(appIds.Select((id, i) => new AppDefinition { AppId = id, SortOrder = i }));
        // Tracing is turned on only after the constructor has added the items.
        items.UseTraceDataChanges();
        return items;
    }
}
