/*
 * Exercises ModelAdaptor and MasterDetailModelAdaptor on AppDefinition rows with no view attached.
 * It covers the add and remove commands, current and selected items, refusal of rows from another
 * collection, cancelling a change through CurrentItemChanging, and the delegates that replace
 * default behaviour. The master-detail tests feed detail collections from a dictionary keyed by
 * the master's AppId.
 */
using System.ComponentModel.DataAnnotations;

namespace Talletro.Client.Tests;

public class ModelAdaptorTests
{
    [Fact]
    public void AddSelectAndRemoveThroughCommands()
    {
        var adaptor = new ModelAdaptor<AppDefinition>();
        // Add stays disabled until ItemsSource is set, and setting ItemsSource raises
        // CanExecuteChanged exactly once.
        Assert.False(adaptor.AddCommand.CanExecute(null));
        var items = Rows.Loaded("A", "B");
        var canExecuteChanged = 0;
        adaptor.AddCommand.CanExecuteChanged += (_, _) => canExecuteChanged++;
        adaptor.ItemsSource = items;
        Assert.Equal(1, canExecuteChanged);
        AppDefinition? added = null;
        adaptor.OnAddedDelegate = item => added = item;

        // Adding makes the new row current and the only selection, marks it Added and passes it to
        // OnAddedDelegate.
        adaptor.AddCommand.Execute(null);

        Assert.Same(added, adaptor.CurrentItem);
        Assert.Equal([added], adaptor.SelectedItems);
        Assert.Equal(ModelState.Added, added!.ModelState);
        Assert.Equal(3, items.Count);
        // The new row's empty AppId is the only validation failure that the adaptor reports.
        Assert.Equal([nameof(AppDefinition.AppId)], adaptor.Validate(new ValidationContext(adaptor)).SelectMany(r => r.MemberNames));

        adaptor.SelectItem(items[0]);
        Assert.True(adaptor.RemoveCommand.CanExecute(null));
        // Removing A leaves B and the new row. GetChanges lists the added row before the deleted
        // A, and the assert reverses that order.
        adaptor.RemoveCommand.Execute(null);

        Assert.Equal(["B", null], items.Select(i => i.AppId));
        Assert.Equal(["A", null], items.GetChanges().Select(i => i.AppId).Reverse());
    }

    [Fact]
    public void RecordsOfAnotherListAreRefused()
    {
        var adaptor = new ModelAdaptor<AppDefinition> { ItemsSource = Rows.Loaded("A") };
        var own = adaptor.ItemsSource![0];
        var foreign = Rows.Loaded("X")[0];

        // A row owned by another collection is ignored by SelectItem and by SelectedItems.Add.
        // Assigning it to CurrentItem clears the current item instead.
        adaptor.SelectItem(foreign);
        Assert.Null(adaptor.CurrentItem);
        adaptor.SelectedItems.Add(foreign);
        Assert.Empty(adaptor.SelectedItems);

        adaptor.CurrentItem = own;
        adaptor.CurrentItem = foreign;
        Assert.Null(adaptor.CurrentItem);
        adaptor.CurrentItem = own;
        // Replacing ItemsSource clears a current item that belonged to the old list.
        adaptor.ItemsSource = Rows.Loaded("Y");
        Assert.Null(adaptor.CurrentItem);
    }

    [Fact]
    public void CancelledChangeKeepsTheCurrentItem()
    {
        var adaptor = new ModelAdaptor<AppDefinition> { ItemsSource = Rows.Loaded("A", "B") };
        adaptor.CurrentItem = adaptor.ItemsSource![0];
        var changed = 0;
        // Cancelling the move to B keeps A current and raises no CurrentItemChanged. The change to
        // null from the new empty source is not cancelled, so it raises the event once.
        adaptor.CurrentItemChanging += (_, e) => e.Cancel = e.NewValue?.AppId == "B";
        adaptor.CurrentItemChanged += (_, _) => changed++;

        adaptor.SelectItem(adaptor.ItemsSource[1]);

        Assert.Equal("A", adaptor.CurrentItem!.AppId);
        Assert.Equal(0, changed);
        adaptor.ItemsSource = new ModelCollection<AppDefinition>();
        Assert.Null(adaptor.CurrentItem);
        Assert.Equal(1, changed);
    }

    [Fact]
    public void FieldNameTakesOnlyPropertiesOfTheModel()
    {
        var adaptor = new ModelAdaptor<AppDefinition>();
        var changes = new List<string>();
        adaptor.PropertyChanged += (_, e) => changes.Add(e.PropertyName!);

        // Only an AppDefinition property name is accepted. Missing and null are ignored and raise
        // no PropertyChanged.
        adaptor.CurrentFieldName = nameof(AppDefinition.AppId);
        adaptor.CurrentFieldName = "Missing";
        adaptor.CurrentFieldName = null;

        Assert.Equal(nameof(AppDefinition.AppId), adaptor.CurrentFieldName);
        Assert.Equal([nameof(adaptor.CurrentFieldName)], changes);
    }

