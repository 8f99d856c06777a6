using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Talletro.Shared.Models;

namespace Talletro.Shared;

/// <summary>
/// Gives a view model the client of a server by its name, so that no view model knows addresses.
/// </summary>
public interface IGraphQLClientFactory
{
    IGraphQLClient CreateGraphQLClient(string name);
}

/// <summary>
/// Looks the name up in the app's server list; an unknown name throws.
/// </summary>
public class GraphQLClientFactory(AppInfo appInfo) : IGraphQLClientFactory
{
    public IGraphQLClient CreateGraphQLClient(string name)
        => new GraphQLHttpClient(appInfo.ServerInfoList.First(s => s.Name == name).Url, new NewtonsoftJsonSerializer());
}
