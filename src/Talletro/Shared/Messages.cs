namespace Talletro.Shared;

/// <summary>
/// The app's texts by key; a text may have several lines, and a request for several keys gives
/// all their lines.
/// </summary>
public class Messages(IDictionary<string, string[]> texts)
{
    /// <summary>
    /// The texts the app has loaded; null until it loads some.
    /// </summary>
    public static Messages? Default { get; set; }

    public string GetMessage(string key, string delimiter) => GetMessage([key], delimiter);

    /// <summary>
    /// Unknown keys are left out; none known gives an empty string.
    /// </summary>
    public string GetMessage(IEnumerable<string> keys, string delimiter)
        => string.Join(delimiter, keys.SelectMany(k => texts.TryGetValue(k, out var lines) ? lines : []));
}
