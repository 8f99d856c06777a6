using Talletro.Shared;
using Talletro.Shared.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualBasic;
using Serilog;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using VagabondK;
using VagabondK.App;
using Page = Talletro.Shared.Models.Page;

namespace Talletro.Client;

/// <summary>
/// 앱의 기본 형태를 만들어주는 Shell의 기능을 지원하는 클래스입니다.
/// </summary>
public abstract class BasicShell : Shell<Page>
{
    /// <summary>
    /// 앱 정보 객체를 생성해 반환합니다.
    /// </summary>
    /// <returns> 앱에 정보를 포함하고 있는 객체 </returns>
    protected abstract AppInfo OnCreateAppInfo();

    /// <summary>
    /// 각 앱의 환경에 따른 GraphQL 서버로 접속하기 위한 클라이언트 서비스를 AddSingleton 합니다.
    /// </summary>
    /// <param name="services">GraphQL 서버 클라이언트 서비스 컬렉션</param>
    protected abstract void OnInitializeClientService(IServiceCollection services);

    /// <summary>
    /// 로드할 확장모듈을 로드합니다.
    /// </summary>
    protected abstract string[] OnLoadExtensions();

    protected BasicShell() : this(new ServiceCollection()) { }

    /// <summary>
    /// 서비스 컬랙션 정보를 받아와 객체 초기화를 진행합니다.
    /// 로그 설정
    /// appInfo 설정
    /// DI 설정
    /// 확장 모듄 로드 설정
    /// 클라이언트 서비스 설정
    /// </summary>
    /// <param name="services"></param>
    protected BasicShell(IServiceCollection services) : base(services)
    {
        // The development file is optional and added last, so it overrides any keys it shares
        // with the required appsettings.json.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json", false, true)
            .AddJsonFile("appsettings.Development.json", true, true)
            .Build();
        // The logger is set up before any other step so that failures while loading extensions
        // below can already be logged.
        Serilog.Log.Logger = new Serilog.LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .CreateLogger();
        AppInfo = OnCreateAppInfo();

        // The options hand out the shell's own AppInfo, so a service that asks for
        // IOptions<AppInfo> gets its app id, servers and login settings.
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(AppInfo));

        // The shell registers itself so that services resolved later can depend on it.
        services?.AddSingleton<Shell>(this);

        foreach (var extension in OnLoadExtensions())
        {
            // A failing extension is logged and skipped, and the remaining extensions still load.
            try { services?.AddServices(extension); }
            catch (Exception e) { Serilog.Log.Error(e, "LoadExtensions"); }
        }

        // The client service is registered last, after extensions, so its registrations are added
        // after theirs.
        OnInitializeClientService(services);
    }

    /// <summary>
    /// 할당된 앱 정보 객체를 반환합니다.
    /// </summary>
    public AppInfo AppInfo { get; private set; }

    /// <summary>
    /// 앱 정보를 가지고있는 객체에서 앱 아이디 문자열을 반환합니다.
    /// </summary>
    public string? AppId => AppInfo?.AppId;

    /// <summary>
    /// 프로그램 전역 문화권을 설정합니다.
    /// </summary>
    /// <param name="cultureCode"></param>
    public static void SetCurrentCultureCode(string cultureCode)
    {
        try
        {
            var cultureInfo = CultureInfo.GetCultureInfo(cultureCode);
            // The culture is applied only when the code is a bare two-letter language such as
            // "ko". A code like "ko-KR" is ignored, and an unknown code throws and is swallowed.
            if (cultureInfo?.TwoLetterISOLanguageName?.ToUpper() == cultureCode.ToUpper())
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                // Also sets the defaults so that threads started later pick up the same culture.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            }
        }
        catch { }
    }

    #region Basic_Page
    /// <summary>
    /// A plain open is treated as a non-duplicate request.
    /// </summary>
    public override async Task<PageContext<Page>?> OpenPage(Page pageData)
        => await OpenPage(pageData, false);

    public abstract Task<PageContext<Page>?> OpenPage(Page pageData, bool isDuplacate = false);
    #endregion
}
