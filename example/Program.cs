/*
 * Opens the AppDefinitionMgt page inside a CommandPump, so that any async loading it starts has
 * ended before input is read. Each input line is then split on spaces and handed to Execute under
 * a new pump run. An exception from a command, including one thrown by work it started, is printed
 * and the loop reads on. End of input or quit ends the loop.
 */
using Talletro.Client;
using Talletro.Client.ViewModels;
using Talletro.Shared.Models;

namespace Talletro.Example;

/// <summary>
/// The start: opens the AppDefinitionMgt page and runs its commands from standard input, one a
/// line, with the console as its view.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0)
            BasicShell.SetCurrentCultureCode(args[0]);

        var shell = new ExampleShell();
        var pump = new CommandPump();
        AppDefinitionMgt? screen = null;
        // Result does not wait here, since ExampleShell.OpenPage hands back a finished task;
        // screen stays null when the view model is not registered.
        pump.Run(() => screen = (AppDefinitionMgt?)shell.OpenPage(new Page(nameof(AppDefinitionMgt))).Result?.ViewModel);

        string? line;
        while ((line = Console.ReadLine()) is not null && line.Trim() != "quit")
        {
            try
            {
                // The lambda captures this line's words, and Run returns only after the operations
                // and callbacks the command started are done.
                pump.Run(() => Execute(screen!, line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
            catch (Exception e)
            {
                Console.WriteLine($"error: {e.Message}");
            }
        }
    }

    /// <summary>
    /// A command works the screen as a user would: through its commands and the adaptor's rows.
    /// </summary>
    public static void Execute(AppDefinitionMgt screen, string[] words)
    {
        var adaptor = screen.AppDefinitions;
        // A missing AppId throws ArgumentException, which Main prints as an error.
        AppDefinition Row(string appId) => adaptor.ItemsSource?.FirstOrDefault(r => r.AppId == appId)
            ?? throw new ArgumentException($"no row {appId}");

        // The list patterns match the whole word array, so "add x" with no sort order falls to the
        // help text.
        switch (words)
        {
            case ["list"]:
                foreach (var row in adaptor.ItemsSource ?? [])
                    Console.WriteLine($"{row.AppId} {row.SortOrder} {row.ModelState}");
                break;
            case ["load"]:
                screen.LoadCommand.Execute(null);
                break;
            // "add x 3" runs AddCommand and then fills the new current row with AppId x and
            // SortOrder 3; a sort order that is not a number throws from int.Parse after the row
            // is added.
            case ["add", var appId, var sortOrder]:
                adaptor.AddCommand.Execute(null);
                adaptor.CurrentItem!.AppId = appId;
                adaptor.CurrentItem.SortOrder = int.Parse(sortOrder);
                break;
            case ["set", var appId, var sortOrder]:
                // Selecting first makes the row the adaptor's CurrentItem, which the edit and
                // RemoveCommand act on.
                adaptor.SelectItem(Row(appId));
                adaptor.CurrentItem!.SortOrder = int.Parse(sortOrder);
                break;
            case ["remove", var appId]:
                adaptor.SelectItem(Row(appId));
                adaptor.RemoveCommand.Execute(null);
                break;
            case ["save"]:
                screen.SaveCommand.Execute(null);
                break;
            default:
                Console.WriteLine("commands: list, load, add <appId> <sortOrder>, set <appId> <sortOrder>, remove <appId>, save, quit");
                break;
        }
    }
}
