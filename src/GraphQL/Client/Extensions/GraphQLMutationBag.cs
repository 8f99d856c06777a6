/*
 * Collects pending model changes by type and operation and turns them into one batched GraphQL
 * mutation. It holds three stores: mutation fields, variable declarations and a map from variable
 * names to item sequences. InsertItems sorts a collection by each record's ModelState and hands
 * the groups to AddItems, DeleteItems and UpdateItems, which all write to those stores. The first
 * call for a key registers one field and one declaration; later calls with that key only merge
 * items. GetQueryString, GetVariables and GetResponseType read the accumulated state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talletro.Shared.Models;

namespace GraphQL.Client.Extensions
{
    public class GraphQLMutationBag
    {
        /// <summary>
        /// Maps each variable name, written without the $ sign, to the items sent under it. Each
        /// key has exactly one matching entry in Queries and one in Variables.
        /// </summary>
        private Dictionary<string, IEnumerable> Items = new Dictionary<string, IEnumerable>();
        /// <summary>
        /// Mutation fields in the order their keys were first registered.
        /// </summary>
        private List<string> Queries = new List<string>();
        /// <summary>
        /// Variable declarations, parallel to Queries.
        /// </summary>
        private List<string> Variables = new List<string>();

        /// <summary>
        /// Records in any state other than Added, Modified or Deleted are ignored. The groups are
        /// lazy LINQ queries over items and are stored unmaterialized, so they are evaluated each
        /// time a stored sequence is enumerated. For keys not yet registered, fields are added in
        /// the order add, delete, update.
        /// </summary>
        public void InsertItems<T>(IEnumerable<T>? items, bool addWithUpdate = false) where T : ModelBase
        {
            var delItems = items != null ? items.Where(i => i.ModelState == ModelState.Deleted) : null;
            // With addWithUpdate, added records are excluded here and routed, with the modified
            // ones, into the set sent through addOrUpdate.
            var addItems = items != null ? items.Where(i => i.ModelState == ModelState.Added && !addWithUpdate) : null;
            var uptItems = items != null ? items.Where(i => i.ModelState == ModelState.Modified || (addWithUpdate && i.ModelState == ModelState.Added)) : null;

            if (addItems != null && addItems.Any())
                AddItems(addItems);
            if (delItems != null && delItems.Any())
                DeleteItems(delItems);
            if (uptItems != null && uptItems.Any())
                UpdateItems(uptItems, addWithUpdate);
        }

        /// <summary>
        /// A null item is ignored. Otherwise the item is wrapped in an array and merged into the
        /// same key AddItems uses.
        /// </summary>
        public void AddItem<T>(T item) where T : ModelBase
        {
            if (item != null)
                AddItems(new[] { item });
        }

        public void DeleteItem<T>(T item) where T : ModelBase
        {
            if (item != null)
                DeleteItems(new[] { item });
        }

        public void UpdateItem<T>(T item, bool addWithUpdate = false) where T : ModelBase
        {
            if (item != null)
                UpdateItems(new[] { item }, addWithUpdate);
        }

        public void AddItems<T>(IEnumerable<T>? items) where T : ModelBase
        {
            // The name comes from the compile-time type argument T, not from each item's runtime
            // type. Derived records passed as a base type are therefore grouped under the base
            // name.
            var typeName = typeof(T).Name;
            var pluralTypeName = typeName.ToPluralize();

            if (items != null && items.Any())
            {
                // Example: for T named Order, if ToPluralize gives Orders, the key is addedOrders,
                // the field is addOrders(items:$addedOrders) and the declaration is
                // $addedOrders:[OrderInput].
                var key = $"added{pluralTypeName}";

                if (Items.TryGetValue(key, out var initItems))
                {
                    // A repeat call for the same key adds no new field. The new items are placed
                    // before those already stored, and the merged sequence stays lazy.
                    Items[key] = items.Concat(initItems.OfType<T>() ?? Enumerable.Empty<T>());
                }
                else
                {
                    Queries.Add($"add{pluralTypeName}(items:${key})");
                    Variables.Add($"${key}:[{typeName}Input]");

                    Items[key] = items;
                }
            }
        }

        public void DeleteItems<T>(IEnumerable<T>? items) where T : ModelBase
        {
            var typeName = typeof(T).Name;
            var pluralTypeName = typeName.ToPluralize();

            if (items != null && items.Any())
            {
                // Same scheme as AddItems, with the deleted key prefix and the delete field
                // prefix.
                var key = $"deleted{pluralTypeName}";

                if (Items.TryGetValue(key, out var initItems))
                {
                    Items[key] = items.Concat(initItems.OfType<T>() ?? Enumerable.Empty<T>());
                }
                else
                {
                    Queries.Add($"delete{pluralTypeName}(items:${key})");
                    Variables.Add($"${key}:[{typeName}Input]");

                    Items[key] = items;
                }
            }
        }

        public void UpdateItems<T>(IEnumerable<T>? items, bool addWithUpdate = false) where T : ModelBase
        {
            var typeName = typeof(T).Name;
            var pluralTypeName = typeName.ToPluralize();

            if (items != null && items.Any())
            {
                // Plain updates and addOrUpdate get keys of their own, so records sent with
                // addWithUpdate are never joined to a plain update and left uncreated.
                var key = addWithUpdate ? $"addOrUpdated{pluralTypeName}" : $"updated{pluralTypeName}";
                // With addWithUpdate, the key and field use addOrUpdated and addOrUpdate;
                // otherwise they use updated and update.
                var value = addWithUpdate ? $"addOrUpdate{pluralTypeName}(items:${key})" : $"update{pluralTypeName}(items:${key})";

                if (Items.TryGetValue(key, out var initItems))
                {
                    Items[key] = items.Concat(initItems.OfType<T>() ?? Enumerable.Empty<T>());
                }
                else
                {
                    Queries.Add(value);
                    Variables.Add($"${key}:[{typeName}Input]");

                    Items[key] = items;
                }
            }
        }

        public (string queryString, string variableString) GetQueryString()
        {
            // Both parts are joined with single spaces, and both are empty strings when nothing
            // was registered.
            return new(string.Join(" ", Queries), string.Join(" ", Variables));
        }

        public Dictionary<string, IEnumerable> GetVariables()
        {
            // Returns the bag's own dictionary rather than a copy, so changes made through it
            // change what the bag sends.
            return Items;
        }

        public Dictionary<string, int> GetResponseType()
        {
            // Maps each registered variable name to 0, giving one entry per mutation field.
            return Items.ToDictionary(i => i.Key, i => 0);
        }
    }
}
