/*
 * Builds GraphQL query text from C# types and lambdas: space-separated selection sets, filter
 * ("where") input and sort input. Selections come from plain names, from reflection over a type's
 * public properties, or from a selector lambda's body. A filter goes through
 * ToGraphQLFilterString, then AsCondition, then the recursive ConditionToGraphQLWhere. Each call
 * of that method returns its text plus an out count of closing braces that the enclosing
 * comparison must write. Quoted literals are formatted by EscapeGraphQLString. Every member is
 * static and no state is shared between calls.
 */
using Talletro.Shared.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using HotChocolate;

namespace GraphQL.Client.Extensions;

public static class SharedGraphQLExtensions
{
    /// <summary>
    /// No property lookup happens here: each given name is only passed through ToCamelCase, and the
    /// results are joined with single spaces.
    /// </summary>
    public static string ToGraphQLSelectString(params string[] names)
    {
        return string.Join(" ", names.Select(s => s.ToCamelCase()));
    }

    public static string ToGraphQLSelectString<T>(params Attribute[] attributes)
    {
        return ToGraphQLSelectString(typeof(T), attributes);
    }

    public static string ToGraphQLSelectString(Type type, params Attribute[] attributes)
    {
        List<string> strList = new List<string>();
        // A null or empty list falls back to DisplayAttribute and DisplayNameAttribute. Only each
        // attribute's type is used and its values are ignored, so a property qualifies when it
        // carries any one of those types.
        attributes = attributes == null || attributes.Any() == false ? new Attribute[] { new DisplayAttribute(), new DisplayNameAttribute() } : attributes;
        foreach (var p in type.GetProperties())
        {
            if (p.GetAccessors(false)?.Any() == true)
            {
                if (p.CustomAttributes?.Any() == true)
                {
                    // Properties whose type is assignable to IModelBase are left out, so nested
                    // models never enter a flat selection.
                    if (p.PropertyType?.IsAssignableTo(typeof(IModelBase)) != true && attributes.Any(a => p.IsDefined(a.GetType())))
                    {
                        // A property is skipped if it carries Newtonsoft's JsonIgnore,
                        // System.Text.Json's JsonIgnore or GraphQLIgnore, even when it has a
                        // display attribute.
                        if (!p.IsDefined(typeof(Newtonsoft.Json.JsonIgnoreAttribute)) && !p.IsDefined(typeof(System.Text.Json.Serialization.JsonIgnoreAttribute)) && !p.IsDefined(typeof(GraphQLIgnoreAttribute)))
                        {
                            strList.Add(p.Name);
                        }
                    }
                }

            }
        }
        return string.Join(" ", strList.Select(s => s.ToCamelCase()));
    }

