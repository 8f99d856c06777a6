using System.ComponentModel.DataAnnotations;
using Talletro.Client;
using VagabondK.App;

namespace Talletro.Example;

/// <summary>
/// Plays the view's part on the console: message boxes ask on standard input, focus and
/// validation failures are printed.
/// </summary>
public class ConsoleView : IMessageBox, IDialog, IFocusHandler, IViewValidator
{
    /// <summary>
    /// The view model of the page shown, whose adaptors are validated.
    /// </summary>
    public object? ViewModel { get; set; }

    /// <summary>
    /// A yes/no box reads y or n; any other box only prints.
    /// </summary>
    public Task<MessageBoxResult> Show(string messageBoxText, string caption, MessageBoxButton button, MessageImage image)
    {
        if (button is not (MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel))
        {
            Console.WriteLine($"{image}: {messageBoxText}");
            return Task.FromResult(MessageBoxResult.OK);
        }
        Console.Write($"{messageBoxText} (y/n) ");
        var answer = Console.ReadLine()?.Trim();
        Console.WriteLine(answer);
        return Task.FromResult(answer == "y" ? MessageBoxResult.Yes : MessageBoxResult.No);
    }

    public void Focus(string name) => Console.WriteLine($"focus: {name}");

    public bool DoValidate()
    {
        var results = ViewModel?.GetType().GetProperties()
            .Select(p => p.GetValue(ViewModel))
            .OfType<IValidatableObject>()
            .SelectMany(adaptor => adaptor.Validate(new ValidationContext(adaptor)))
            .ToList() ?? [];
        results.ForEach(r => Console.WriteLine($"invalid: {r.ErrorMessage}"));
        return results.Count == 0;
    }
}
