namespace Talletro.Shared.Models;

/// <summary>
/// What an app is and which servers it talks to; the shell creates it once at start.
/// </summary>
public class AppInfo(string appId, string name, IEnumerable<ServerInfo> serverInfoList, string? autoLoginUserName = null, string? autoLoginPassword = null)
{
    public string AppId { get; } = appId;
    public string Name { get; } = name;
    public IEnumerable<ServerInfo> ServerInfoList { get; } = serverInfoList;
    public string? AutoLoginUserName { get; } = autoLoginUserName;
    public string? AutoLoginPassword { get; } = autoLoginPassword;
}

/// <summary>
/// A GraphQL server by the name the view models ask for, such as "biz".
/// </summary>
public class ServerInfo(string name, string url)
{
    public string Name { get; } = name;
    public string Url { get; } = url;
}