    public static string ToGraphQLSelectString<T, TResult>(this Expression<Func<T, TResult>> selector, params Attribute[] attributes)
    {
        List<string> strList = new List<string>();
        attributes = attributes == null || attributes.Any() == false ? new Attribute[] { new DisplayAttribute(), new DisplayNameAttribute() } : attributes;
        switch (selector?.Body?.NodeType)
        {
            case ExpressionType.New:
                // For x => new { x.Id, x.Name } the names come from the anonymous type's members.
                // A renamed member such as new { Code = x.Id } therefore yields "code", not the
                // source property's name.
                strList.AddRange(((NewExpression)selector.Body).Members.Select(m => m.Name));
                break;

            case ExpressionType.MemberAccess:
                // Only the last member is taken, so x => x.Address.City selects just the
                // camel-cased "City".
                strList.Add(((MemberExpression)selector.Body).Member.Name);
                break;
            case ExpressionType.Parameter:
                // x => x selects T's properties by the same rules as the Type overload, but only
                // when TResult is T itself; otherwise nothing is added.
                if (typeof(TResult) == typeof(T))
                {
                    foreach (var p in typeof(T).GetProperties())
                    {
                        if (p.GetAccessors(false)?.Any() == true)
                        {
                            if (p.CustomAttributes?.Any() == true)
                            {
                                if (p.PropertyType?.IsAssignableTo(typeof(IModelBase)) != true)
                                {
                                    if (attributes == null || attributes.Any() == false || attributes.Any(a => p.IsDefined(a.GetType())))
                                    {
                                        if (!p.IsDefined(typeof(Newtonsoft.Json.JsonIgnoreAttribute)) && !p.IsDefined(typeof(System.Text.Json.Serialization.JsonIgnoreAttribute)) && !p.IsDefined(typeof(GraphQLIgnoreAttribute)))
                                        {
                                            strList.Add(p.Name);
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
                break;
            // A null selector, or one whose body is null, falls back to the qualifying properties
            // of T, as x => x does.
            case null:
                foreach (var p in typeof(T).GetProperties())
                {
                    if (p.GetAccessors(false)?.Any() == true)
                    {
                        if (p.CustomAttributes?.Any() == true)
                        {
                            if (p.PropertyType?.IsAssignableTo(typeof(IModelBase)) != true)
                            {
                                if (attributes == null || attributes.Any() == false || attributes.Any(a => p.IsDefined(a.GetType())))
                                {
                                    if (!p.IsDefined(typeof(Newtonsoft.Json.JsonIgnoreAttribute)) && !p.IsDefined(typeof(System.Text.Json.Serialization.JsonIgnoreAttribute)) && !p.IsDefined(typeof(GraphQLIgnoreAttribute)))
                                    {
                                        strList.Add(p.Name);
                                    }
                                }
                            }

                        }

                    }

                }
                break;
            // Any other body, such as a method call or a conversion, adds nothing, so the result
            // is an empty string.
            default:
                break;
        }
        return string.Join(" ", strList.Select(s => s.ToCamelCase()));
    }

    /// <summary>
    /// Returns the filter body without outer braces: x =&gt; x.Age &gt; 18 &amp;&amp; !x.Active
    /// gives and:[{age:{gt:18}},{active:{neq:true}}]. A null condition falls to the default case
    /// and gives an empty string.
    /// </summary>
    public static string ToGraphQLFilterString<T>(this Expression<Func<T, bool>> condition)
    {
        return ConditionToGraphQLWhere(AsCondition(condition?.Body), out _, false);
    }

    /// <summary>
    /// A bare boolean property used as a condition, as in x =&gt; x.Active or !x.Active, is
    /// compared with true, so it writes a whole filter rather than an open field.
    /// </summary>
    private static Expression? AsCondition(Expression? expression)
        => expression is MemberExpression && expression.Type == typeof(bool) ? Expression.Equal(expression, Expression.Constant(true)) : expression;

    /// <summary>
    /// Writes one node and sets endCnt to the number of closing braces its caller still owes. A
    /// field path opens one brace per member but counts one fewer, and a literal counts one. So for
    /// x.Name == "a" the field writes name:{ with count 0 and the literal writes "a" with count 1,
    /// and the comparison closes exactly one brace.
    /// </summary>
    private static string ConditionToGraphQLWhere(Expression expression, out int endCnt, bool notFlag = false)
    {
        StringBuilder sb = new StringBuilder();
        endCnt = 0;
        int leftCnt = 0, rightCnt = 0;
        switch (expression?.NodeType)
        {
            case ExpressionType.Not:
                // The negation passes only through notFlag. Method calls add an "n" prefix, so
                // !x.Name.Contains("a") becomes "ncontains"; comparisons take their opposite
                // operator, and "and" and "or" swap with their operands negated.
                sb.Append(ConditionToGraphQLWhere(AsCondition(((UnaryExpression)expression).Operand), out leftCnt, !notFlag));
                break;
            case ExpressionType.Or:
            case ExpressionType.OrElse:
                // Negation follows De Morgan's law, so !(a || b) becomes and:[{not a},{not b}].
                // Each operand closes its own braces, so endCnt stays 0.
                sb.Append(notFlag ? "and:[{" : "or:[{");
                sb.Append(ConditionToGraphQLWhere(AsCondition(((BinaryExpression)expression).Left), out leftCnt, notFlag));
                sb.Append("},{");
                sb.Append(ConditionToGraphQLWhere(AsCondition(((BinaryExpression)expression).Right), out rightCnt, notFlag));
                sb.Append("}]");
                break;
            case ExpressionType.And:
            case ExpressionType.AndAlso:
                sb.Append(notFlag ? "or:[{" : "and:[{");
                sb.Append(ConditionToGraphQLWhere(AsCondition(((BinaryExpression)expression).Left), out leftCnt, notFlag));
                sb.Append("},{");
                sb.Append(ConditionToGraphQLWhere(AsCondition(((BinaryExpression)expression).Right), out rightCnt, notFlag));
                sb.Append("}]");
                break;
            case ExpressionType.Call:
                // The receiver is the field, so x.Name.Contains("a") gives name:{contains:"a"}.
                // Only the first argument is written. A static call has a null Object, which
                // writes no field. notFlag is not passed down, so negation shows only as the "n"
                // prefix.
                sb.Append(ConditionToGraphQLWhere(((MethodCallExpression)expression).Object, out leftCnt));

                if (notFlag)
                {
                    sb.Append("n");
                }

                sb.Append(((MethodCallExpression)expression).Method.Name.ToCamelCase());
                sb.Append(":");

                sb.Append(ConditionToGraphQLWhere(((MethodCallExpression)expression).Arguments.FirstOrDefault(), out rightCnt));
                // The post-decrement makes the loop run exactly leftCnt + rightCnt times. For
                // x.Address.City == "a", leftCnt 1 and rightCnt 1 write two braces.
                while (leftCnt + rightCnt-- > 0)
                {
                    sb.Append("}");
                }
                break;
            case ExpressionType.Equal:
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Left, out leftCnt));
                // Under negation, equality and inequality simply swap operators.
                sb.Append(notFlag ? "neq:" : "eq:");
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Right, out rightCnt));
                while (leftCnt + rightCnt-- > 0)
                {
                    sb.Append("}");
                }
                break;
            case ExpressionType.NotEqual:
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Left, out leftCnt));
                sb.Append(notFlag ? "eq:" : "neq:");
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Right, out rightCnt));
                while (leftCnt + rightCnt-- > 0)
                {
                    sb.Append("}");
                }
                break;
            case ExpressionType.GreaterThan:
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Left, out leftCnt));
                // Under negation this writes ngt rather than lte; gte, lt and lte below follow the
                // same n-prefix pattern.
                sb.Append(notFlag ? "ngt:" : "gt:");
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Right, out rightCnt));
                while (leftCnt + rightCnt-- > 0)
                {
                    sb.Append("}");
                }
                break;
            case ExpressionType.GreaterThanOrEqual:
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Left, out leftCnt));
                sb.Append(notFlag ? "ngte:" : "gte:");
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Right, out rightCnt));
                while (leftCnt + rightCnt-- > 0)
                {
                    sb.Append("}");
                }
                break;
            case ExpressionType.LessThan:
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Left, out leftCnt));
                sb.Append(notFlag ? "nlt:" : "lt:");
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Right, out rightCnt));
                while (leftCnt + rightCnt-- > 0)
                {
                    sb.Append("}");
                }
                break;
            case ExpressionType.LessThanOrEqual:
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Left, out leftCnt));
                sb.Append(notFlag ? "nlte:" : "lte:");
                sb.Append(ConditionToGraphQLWhere(((BinaryExpression)expression).Right, out rightCnt));
                while (leftCnt + rightCnt-- > 0)
                {
                    sb.Append("}");
                }
                break;
            case ExpressionType.MemberAccess:
                bool pathReachesParameter = false;
                Stack<string> members = new Stack<string>();
                // Walks up the chain toward its root, pushing each parent member's name. For
                // x.Address.City it pushes "address", raises endCnt to 1 and sees that x.Address
                // rests on the parameter.
                for (MemberExpression? m = expression as MemberExpression;
                    m != null && m.Expression?.NodeType == ExpressionType.MemberAccess;)
                {
                    m = (MemberExpression)m.Expression;
                    members.Push(m.Member.Name.ToCamelCase());
                    pathReachesParameter = m.Expression?.NodeType == ExpressionType.Parameter;
                    endCnt++;
                }

                // A member whose chain does not end at the lambda parameter, such as a captured
                // local or a closure field, is treated as a value and not as a field.
                if (!pathReachesParameter && !(expression is MemberExpression && ((MemberExpression)expression).Expression?.NodeType == ExpressionType.Parameter))
                {
                    // The lambda is compiled and run on every conversion, so the value the
                    // captured variable holds at that moment is what is written.
                    object value = Expression.Lambda(expression).Compile().DynamicInvoke();
                    // Parent counts gathered by the walk belong only to field paths, so they are
                    // cleared; the value then counts one brace, like a constant.
                    endCnt = 0;
                    // A null value is written as the GraphQL null literal. Strings, Guids, dates
                    // and time spans are quoted and escaped, and booleans are written as true or
                    // false.
                    if (value == null)
                    {
                        sb.Append("null");
                    }
                    else if (expression.Type == typeof(string) || expression.Type == typeof(Guid) || expression.Type == typeof(Guid?) || expression.Type == typeof(DateTime) || expression.Type == typeof(DateTimeOffset) || expression.Type == typeof(TimeSpan) || expression.Type == typeof(DateTime?) || expression.Type == typeof(DateTimeOffset?) || expression.Type == typeof(TimeSpan?))
                    {
                        sb.Append("\"");
                        sb.Append(EscapeGraphQLString(value));
                        sb.Append("\"");
                    }
                    else if (expression.Type == typeof(bool) || expression.Type == typeof(bool?))
                    {
                        sb.Append(value.To(false) ? "true" : "false");
                    }
                    else
                    {
                        // Other values, numbers above all, are written under the invariant culture,
                        // so a decimal never prints with a comma.
                        sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                    endCnt++;
                    break;
                }

                // The stack pops the outermost name first, so x.Address.City writes
                // address:{city:{ and leaves the closing braces to the comparison around it.
                while (members.TryPop(out string? memberName))
                {
                    sb.Append(memberName);
                    sb.Append(":{");
                }

                sb.Append(((MemberExpression)expression).Member.Name.ToCamelCase());
                sb.Append(":{");

                break;
            // A constant is written by the same type rules as an evaluated member. It counts one
            // closer, for the brace of the innermost field it is compared with.
            case ExpressionType.Constant:
                if (((ConstantExpression)expression).Value == null)
                {
                    sb.Append("null");
                }
                else if (expression.Type == typeof(string) || expression.Type == typeof(Guid) || expression.Type == typeof(Guid?) || expression.Type == typeof(DateTime) || expression.Type == typeof(DateTimeOffset) || expression.Type == typeof(TimeSpan) || expression.Type == typeof(DateTime?) || expression.Type == typeof(DateTimeOffset?) || expression.Type == typeof(TimeSpan?))
                {
                    sb.Append("\"");
                    sb.Append(EscapeGraphQLString(((ConstantExpression)expression).Value));
                    sb.Append("\"");
                }
                else if (expression.Type == typeof(bool) || expression.Type == typeof(bool?))
                {
                    sb.Append(((ConstantExpression)expression).Value.To(false) ? "true" : "false");
                }
                else
                {
                    sb.Append(Convert.ToString(((ConstantExpression)expression).Value, CultureInfo.InvariantCulture));
                }
                endCnt++;
                break;
            // A conversion is looked through, for example a constant lifted to int? in x.Count ==
            // 5 when Count is int?. The operand's closer count passes up unchanged.
            case ExpressionType.Convert:
                var exp = expression as UnaryExpression;
                if (exp != null)
                {
                    sb.Append(ConditionToGraphQLWhere(exp.Operand, out endCnt));
                }
                break;
            default:
                break;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Escapes backslash first so that the backslashes added for quotes and line breaks are not
    /// doubled again; null gives an empty string. A date is written as ISO-8601, as the server's
    /// date scalar reads it, whatever the current culture.
    /// </summary>
    private static string EscapeGraphQLString(object value)
    {
        return (value is IFormattable date and (DateTime or DateTimeOffset) ? date.ToString("O", CultureInfo.InvariantCulture) : value?.ToString())?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") ?? string.Empty;
    }

    public static string ToGraphQLOrderString(this IEnumerable<SortInput> sortInputs)
    {
        // Each input becomes {field:direction}, with the camel-cased name and the text of
        // SortEnumType. The pieces are concatenated with no separator, and an empty sequence gives
        // an empty string.
        return string.Join("", sortInputs.Select(o => $"{{{o.Name.ToCamelCase()}:{o.SortEnumType}}}"));
    }
}
