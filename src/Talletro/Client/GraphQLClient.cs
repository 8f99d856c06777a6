/*
 * Wraps an IGraphQLClient to run queries, mutations and batched saves, and turns server errors
 * into exceptions after logging the request. Each send creates a CancellationTokenSource and adds
 * it to a locked list for the length of the call, so IsBusy reports whether any call is in flight
 * and Cancel/CancelAfter reach every pending call. GetItem and GetItems<T> return context objects
 * bound to this client, and GetItems(params) merges several contexts into one query document.
 * SaveItem, SaveItems and DeleteItem fill a GraphQLMutationBag and send it as a single mutation
 * named "update". While Client is null, the send methods return null without sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Talletro.Shared;
using Talletro.Shared.Models;
using Talletro.Shared.Graphql;
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Talletro.Shared.Extensions;
using System.Text;
using GraphQL.Client.Extensions;

namespace Talletro.Client
{
    public class GraphQLClient : NotifyPropertyChangeObject, IDisposable
    {
        /// <summary>
        /// Holds one source per call still running. It is shared by the add/remove helpers and the
        /// cancel methods, and each of them touches it only under the lock below.
        /// </summary>
        List<CancellationTokenSource> _CancellationTokenSources = [];
        object _CancellationTokenSourcesLock = new();

        /// <summary>
        /// True while at least one call's source is registered. It starts as false through the
        /// default passed to Get.
        /// </summary>
        public bool IsBusy { get => Get(false); private set => Set(value); }

        /// <summary>
        /// Can be replaced at any time. Setting it to null makes every send method return null.
        /// </summary>
        public IGraphQLClient Client { get => Get<IGraphQLClient>(); set => Set(value); }

        ~GraphQLClient()
        {
            Dispose();
        }

        /// <summary>
        /// Adding the source and recomputing IsBusy inside the same lock keeps the flag in step
        /// with the list when calls start and finish on different threads.
        /// </summary>
        void AddCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            lock (_CancellationTokenSourcesLock)
            {
                _CancellationTokenSources.Add(cancellationTokenSource);
                UpdateBusyStatus();
            }
        }

        void RemoveCancellationTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            lock (_CancellationTokenSourcesLock)
            {
                _CancellationTokenSources.Remove(cancellationTokenSource);
                UpdateBusyStatus();
            }
        }

        /// <summary>
        /// Called only from the add and remove helpers while they hold the lock, so the count it
        /// reads is stable.
        /// </summary>
        void UpdateBusyStatus()
        {
            IsBusy = _CancellationTokenSources.Count() > 0;
        }

        /// <summary>
        /// Signals only the sources registered at this moment. A call started afterwards gets a
        /// fresh source and is not affected.
        /// </summary>
        public void Cancel()
        {
            lock (_CancellationTokenSourcesLock)
            {
                _CancellationTokenSources.ForEach(c => c.Cancel());
            }
        }

        /// <summary>
        /// Schedules cancellation for the calls already running. Calls started later get no timeout
        /// from this.
        /// </summary>
        public void CancelAfter(int millisecondsDelay)
        {
            lock (_CancellationTokenSourcesLock)
            {
                _CancellationTokenSources.ForEach(c => c.CancelAfter(millisecondsDelay));
            }
        }

        public void CancelAfter(TimeSpan delay)
        {
            lock (_CancellationTokenSourcesLock)
            {
                _CancellationTokenSources.ForEach(c => c.CancelAfter(delay));
            }
        }

        /// <summary>
        /// The context's query name is the model type's name as written, for example "Order" for a
        /// type named Order.
        /// </summary>
        public TalletroGraphQLContext<T> GetItem<T>() where T : ModelBase
            => new(this) { QueryName = typeof(T).Name };

        /// <summary>
        /// Uses the type name passed through ToPluralize, for the paginated list query.
        /// </summary>
        public TalletroGraphQLPaginationContext<T> GetItems<T>() where T : ModelBase
            => new(this) { QueryName = typeof(T).Name.ToPluralize() };

        /// <summary>
        /// Builds one "query(...){...}" document from all requests, sends it once, and hands the
        /// response fields to the result. The result uses the query names recorded per request type
        /// to sort them back out.
        /// </summary>
        public async Task<PaginationConnectionCollection> GetItems(params TalletroGraphQLContext[] requests)
        {
            PaginationConnectionCollection result = new();
            try
            {
                List<string> graphQLQueries = [];
                Dictionary<string, object> variables = [];

                foreach (var request in requests)
                {
                    // A variable that an earlier request sends with another value is renamed in
                    // this request, still feeding the same argument, so each request keeps its own
                    // value. For example, {id:1} and then {id:2} send id=1 and id1=2.
                    foreach (var (key, value) in request.Variables.Where(v => v.Value != null && variables.TryGetValue(v.Key, out var sent) && !Equals(sent, v.Value)).ToList())
                    {
                        // The suffix is the number of queries already added, that is this
                        // request's position. A clashing key in the third request therefore
                        // becomes key2.
                        var name = $"{key}{graphQLQueries.Count}";
                        request.Variables.Remove(key);
                        request.Variables[name] = value;
                        // Keeps the original argument name for the renamed variable. If the key
                        // already had a mapped argument, that mapping carries over; otherwise the
                        // old key itself becomes the argument.
                        request.ArgumentNames[name] = request.ArgumentNames.Remove(key, out var argName) ? argName : key;
                    }
                    // Called after renaming, so the query text it produces refers to the new
                    // variable names.
                    var (queryName, query) = request.GetQuery();
                    result.SetQueryName(request.Type, queryName);
                    graphQLQueries.Add(query);
                    // Null-valued variables are dropped, and a key that two requests share with
                    // the same value is sent once.
                    variables = variables.Union(request.Variables.Where(pair => pair.Value != null))
                        .GroupBy(d => d.Key)
                        .ToDictionary(pair=>pair.Key, pair=> pair.FirstOrDefault().Value);
                }

                StringBuilder queryBuilder = new("query");
                // With no variables the header stays a bare "query" with no parentheses.
                if (variables.Count > 0)
                {
                    queryBuilder.Append("(");
                    // Each declared type is derived from the variable's value. For example, one
                    // variable id gives "query($id:<type>){...}".
                    queryBuilder.Append(string.Join(" ", variables.Where(s => s.Value != null).Select(v => "$" + v.Key + ":" + TalletroGraphQLContext.ConvertGraphQLTypeName(v.Value))));
                    queryBuilder.Append(")");
                }
                // The query bodies are joined with spaces inside one pair of braces, so the server
                // runs them as a single operation.
                var values = await SendQueryAsync($"{queryBuilder}{{{string.Join(" ", graphQLQueries)}}}", variables);

                result.Set(values.ToArray());
            }
            catch
            {
                throw;
            }
            return result;
        }

        public async Task<Dictionary<string, JToken>> SendQueryAsync(string query, object variables = null, string operationName = null)
        {
            // Returns null without creating a source, so IsBusy is not touched.
            if (Client is null) return null;

            using CancellationTokenSource cancellationTokenSource = new();
            // Registered before the await so that IsBusy and Cancel cover the whole call. The
            // finally block unregisters it before the using declaration disposes it.
            AddCancellationTokenSource(cancellationTokenSource);

            try
            {
                var response = await Client.SendQueryAsync<dynamic>(query, variables, operationName, () => { return new Dictionary<string, JToken>(); }, cancellationTokenSource.Token);
                // Server errors become an exception. Its message is the first error's message, and
                // the inner exception carries all the errors serialized as JSON.
                if (response.Errors?.Length > 0)
                {
                    var innerException = new Exception(JsonConvert.SerializeObject(response.Errors));
                    throw new Exception(response.Errors?.FirstOrDefault()?.Message ?? "GraphQL SendQueryAsync Error", innerException);
                }

                // Returns the data keyed by top-level field name, or null when the response has no
                // data.
                return response.Data?.ToObject<Dictionary<string, JToken>>();
            }
            catch (Exception ex)
            {
                // The request is logged at debug level before the error is logged, and the bare
                // throw rethrows with the original stack.
                Log.Debug($"query: {query}");
                Log.Debug($"variables: {JsonConvert.SerializeObject(variables)}");
                Log.Debug($"operationName: {operationName}");
                Log.Error(ex, "GraphQL SendQueryAsync Exception");
                throw;
            }
            finally
            {
                RemoveCancellationTokenSource(cancellationTokenSource);
            }
        }

        /// <summary>
        /// Same steps as SendQueryAsync, but sent as a mutation.
        /// </summary>
        public async Task<Dictionary<string, JToken>> SendMutationAsync(string query, object variables = null, string operationName = null)
        {
            if (Client is null) return null;

            using CancellationTokenSource cancellationTokenSource = new();
            AddCancellationTokenSource(cancellationTokenSource);

            try
            {
                var response = await Client.SendMutationAsync<dynamic>(query, variables, operationName, () => { return new Dictionary<string, JToken>(); }, cancellationTokenSource.Token);
                if (response.Errors?.Length > 0)
                {
                    var innerException = new Exception(JsonConvert.SerializeObject(response.Errors));
                    throw new Exception(response.Errors?.FirstOrDefault()?.Message ?? "GraphQL SendMutationAsync Error", innerException);
                }
                return response.Data?.ToObject<Dictionary<string, JToken>>();
            }
            catch (Exception ex)
            {
                Log.Debug($"query: {query}");
                Log.Debug($"variables: {JsonConvert.SerializeObject(variables)}");
                Log.Debug($"operationName: {operationName}");
                Log.Error(ex, "GraphQL SendMutationAsync Exception");
                throw;
            }
            finally
            {
                RemoveCancellationTokenSource(cancellationTokenSource);
            }
        }

        /// <summary>
        /// A single item goes through UpdateItems, while the enumerable overload below goes through
        /// InsertItems. Both forward addWithUpdate.
        /// </summary>
        public Task<bool?> SaveItem<T>(T item, bool addWithUpdate = false) where T : ModelBase
        {
            GraphQLMutationBag mutationBag = new();
            mutationBag.UpdateItems([item], addWithUpdate);
            return SaveItems(mutationBag);
        }

        public Task<bool?> SaveItems<T>(IEnumerable<T> items, bool addWithUpdate = false) where T : ModelBase
        {
            GraphQLMutationBag mutationBag = new();
            mutationBag.InsertItems(items, addWithUpdate);
            return SaveItems(mutationBag);
        }

        public Task<bool?> DeleteItem<T>(T item) where T : ModelBase
        {
            GraphQLMutationBag mutationBag = new();
            mutationBag.DeleteItems([item]);
            return SaveItems(mutationBag);
        }

        /// <summary>
        /// Sends the whole bag as one mutation and returns true once the server reports no errors.
        /// The response data is not read. It returns null when Client is null, and it never returns
        /// false.
        /// </summary>
        public async Task<bool?> SaveItems(GraphQLMutationBag items)
        {
            if (Client is null) return null;

            using CancellationTokenSource cancellationTokenSource = new();
            AddCancellationTokenSource(cancellationTokenSource);

            try
            {
                var (queryString, variableString) = items.GetQueryString();

                // The operation name "update" matches the name written into the mutation text, and
                // the bag supplies the variables and the response shape.
                var response = await Client.SendMutationAsync<object>($"mutation update({variableString}){{{queryString}}}", items.GetVariables(), "update", () => { return items.GetResponseType(); }, cancellationTokenSource.Token);
                if (response.Errors?.Length > 0)
                {
                    var innerException = new Exception(JsonConvert.SerializeObject(response.Errors));
                    throw new Exception(response.Errors?.FirstOrDefault()?.Message ?? "GraphQL SendMutationAsync Error", innerException);
                }
            }
            catch (Exception ex)
            {
                // Rebuilds the mutation text only for the debug log, because the copy built in the
                // try block is out of scope here.
                var (queryString, variableString) = items.GetQueryString();
                Log.Debug($"mutation update({variableString}){{{queryString}}}");

                Log.Error(ex, "GraphQL SaveItems Exception");
                throw;
            }
            finally
            {
                RemoveCancellationTokenSource(cancellationTokenSource);
            }
            return true;
        }

        /// <summary>
        /// Cancels pending calls first, then disposes the inner client if it is disposable, and
        /// clears it so later sends return null.
        /// </summary>
        public void Dispose()
        {
            Cancel();
            (Client as IDisposable)?.Dispose();
            Client = null;
        }
    }
}
