/*
 * Tests how ProgressWait looks up messages by key and picks text by culture, the IMessageBox
 * helper extensions, and the defaults and change notices of the file dialog options.
 * Messages.Default and CultureInfo.CurrentCulture are static state that the tests set and then put
 * back. A recording message box and dialogs that always return true take the place of real UI.
 */
using System.Globalization;
using VagabondK.App;

namespace Talletro.Client.Tests;

public class ProgressWaitTests
{
    [Fact]
    public void ShowsMessagesByKeyFormattedOrTheFallback()
    {
        // Each key maps to one or more lines of text, and ShowMessage joins and formats these
        // lines.
        Messages.Default = new Messages(new Dictionary<string, string[]>
        {
            ["Saving"] = ["Saving {0}", "of {1}"],
            ["PleaseWait"] = ["Wait"],
        });
        var wait = new ProgressWait();

        // With no key, ShowMessage shows the PleaseWait lines and sets IsBusy.
        wait.ShowMessage();
        Assert.Equal(("Wait", true), (wait.Message, wait.IsBusy));
        // The two Saving lines are joined with " " and then formatted, so "Saving {0}" and "of
        // {1}" with A and 2 become "Saving A of 2".
        wait.ShowMessage("Saving", ["A", 2], " ");
        Assert.Equal("Saving A of 2", wait.Message);
        // With several keys, the lines of each key that is found are joined with the separator.
        // The unknown key is skipped, and the placeholders stay because no arguments are given.
        wait.ShowMessage(["PleaseWait", "Missing", "Saving"], "|");
        Assert.Equal("Wait|Saving {0}|of {1}", wait.Message);
        // With no separator the lines are joined with CRLF, and this call leaves the placeholders
        // unformatted.
        wait.ShowMessage(["Saving"], ["A"]);
        Assert.Equal("Saving {0}\r\nof {1}", wait.Message);
        // An unknown key shows the built-in fallback text.
        wait.ShowMessage("Missing", ["A"]);
        Assert.Equal("잠시만 기다려 주세요...", wait.Message);
        Messages.Default = null;
        // When no Messages.Default is set, ShowMessage shows the same fallback text.
        wait.ShowMessage();
        Assert.Equal("잠시만 기다려 주세요...", wait.Message);

        wait.Hide();
        Assert.False(wait.IsBusy);
    }

    [Fact]
    public void StaticMessageFollowsTheCultureLanguage()
    {
        var wait = new ProgressWait();
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("ja-JP");
        // Under ja-JP the ja argument is chosen over the default text.
        wait.ShowStaticMessage("Wait", ja: "お待ちください");
        Assert.Equal("お待ちください", wait.Message);
        // When there is no text for the current language, the first argument is shown.
        wait.ShowStaticMessage("Wait", ko: "대기");
        Assert.Equal("Wait", wait.Message);
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fi");
        wait.ShowStaticMessage("Wait", ko: "대기");
        // The culture is put back before the assertion, so a failing assertion cannot leave the
        // culture changed for later tests.
        CultureInfo.CurrentCulture = culture;
        Assert.Equal("Wait", wait.Message);
    }
}

public class MessageBoxExtensionsTests
{
    /// <summary>
    /// Records every Show call and always answers Yes, so the tests can check the arguments each
    /// extension passes.
    /// </summary>
    class RecordingMessageBox : IMessageBox
    {
        public List<(string, string, MessageBoxButton, MessageImage)> Shown { get; } = [];
        public Task<MessageBoxResult> Show(string messageBoxText, string caption, MessageBoxButton button, MessageImage image)
        {
            Shown.Add((messageBoxText, caption, button, image));
            return Task.FromResult(MessageBoxResult.Yes);
        }
    }

    [Fact]
    public async Task EachKindShowsItsButtonsAndImage()
    {
        var box = new RecordingMessageBox();

        Assert.Equal(MessageBoxResult.Yes, await box.Question("Save?"));
        await box.Error("Failed", "Title");
        await box.Warning("Careful");
        await box.Info("Done");

        // Question uses YesNo buttons, and the other helpers use OK. When no caption is given, it
        // becomes an empty string.
        Assert.Equal([("Save?", "", MessageBoxButton.YesNo, MessageImage.Question), ("Failed", "Title", MessageBoxButton.OK, MessageImage.Error),
            ("Careful", "", MessageBoxButton.OK, MessageImage.Warning), ("Done", "", MessageBoxButton.OK, MessageImage.Information)], box.Shown);
    }
}

public class FileDialogTests
{
    /// <summary>
    /// Overrides ShowDialogAsync to report true without opening any window.
    /// </summary>
    class OpenDialog : OpenFileDialog { public override Task<bool?> ShowDialogAsync() => Task.FromResult<bool?>(true); }
    class SaveDialog : SaveFileDialog { public override Task<bool?> ShowDialogAsync() => Task.FromResult<bool?>(true); }

    [Fact]
    public void OptionsHaveTheirDefaultsAndNotifyChanges()
    {
        var open = new OpenDialog();
        var save = new SaveDialog();
        var changes = new List<string>();
        open.PropertyChanged += (_, e) => changes.Add(e.PropertyName!);

        Assert.Equal((1, "", false, false), (open.FilterIndex, open.Filter, open.Multiselect, open.AddExtension));
        Assert.Equal((true, false), (save.OverwritePrompt, save.CreatePrompt));
        // FileNames starts as one empty string, and each dialog has its own array. Repeated reads
        // of SafeFileNames return the same instance.
        Assert.Equal([""], open.FileNames);
        Assert.NotSame(open.FileNames, save.FileNames);
        Assert.Same(open.SafeFileNames, open.SafeFileNames);

        open.Multiselect = true;
        // Setting the same value a second time raises no notice, so the list below holds
        // Multiselect only once.
        open.Multiselect = true;
        open.FileName = "a.txt";

        Assert.Equal([nameof(open.Multiselect), nameof(open.FileName)], changes);
        Assert.True(open.Multiselect);
    }
}
