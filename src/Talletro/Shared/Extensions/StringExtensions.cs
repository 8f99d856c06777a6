using System.Globalization;
using Humanizer;

namespace Talletro.Shared.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// The plural that names a list field, as AppDefinition gives AppDefinitions.
    /// </summary>
    public static string ToPluralize(this string value) => value.Pluralize();

    /// <summary>
    /// The GraphQL field name of a member, as AppId gives appId.
    /// </summary>
    public static string ToCamelCase(this string value)
        => string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];

    /// <summary>
    /// The Korean text under a Korean UI culture, else the given text.
    /// </summary>
    public static string ToMsg(this string text, string koreanText)
        => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko" ? koreanText : text;
}

public static class ObjectExtensions
{
    /// <summary>
    /// Converts the value, or gives the default when it is null or does not convert.
    /// </summary>
    public static T To<T>(this object? value, T defaultValue)
    {
        if (value is T typed)
            return typed;
        try
        {
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture)!;
        }
        catch
        {
            return defaultValue;
        }
    }
}
