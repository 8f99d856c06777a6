/*
 * Extension methods that turn Include and ThenInclude navigation lambdas into GraphQL field
 * fragments and store them on a context's IncludeStack. An Include call takes the last member name
 * of its lambda and builds a fragment from that field, its arguments and its selection. It then
 * pushes that fragment as a new top entry with an empty child stack. A ThenInclude call builds a
 * fragment the same way and pushes it onto the child stack of whatever entry is on top. Each
 * fragment is a composite format template: doubled braces stand for literal ones, and {0} marks
 * where nested fields go. Collection overloads add where and order arguments, plus cursor
 * arguments and a pageInfo/totalCount/nodes connection shape for properties marked with
 * HotChocolate's UsePaging attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Talletro.Shared.Models;

namespace GraphQL.Client.Extensions
{
    public static partial class GraphQLContextExtensions
    {
        #region Include, ThenInclude 메소드

        /// <summary>
        /// When passed through string.Format, each {{{{ becomes {{ and each }}}} becomes }}, so the
        /// output is still a template. {0} is the field name, {1} the argument list, {2} the
        /// optional edges block and {3} the selection. {4} receives Arg0Format, which leaves a
        /// literal {0} inside nodes. Example: name orders, args (first:10), no edges and selection
        /// id give orders(first:10){{pageInfo{{hasNextPage hasPreviousPage startCursor endCursor}}
        /// totalCount nodes{{id{0}}}}}.
        /// </summary>
        private const string PaginationQueryFormat = "{0}{1}{{{{pageInfo{{{{hasNextPage hasPreviousPage startCursor endCursor}}}} totalCount{2} nodes{{{{{3}{4}}}}}}}}}";
        /// <summary>
        /// Always inserted as an argument or interpolated value, never parsed as a format item, so
        /// every fragment ends its selection with a literal {0} slot for nested fields.
        /// </summary>
        private const string Arg0Format = "{0}";

        /// <summary>
        /// Starts a new include root for a single navigation property. The fragment carries no
        /// arguments, only name{{selection{0}}}, and is pushed with an empty child stack. The
        /// returned context is typed on TProperty so a following ThenInclude takes a lambda over
        /// the included type; it is returned even when nothing was pushed.
        /// </summary>
        public static IncludeTalletroGraphQLContext<T, TProperty> Include<T, TProperty>(
            this TalletroGraphQLContext<T> context,
            Expression<Func<T, TProperty>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null)
            where T : ModelBase
            where TProperty : ModelBase
        {
            var result = new IncludeTalletroGraphQLContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                // Only a bare member access is read. A body that is a call, a conversion or a
                // constant leaves expressionText null, and the call adds nothing.
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
            }

            // A null path, a non-member body or a blank name skips the push, so the returned
            // context gets no new entry and no error is raised.
            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();

                // The interpolation turns {{{{ into {{ and }}}} into }}. For name customer and
                // selection id the pushed text is customer{{id{0}}}, which keeps its braces
                // escaped and its {0} slot.
                result.IncludeStack.Push(($"{expressionText}{{{{{selectString}{Arg0Format}}}}}", new Stack<string>()));
            }

            return result;
        }

        /// <summary>
        /// Adds a single navigation property below the entry on top of IncludeStack instead of
        /// starting a new root. TPreviousProperty is the type reached by the previous Include or
        /// ThenInclude, so the lambda walks one step further.
        /// </summary>
        public static IncludeTalletroGraphQLContext<T, TProperty> ThenInclude<T, TPreviousProperty, TProperty>(
            this IncludeTalletroGraphQLContext<T, TPreviousProperty> context,
            Expression<Func<TPreviousProperty, TProperty>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null)
            where T : ModelBase
            where TProperty : ModelBase
        {
            var result = new IncludeTalletroGraphQLContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
            }

            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();

                // The top entry is popped, its child stack receives the new fragment, and the
                // entry is pushed back, so the top of IncludeStack stays the same entry. Every
                // ThenInclude writes into the child stack of that top entry, including one chained
                // after another ThenInclude. With an empty IncludeStack, TryPop fails and the
                // fragment is dropped silently.
                if (result.IncludeStack.TryPop(out var item))
                {
                    item.Item2.Push($"{expressionText}{{{{{selectString}{Arg0Format}}}}}");
                    result.IncludeStack.Push(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Collection overload. Besides the selection, it can add a where filter and an order list,
        /// and it adds first, last, after, before and an edges block only for UsePaging properties.
        /// orderBy is params, so it is an empty array when no sort is given.
        /// </summary>
        public static IncludeTalletroGraphQLContext<T, TProperty> Include<T, TProperty>(
            this TalletroGraphQLContext<T> context,
            Expression<Func<T, IEnumerable<TProperty>>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null,
            Expression<Func<TProperty, bool>>? predicate = null,
            int? first = null, string? after = null, int? last = null, string? before = null,
            bool withEdge = false,
            params SortInput[] orderBy)
            where T : ModelBase
        {
            var result = new IncludeTalletroGraphQLContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;
            bool definedUsePaging = false;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
                // Read from the same member the name comes from. When the attribute is absent,
                // first, last, after, before and withEdge are ignored, while where and order still
                // apply.
                definedUsePaging = IsDefinedUsePagingAttributeProperty(navigationPropertyPath?.Body);
            }

            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();
                // Without a predicate the filter is null, and no where argument is emitted.
                string? filterString = predicate != null ? predicate.ToGraphQLFilterString() : null;
                string orderString = orderBy.ToGraphQLOrderString();

                string edgeFormat = string.Empty;

                // Arguments are appended in a fixed order (where, order, first, last, after,
                // before) and later joined with single spaces.
                var argList = new List<string>();
                // Filter braces are doubled because the fragment is a format template. For filter
                // name:{eq:"a"} the argument becomes where:{{name:{{eq:"a"}}}}, which
                // string.Format turns into where:{name:{eq:"a"}}.
                if (!string.IsNullOrWhiteSpace(filterString))
                    argList.Add($"where:{{{{{filterString.Replace("{", "{{").Replace("}", "}}")}}}}}");
                // The order list is wrapped in square brackets, and its braces are doubled for the
                // same reason as the filter's.
                if (!string.IsNullOrWhiteSpace(orderString))
                    argList.Add($"order:[{orderString.Replace("{", "{{").Replace("}", "}}")}]");

                if (definedUsePaging)
                {
                    // first and last are written as bare numbers. after and before are wrapped in
                    // double quotes, and blank cursors are skipped.
                    if (first.HasValue)
                        argList.Add($"first:{first}");
                    if (last.HasValue)
                        argList.Add($"last:{last}");
                    if (!string.IsNullOrWhiteSpace(after))
                        argList.Add($"after:\"{after}\"");
                    if (!string.IsNullOrWhiteSpace(before))
                        argList.Add($"before:\"{before}\"");

                    // Built by concatenation, so its {{ }} and {0} stay as written. It reaches
                    // PaginationQueryFormat as argument {2}, which string.Format inserts without
                    // parsing. The fragment then holds two {0} slots, one under edges node and one
                    // under nodes. With withEdge false, no edges block is emitted.
                    edgeFormat = withEdge ? " edges{{cursor node{{" + selectString + "{0}}}}}" : "";
                }

                // Example: first 10 and after abc give (first:10 after:"abc"). With no arguments
                // at all, no parentheses are written.
                string argString = argList.Count > 0 ? "(" + string.Join(" ", argList) + ")" : "";

                // Paging properties get the connection shape from PaginationQueryFormat. All
                // others get name(args){{selection{0}}}, which is the single-reference shape plus
                // arguments.
                string qlItem = definedUsePaging ? string.Format(PaginationQueryFormat,
                    expressionText, argString, edgeFormat, selectString, Arg0Format) : $"{expressionText}{argString}{{{{{selectString}{Arg0Format}}}}}";

                // Starts a new root entry with an empty child stack, ready for later ThenInclude
                // calls.
                result.IncludeStack.Push((qlItem, new Stack<string>()));
            }

            return result;
        }

        /// <summary>
        /// Builds the fragment exactly as the collection Include does, including where, order and
        /// paging rules, then places it in the child stack of the top IncludeStack entry instead of
        /// pushing a new root.
        /// </summary>
        public static IncludeTalletroGraphQLContext<T, TProperty> ThenInclude<T, TPreviousProperty, TProperty>(
            this IncludeTalletroGraphQLContext<T, TPreviousProperty> context,
            Expression<Func<TPreviousProperty, IEnumerable<TProperty>>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null,
            Expression<Func<TProperty, bool>>? predicate = null,
            int? first = null, string? after = null, int? last = null, string? before = null,
            bool withEdge = false,
            params SortInput[] orderBy)
            where T : ModelBase
        {
            var result = new IncludeTalletroGraphQLContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;
            bool definedUsePaging = false;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
                definedUsePaging = IsDefinedUsePagingAttributeProperty(navigationPropertyPath?.Body);
            }

            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();
                string? filterString = predicate != null ? predicate.ToGraphQLFilterString() : null;
                string orderString = orderBy.ToGraphQLOrderString();

                string edgeFormat = string.Empty;

                var argList = new List<string>();
                if (!string.IsNullOrWhiteSpace(filterString))
                    argList.Add($"where:{{{{{filterString.Replace("{", "{{").Replace("}", "}}")}}}}}");
                if (!string.IsNullOrWhiteSpace(orderString))
                    argList.Add($"order:[{orderString.Replace("{", "{{").Replace("}", "}}")}]");

                if (definedUsePaging)
                {
                    if (first.HasValue)
                        argList.Add($"first:{first}");
                    if (last.HasValue)
                        argList.Add($"last:{last}");
                    if (!string.IsNullOrWhiteSpace(after))
                        argList.Add($"after:\"{after}\"");
                    if (!string.IsNullOrWhiteSpace(before))
                        argList.Add($"before:\"{before}\"");

                    edgeFormat = withEdge ? " edges{{cursor node{{" + selectString + "{0}}}}}" : "";
                }

                string argString = argList.Count > 0 ? "(" + string.Join(" ", argList) + ")" : "";

                string qlItem = definedUsePaging ? string.Format(PaginationQueryFormat,
                    expressionText, argString, edgeFormat, selectString, Arg0Format) : $"{expressionText}{argString}{{{{{selectString}{Arg0Format}}}}}";

                // Same pop, extend and push-back as the single-reference ThenInclude. An empty
                // stack means the fragment is lost without error.
                if (result.IncludeStack.TryPop(out var item))
                {
                    item.Item2.Push(qlItem);
                    result.IncludeStack.Push(item);
                }
            }

            return result;
        }

        #region IncludeTalletroGraphQLPaginationContext

        /// <summary>
        /// Same fragment construction as the plain single-reference Include, applied to the
        /// pagination context types. The pushed text is identical for both.
        /// </summary>
        public static IncludeTalletroGraphQLPaginationContext<T, TProperty> Include<T, TProperty>(
            this TalletroGraphQLPaginationContext<T> context,
            Expression<Func<T, TProperty>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null)
            where T : ModelBase
            where TProperty : ModelBase
        {
            var result = new IncludeTalletroGraphQLPaginationContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
            }

            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();

                result.IncludeStack.Push(($"{expressionText}{{{{{selectString}{Arg0Format}}}}}", new Stack<string>()));
            }

            return result;
        }

        /// <summary>
        /// Pagination-context counterpart of the single-reference ThenInclude. It also writes into
        /// the child stack of the top IncludeStack entry.
        /// </summary>
        public static IncludeTalletroGraphQLPaginationContext<T, TProperty> ThenInclude<T, TPreviousProperty, TProperty>(
            this IncludeTalletroGraphQLPaginationContext<T, TPreviousProperty> context,
            Expression<Func<TPreviousProperty, TProperty>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null)
            where T : ModelBase
            where TProperty : ModelBase
        {
            var result = new IncludeTalletroGraphQLPaginationContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
            }

            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();

                // With an empty IncludeStack this branch is skipped and the fragment is discarded.
                if (result.IncludeStack.TryPop(out var item))
                {
                    item.Item2.Push($"{expressionText}{{{{{selectString}{Arg0Format}}}}}");
                    result.IncludeStack.Push(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Pagination-context counterpart of the collection Include. Paging of the included
        /// collection still depends only on the UsePaging attribute of that property, not on the
        /// root context type.
        /// </summary>
        public static IncludeTalletroGraphQLPaginationContext<T, TProperty> Include<T, TProperty>(
            this TalletroGraphQLPaginationContext<T> context,
            Expression<Func<T, IEnumerable<TProperty>>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null,
            Expression<Func<TProperty, bool>>? predicate = null,
            int? first = null, string? after = null, int? last = null, string? before = null,
            bool withEdge = false,
            params SortInput[] orderBy)
            where T : ModelBase
        {
            var result = new IncludeTalletroGraphQLPaginationContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;
            bool definedUsePaging = false;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
                definedUsePaging = IsDefinedUsePagingAttributeProperty(navigationPropertyPath?.Body);
            }

            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();
                string? filterString = predicate != null ? predicate.ToGraphQLFilterString() : null;
                string orderString = orderBy.ToGraphQLOrderString();

                string edgeFormat = string.Empty;

                var argList = new List<string>();
                if (!string.IsNullOrWhiteSpace(filterString))
                    argList.Add($"where:{{{{{filterString.Replace("{", "{{").Replace("}", "}}")}}}}}");
                if (!string.IsNullOrWhiteSpace(orderString))
                    argList.Add($"order:[{orderString.Replace("{", "{{").Replace("}", "}}")}]");

                if (definedUsePaging)
                {
                    if (first.HasValue)
                        argList.Add($"first:{first}");
                    if (last.HasValue)
                        argList.Add($"last:{last}");
                    if (!string.IsNullOrWhiteSpace(after))
                        argList.Add($"after:\"{after}\"");
                    if (!string.IsNullOrWhiteSpace(before))
                        argList.Add($"before:\"{before}\"");

                    edgeFormat = withEdge ? " edges{{cursor node{{" + selectString + "{0}}}}}" : "";
                }

                string argString = argList.Count > 0 ? "(" + string.Join(" ", argList) + ")" : "";

                string qlItem = definedUsePaging ? string.Format(PaginationQueryFormat,
                    expressionText, argString, edgeFormat, selectString, Arg0Format) : $"{expressionText}{argString}{{{{{selectString}{Arg0Format}}}}}";

                result.IncludeStack.Push((qlItem, new Stack<string>()));
            }

            return result;
        }

        /// <summary>
        /// Pagination-context counterpart of the collection ThenInclude. The fragment is built the
        /// same way and nested under the top entry.
        /// </summary>
        public static IncludeTalletroGraphQLPaginationContext<T, TProperty> ThenInclude<T, TPreviousProperty, TProperty>(
            this IncludeTalletroGraphQLPaginationContext<T, TPreviousProperty> context,
            Expression<Func<TPreviousProperty, IEnumerable<TProperty>>> navigationPropertyPath,
            Expression<Func<TProperty, object>>? selector = null,
            Expression<Func<TProperty, bool>>? predicate = null,
            int? first = null, string? after = null, int? last = null, string? before = null,
            bool withEdge = false,
            params SortInput[] orderBy)
            where T : ModelBase
        {
            var result = new IncludeTalletroGraphQLPaginationContext<T, TProperty>(context);

            // Include 호출시 바로 Stack을 초기화 하도록 한다.
            string? expressionText = null;
            bool definedUsePaging = false;

            // navigationPropertyPath가 MemberAccess Expression일 경우 처리
            if (navigationPropertyPath?.Body?.NodeType == ExpressionType.MemberAccess)
            {
                expressionText = GetIncludePropertyName(navigationPropertyPath?.Body);
                definedUsePaging = IsDefinedUsePagingAttributeProperty(navigationPropertyPath?.Body);
            }

            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                string selectString = selector.ToGraphQLSelectString();
                string? filterString = predicate != null ? predicate.ToGraphQLFilterString() : null;
                string orderString = orderBy.ToGraphQLOrderString();

                string edgeFormat = string.Empty;

                var argList = new List<string>();
                if (!string.IsNullOrWhiteSpace(filterString))
                    argList.Add($"where:{{{{{filterString.Replace("{", "{{").Replace("}", "}}")}}}}}");
                if (!string.IsNullOrWhiteSpace(orderString))
                    argList.Add($"order:[{orderString.Replace("{", "{{").Replace("}", "}}")}]");

                if (definedUsePaging)
                {
                    if (first.HasValue)
                        argList.Add($"first:{first}");
                    if (last.HasValue)
                        argList.Add($"last:{last}");
                    if (!string.IsNullOrWhiteSpace(after))
                        argList.Add($"after:\"{after}\"");
                    if (!string.IsNullOrWhiteSpace(before))
                        argList.Add($"before:\"{before}\"");

                    edgeFormat = withEdge ? " edges{{cursor node{{" + selectString + "{0}}}}}" : "";
                }

                string argString = argList.Count > 0 ? "(" + string.Join(" ", argList) + ")" : "";

                string qlItem = definedUsePaging ? string.Format(PaginationQueryFormat,
                    expressionText, argString, edgeFormat, selectString, Arg0Format) : $"{expressionText}{argString}{{{{{selectString}{Arg0Format}}}}}";

                // The top entry keeps its place, and this fragment joins its children. Nothing is
                // stored when the stack is empty.
                if (result.IncludeStack.TryPop(out var item))
                {
                    item.Item2.Push(qlItem);
                    result.IncludeStack.Push(item);
                }
            }

            return result;
        }

        #endregion
        #endregion Include, ThenInclude 메소드

        #region IsDefinedUsePagingAttributeProperty

        // Cursor Paging Query를 구성하기 위해 HotChocolate.Types.UsePagingAttribute를 사용 여부 체크 (UsePagingAttribute가 사용되지 않은 프로퍼티는 페이징 없이 조회)
        private static bool IsDefinedUsePagingAttributeProperty(Expression expression)
        {
            // A non-member expression or a null input yields false, so connection arguments appear
            // only when the selected property itself carries the attribute.
            var memberInfo = (expression as MemberExpression)?.Member;
            return memberInfo != null && Attribute.IsDefined(memberInfo, typeof(HotChocolate.Types.UsePagingAttribute));
        }

        #endregion IsDefinedUsePagingAttributeProperty

        #region GetIncludePropertyName

        // Include 대상 프로퍼티의 GraphQL 필드 이름 (x => x.Orders 는 "orders")
        private static string? GetIncludePropertyName(Expression? expression)
        {
            // Only the last member counts, as in the selection: the field is nested by the
            // include chain, not by the path.
            return (expression as MemberExpression)?.Member.Name.ToCamelCase();
        }

        #endregion GetIncludePropertyName
    }
}
