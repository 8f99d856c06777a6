/*
 * Edits a list of app definitions fetched through a GraphQL client built from the "biz" factory
 * name. OnLoaded triggers Load, which queries the items sorted by SortOrder and then AppId and
 * puts them into the AppDefinitions adaptor. Save validates the view, collects the changed items,
 * asks the user to confirm, saves them, and then reloads.
 */
using GraphQL.Client.Extensions;
using Talletro.Shared;
using Talletro.Shared.Models;
using VagabondK.App;

namespace Talletro.Client.ViewModels;

[ViewModel]
public class AppDefinitionMgt : NotifyPropertyChangeObject, INotifyLoaded
{
    private IMessageBox _MessageBox;
    private IDialog _Dialog;
    private IFocusHandler _FocusHandler;
    private IViewValidator _ViewValidator;

    public AppDefinitionMgt(IGraphQLClientFactory graphQLClientFactory, IMessageBox messageBox, IDialog dialog, IFocusHandler focusHandler,
                            IViewValidator viewValidator)
    {
        GraphQLClient = new GraphQLClient { Client = graphQLClientFactory.CreateGraphQLClient("biz") };
        _MessageBox = messageBox;
        _Dialog = dialog;
        _FocusHandler = focusHandler;
        _ViewValidator = viewValidator;

        // When a row is added, focus moves to the AppDefinitions control and the current field
        // becomes "AppId", the value nameof yields.
        AppDefinitions.OnAddedDelegate = addedItem =>
        {
            _FocusHandler.Focus("AppDefinitions");
            AppDefinitions.CurrentFieldName = nameof(addedItem.AppId);
        };
    }

    public GraphQLClient GraphQLClient
    {
        get => Get(default(GraphQLClient));
        set => Set(value);
    }

    public ModelAdaptor<AppDefinition> AppDefinitions
    {
        // Get receives a factory for an empty adaptor, and the constructor relies on this when it
        // sets OnAddedDelegate.
        get => Get(() => new ModelAdaptor<AppDefinition>());
        set => Set(value);
    }

    public InstantCommand LoadCommand => GetCommand(Load);

    public InstantCommand SaveCommand => GetCommand(Save);

    public void OnLoaded()
    {
        Load();
    }

    private async void Load()
    {
        // SortOrder is the first sort key and AppId breaks ties; assigning replaces ItemsSource
        // with the new result.
        AppDefinitions.ItemsSource = await GraphQLClient.GetItems<AppDefinition>().OrderBy(new SortInput(nameof(AppDefinition.SortOrder)),
                                                                                           new SortInput(nameof(AppDefinition.AppId))).Select();
    }

    private async void Save()
    {
        if (_ViewValidator.DoValidate() == false)
            return;

        // A null ItemsSource gives null items, so the "== true" check treats null and an empty
        // change set alike as nothing to save.
        var items = AppDefinitions.ItemsSource?.GetChanges();
        var neededSave = items?.Any() == true;
        if (neededSave)
            neededSave = await _MessageBox.Question("Save?".ToMsg("저장하시겠습니까?")) == MessageBoxResult.Yes;

        if (neededSave)
        {
            await GraphQLClient.SaveItems(items, false);
            // Reload so the list reflects what the server now holds.
            Load();
        }
    }
}
