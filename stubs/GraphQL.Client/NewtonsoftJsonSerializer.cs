// Stand-in for GraphQL.Client.Serializer.Newtonsoft (not served): writes requests and reads
// responses with Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GraphQL.Client.Serializer.Newtonsoft;

public class NewtonsoftJsonSerializer
{
    /// <summary>
    /// Property names become camel case as GraphQL input fields are, while dictionary keys, which
    /// are variable names, stay as they are.
    /// </summary>
    private readonly JsonSerializerSettings _Settings = new()
    {
        ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy(false, true) },
    };

    public string SerializeRequest(string query, object? variables, string? operationName)
        => JsonConvert.SerializeObject(new { query, variables, operationName }, _Settings);

    public GraphQLResponse<T> DeserializeResponse<T>(string json)
        => JsonConvert.DeserializeObject<GraphQLResponse<T>>(json, _Settings)!;
}
