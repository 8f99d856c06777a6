/*
 * Builds ExampleShell with BizServerUrl aimed at the fixture's server and Console output captured
 * in a StringWriter, then drives the AppDefinitionMgt screen through Program.Execute. The tests
 * join the Console collection, which turns off parallel runs, because they swap process-wide
 * Console streams and cultures. Dispose restores the streams, the cultures and the Serilog logger.
 * Page opening and commands run inside _Pump.Run.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Serilog;
using Talletro.Shared.Extensions;
using Talletro.Client.ViewModels;
using Talletro.Example;
using VagabondK.App;

namespace Talletro.Client.Tests;

[CollectionDefinition("Console", DisableParallelization = true)]
public class ConsoleCollection { }

/// <summary>
/// The start as the example runs it, with the console taken over by the test.
/// </summary>
[Collection("Console")]
public class ExampleTests(BizServerFixture server) : IClassFixture<BizServerFixture>, IDisposable
{
    readonly TextWriter _Out = Console.Out;
    readonly TextReader _In = Console.In;
    readonly StringWriter _Output = new();
    /// <summary>
    /// Captured before any test changes cultures, so that Dispose can put them back.
    /// </summary>
    readonly CultureInfo _Culture = CultureInfo.CurrentCulture, _UICulture = CultureInfo.CurrentUICulture;
    readonly CommandPump _Pump = new();

    class ShellWithMissingExtension : ExampleShell
    {
        /// <summary>
        /// Prepends an assembly that cannot be loaded, so the test can check that the failure is
        /// logged and the other extensions still register.
        /// </summary>
        protected override string[] OnLoadExtensions() => ["Missing.Extension", .. base.OnLoadExtensions()];
        public IServiceCollection Registered => Services;
    }

    T Start<T>() where T : ExampleShell, new()
    {
        // Both must be set before construction, because the shell reads its server URL and logs
        // while it is being built.
        Environment.SetEnvironmentVariable("BizServerUrl", server.Url);
        Console.SetOut(_Output);
        return new T();
    }

    AppDefinitionMgt Open(ExampleShell shell)
    {
        PageContext<Page>? context = null;
        // The page is named by the view model's type name, and its task is waited on inside the
        // pump.
        _Pump.Run(() => context = shell.OpenPage(new Page(nameof(AppDefinitionMgt))).Result);
        return (AppDefinitionMgt)context!.ViewModel;
    }

    [Fact]
    public void ShellStartsFromSettingsAndOpensPages()
    {
        var shell = Start<ShellWithMissingExtension>();

        Assert.Equal(server.Url, shell.AppInfo.ServerInfoList.Single(s => s.Name == "biz").Url);
        Assert.Contains("ERR] LoadExtensions", _Output.ToString());
        Assert.Contains("Missing.Extension", _Output.ToString());
        Assert.Contains(shell.Registered, s => s.ServiceType == typeof(AppDefinitionMgt));
        Assert.Contains(shell.Registered, s => s.ServiceType == typeof(ProgressWait) && s.Lifetime == ServiceLifetime.Singleton);
        Assert.Same(shell, shell.Registered.Single(s => s.ServiceType == typeof(Shell)).ImplementationInstance);
        Assert.Same(shell.AppInfo, shell.Registered.BuildServiceProvider().GetRequiredService<IOptions<AppInfo>>().Value);

        var screen = Open(shell);
        Assert.NotNull(screen.AppDefinitions.ItemsSource);
        // A second open returns the same view model, passing true forces a new one, and an unknown
        // page name yields null.
        Assert.Same(screen, Open(shell));
        Assert.NotSame(screen, shell.OpenPage(new Page(nameof(AppDefinitionMgt)), true).Result!.ViewModel);
        Assert.Null(shell.OpenPage(new Page("Missing")).Result);

        // A region code such as ko-KR leaves the UI culture as it was, while the neutral ko sets
        // both the current and the default thread cultures.
        BasicShell.SetCurrentCultureCode("ko-KR");
        Assert.Equal(_UICulture, CultureInfo.CurrentUICulture);
        BasicShell.SetCurrentCultureCode("ko");
        Assert.Equal("ko", CultureInfo.CurrentUICulture.Name);
        Assert.Equal("ko", CultureInfo.DefaultThreadCurrentCulture!.Name);
        Assert.Equal("저장하시겠습니까?", "Save?".ToMsg("저장하시겠습니까?"));

        var development = Path.Combine(AppContext.BaseDirectory, "appsettings.Development.json");
        // A development settings file that raises the minimum level to Fatal must silence the
        // error on the next start. The file is deleted even if that start throws.
        File.WriteAllText(development, """{ "Serilog": { "MinimumLevel": "Fatal" } }""");
        _Output.GetStringBuilder().Clear();
        try { Start<ShellWithMissingExtension>(); }
        finally { File.Delete(development); }
        Assert.DoesNotContain("LoadExtensions", _Output.ToString());
    }

    [Fact]
    public async Task ScreenLoadsSortedAndSavesAfterValidationAndYes()
    {
        await server.Seeded(("B", 1), ("C", 0), ("A", 1));
        var screen = Open(Start<ExampleShell>());
        // Rows are expected sorted by SortOrder, then AppId: C 0, A 1, B 1.
        string[] Rows() => screen.AppDefinitions.ItemsSource!.Select(r => $"{r.AppId} {r.SortOrder} {r.ModelState}").ToArray();
        // Counts prompts by splitting the output on the prompt text, so n prompts give n+1 pieces.
        int Questions() => _Output.ToString().Split("Save?").Length - 1;
        Assert.Equal(["C 0 Unchanged", "A 1 Unchanged", "B 1 Unchanged"], Rows());

        _Pump.Run(() => Program.Execute(screen, ["add", "D", "0"]));
        Assert.Contains("focus: AppDefinitions", _Output.ToString());
        Assert.Equal(nameof(AppDefinition.AppId), screen.AppDefinitions.CurrentFieldName);
        // Answering y commits D, which then sorts into place as Unchanged.
        Console.SetIn(new StringReader("y\n"));
        _Pump.Run(() => Program.Execute(screen, ["save"]));
        Assert.Equal(["C 0 Unchanged", "D 0 Unchanged", "A 1 Unchanged", "B 1 Unchanged"], Rows());

        // A blank new row fails validation, so the save stops before asking and the prompt count
        // stays 1.
        _Pump.Run(() => screen.AppDefinitions.AddCommand.Execute(null));
        _Pump.Run(() => Program.Execute(screen, ["save"]));
        Assert.Contains("invalid: The AppId field is required.", _Output.ToString());
        Assert.Equal(1, Questions());

        // Answering n leaves A on the server, so load brings back four rows, and the save with
        // nothing changed asks nothing: two prompts in all.
        Console.SetIn(new StringReader("n\n"));
        _Pump.Run(() => Program.Execute(screen, ["remove", "A"]));
        _Pump.Run(() => Program.Execute(screen, ["save"]));
        _Pump.Run(() => Program.Execute(screen, ["load"]));
        _Pump.Run(() => Program.Execute(screen, ["save"]));
        Assert.Equal(2, Questions());
        Assert.Equal(4, Rows().Length);
    }

    public void Dispose()
    {
        Console.SetOut(_Out);
        Console.SetIn(_In);
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
        (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (_Culture, _UICulture);
        Log.Logger = Serilog.Core.Logger.None;
    }
}