    [Fact]
    public void DelegatesReplaceTheDefaultRules()
    {
        var items = Rows.Loaded("A");
        var adaptor = new ModelAdaptor<AppDefinition>
        {
            ItemsSource = items,
            CanAddDelegate = () => false,
            OnNewItemsDelegate = () => [new AppDefinition { AppId = "X" }, new AppDefinition { AppId = "Y" }],
        };
        // CanAddDelegate decides the enabled state. Execute still adds the rows from
        // OnNewItemsDelegate, selects both and makes the last one current.
        Assert.False(adaptor.AddItemsCommand.CanExecute(null));

        adaptor.AddItemsCommand.Execute(null);

        Assert.Equal(["X", "Y"], adaptor.SelectedItems.Select(i => i.AppId));
        Assert.Equal("Y", adaptor.CurrentItem!.AppId);
        // OnRemoveDelegate replaces the default removal; here it clears the whole list.
        adaptor.OnRemoveDelegate = () => items.Clear();
        adaptor.RemoveCommand.Execute(null);
        Assert.Empty(items);
    }
}

public class MasterDetailModelAdaptorTests
{
    /// <summary>
    /// A null master maps to no detail source, and any other master looks up its AppId, so a key
    /// missing from the dictionary throws.
    /// </summary>
    static MasterDetailModelAdaptor<AppDefinition, AppDefinition> Adaptor(Dictionary<string, ModelCollection<AppDefinition>> details)
        => new()
        {
            ItemsSource = Rows.Loaded("A", "B"),
            OnLoadDetailItemDelegate = master => master is null ? null! : details[master.AppId!],
        };

    [Fact]
    public void DetailFollowsTheMasterAndAddsAndRemovesDetails()
    {
        var details = new Dictionary<string, ModelCollection<AppDefinition>> { ["A"] = Rows.Loaded("a1", "a2"), ["B"] = Rows.Loaded() };
        var adaptor = Adaptor(details);
        // AddDetail stays disabled until a master is selected and its detail source is loaded.
        Assert.False(adaptor.AddDetailCommand.CanExecute(null));
        AppDefinition? addedMaster = null;
        adaptor.OnAddedDetailDelegate = (master, _) => addedMaster = master;

        adaptor.SelectItem(adaptor.ItemsSource[0]);
        Assert.Same(details["A"], adaptor.DetailItemsSource);
        Assert.True(adaptor.AddDetailCommand.CanExecute(null));

        // The new detail is appended, made current and reported with its master through
        // OnAddedDetailDelegate.
        adaptor.AddDetailCommand.Execute(null);
        Assert.Equal(3, details["A"].Count);
        Assert.Same(adaptor.ItemsSource[0], addedMaster);
        Assert.Same(details["A"][2], adaptor.CurrentDetailItem);

        adaptor.SelectDetailItem(details["A"][0]);
        adaptor.RemoveDetailCommand.Execute(null);
        Assert.Equal(["a2", null], details["A"].Select(d => d.AppId));

        // Switching the master loads B's empty details and clears the current and selected detail
        // items.
        adaptor.SelectItem(adaptor.ItemsSource[1]);
        Assert.Same(details["B"], adaptor.DetailItemsSource);
        Assert.Null(adaptor.CurrentDetailItem);
        Assert.Empty(adaptor.SelectedDetailItems);
    }

    [Fact]
    public void MasterChangeRefusedOrCancelledKeepsTheDetail()
    {
        var details = new Dictionary<string, ModelCollection<AppDefinition>> { ["A"] = Rows.Loaded("a1"), ["B"] = Rows.Loaded("b1") };
        var adaptor = Adaptor(details);
        adaptor.SelectItem(adaptor.ItemsSource[0]);
        // A detail row from outside the current master's source is refused.
        adaptor.SelectDetailItem(details["B"][0]);
        Assert.Null(adaptor.CurrentDetailItem);

        adaptor.CurrentItemChanging += (_, e) => e.Cancel = true;
        adaptor.SelectItem(adaptor.ItemsSource[1]);
        // With every change cancelled, neither another master nor a row from a foreign list moves
        // the current item, so A's details stay.
        adaptor.SelectItem(Rows.Loaded("Z")[0]);

        Assert.Equal("A", adaptor.CurrentItem.AppId);
        Assert.Same(details["A"], adaptor.DetailItemsSource);
    }

    [Fact]
    public void EmptyMasterSourceClearsMasterAndDetail()
    {
        var details = new Dictionary<string, ModelCollection<AppDefinition>> { ["A"] = Rows.Loaded("a1"), ["C"] = Rows.Loaded("c1") };
        var adaptor = Adaptor(details);
        adaptor.SelectItem(adaptor.ItemsSource[0]);
        adaptor.SelectDetailItem(details["A"][0]);
        // A new master source drops the current master and its details. Setting the source to null
        // also disables Add and RemoveDetail.
        adaptor.ItemsSource = Rows.Loaded("C");
        Assert.Null(adaptor.CurrentItem);
        Assert.Null(adaptor.DetailItemsSource);
        adaptor.SelectItem(adaptor.ItemsSource[0]);
        adaptor.SelectDetailItem(details["C"][0]);

        adaptor.ItemsSource = null!;

        Assert.Null(adaptor.CurrentItem);
        Assert.Null(adaptor.DetailItemsSource);
        Assert.Null(adaptor.CurrentDetailItem);
        Assert.False(adaptor.AddCommand.CanExecute(null));
        Assert.False(adaptor.RemoveDetailCommand.CanExecute(null));
    }
}
