/*
 * Checks how a traced ModelCollection records adds, edits and removals, and how GraphQLMutationBag
 * turns those changes into mutation text and variables. Collections from Rows.Loaded start with
 * every record Unchanged, while a collection built from a plain list tracks nothing. The mutation
 * tests take their input from OneOfEach, which holds one modified, one deleted and one added
 * record.
 */
using System.Collections;

namespace Talletro.Client.Tests;

public class ChangeTrackingTests
{
    [Fact]
    public void TracedCollectionReportsAddedEditedAndRemovedRecords()
    {
        var items = Rows.Loaded("A", "B", "C", "D");
        Assert.Empty(items.GetChanges());

        var added = new AppDefinition { AppId = "E" };
        items.Add(added);
        added.SortOrder = 9;
        items[1].SortOrder = 7;
        var removed = items[2];
        items.Remove(removed);
        // A record that is added and then removed before any save is expected to drop out of the
        // changes, not to appear as Deleted.
        var addedThenRemoved = new AppDefinition { AppId = "F" };
        items.Add(addedThenRemoved);
        items.Remove(addedThenRemoved);

        // Expected order is modified, then added, then deleted: B was edited, E added and C
        // removed, while F is absent.
        Assert.Equal(["B", "E", "C"], items.GetChanges().Select(i => i.AppId));
        Assert.Equal([ModelState.Modified, ModelState.Added, ModelState.Deleted], items.GetChanges().Select(i => i.ModelState));
        Assert.Same(items, added.GetOwner());
        Assert.Null(removed.GetOwner());
        Assert.Equal(ModelState.Unchanged, items[0].ModelState);
    }

    [Fact]
    public void UntracedCollectionReportsNothing()
    {
        // Built straight from a list, this collection is untraced, so the edit, add and removal
        // below leave GetChanges empty.
        var items = new ModelCollection<AppDefinition>([new AppDefinition { AppId = "A" }]);
        items[0].SortOrder = 3;
        items.Add(new AppDefinition());
        items.RemoveAt(0);

        Assert.Empty(items.GetChanges());
    }

    static (string, string) Text(GraphQLMutationBag bag) => bag.GetQueryString();

    static ModelCollection<AppDefinition> OneOfEach()
    {
        var items = Rows.Loaded("A", "B");
        items[0].SortOrder = 5;
        // Removing B leaves a change set of A modified, B deleted and N added.
        items.Remove(items[1]);
        items.Add(new AppDefinition { AppId = "N" });
        return items;
    }

    [Fact]
    public void MutationBagSendsEachKindUnderItsOwnMutation()
    {
        var bag = new GraphQLMutationBag();
        bag.InsertItems(OneOfEach().GetChanges());

        // Mutations come out in add, delete, update order, each with a list variable typed
        // AppDefinitionInput.
        Assert.Equal(("addAppDefinitions(items:$addedAppDefinitions) deleteAppDefinitions(items:$deletedAppDefinitions) updateAppDefinitions(items:$updatedAppDefinitions)",
            "$addedAppDefinitions:[AppDefinitionInput] $deletedAppDefinitions:[AppDefinitionInput] $updatedAppDefinitions:[AppDefinitionInput]"), Text(bag));
        var variables = bag.GetVariables();
        Assert.Equal(["N"], variables["addedAppDefinitions"].Cast<AppDefinition>().Select(i => i.AppId));
        Assert.Equal(["B"], variables["deletedAppDefinitions"].Cast<AppDefinition>().Select(i => i.AppId));
        Assert.Equal(["A"], variables["updatedAppDefinitions"].Cast<AppDefinition>().Select(i => i.AppId));
        // The response-type map is keyed by variable name.
        Assert.Equal(0, bag.GetResponseType()["updatedAppDefinitions"]);
    }

    [Fact]
    public void AddWithUpdateRoutesAddedRecordsToAddOrUpdate()
    {
        var bag = new GraphQLMutationBag();
        // With addWithUpdate, the added N joins the modified A under addOrUpdate, and only the
        // delete stays separate.
        bag.InsertItems(OneOfEach().GetChanges(), addWithUpdate: true);

        Assert.Equal("deleteAppDefinitions(items:$deletedAppDefinitions) addOrUpdateAppDefinitions(items:$addOrUpdatedAppDefinitions)", Text(bag).Item1);
        Assert.Equal(["A", "N"], bag.GetVariables()["addOrUpdatedAppDefinitions"].Cast<AppDefinition>().Select(i => i.AppId));
    }

    [Fact]
    public void RepeatedKindJoinsOneMutationNewestFirst()
    {
        var bag = new GraphQLMutationBag();
        bag.AddItem(new AppDefinition { AppId = "1" });
        bag.AddItem(new AppDefinition { AppId = "2" });
        bag.UpdateItem(new AppDefinition { AppId = "3" });
        bag.UpdateItem(new AppDefinition { AppId = "4" });
        // An empty delete list is expected to produce no mutation.
        bag.DeleteItems(new AppDefinition[0]);
        var added = Rows.Loaded();
        added.Add(new AppDefinition { AppId = "5" });
        bag.InsertItems(added, addWithUpdate: true);

        Assert.Equal(("addAppDefinitions(items:$addedAppDefinitions) updateAppDefinitions(items:$updatedAppDefinitions) addOrUpdateAppDefinitions(items:$addOrUpdatedAppDefinitions)",
            "$addedAppDefinitions:[AppDefinitionInput] $updatedAppDefinitions:[AppDefinitionInput] $addOrUpdatedAppDefinitions:[AppDefinitionInput]"), Text(bag));
        // Repeated calls of one kind share one variable, newest item first: 2 before 1, and 4
        // before 3.
        Assert.Equal(["2", "1"], bag.GetVariables()["addedAppDefinitions"].Cast<AppDefinition>().Select(i => i.AppId));
        Assert.Equal(["4", "3"], bag.GetVariables()["updatedAppDefinitions"].Cast<AppDefinition>().Select(i => i.AppId));
        Assert.Equal(["5"], bag.GetVariables()["addOrUpdatedAppDefinitions"].Cast<AppDefinition>().Select(i => i.AppId));
    }

    [Fact]
    public void ConnectionGivesTracedItemsAndNullWhenMissing()
    {
        // GetItems wraps Nodes in a traced collection, so the added B shows as a change. A null
        // connection gives null.
        var items = new PaginationConnection<AppDefinition> { Nodes = [new AppDefinition { AppId = "A" }] }.GetItems()!;
        items.Add(new AppDefinition { AppId = "B" });

        Assert.Equal(["B"], items.GetChanges().Select(i => i.AppId));
        Assert.Null(((PaginationConnection<AppDefinition>?)null).GetItems());
    }
}
