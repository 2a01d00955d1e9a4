/// <summary>
/// String helpers for display names.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// The text with its first letter in upper case, for example "ada" becomes "Ada".
    /// </summary>
    public static string FirstToUpper(this string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        return char.ToUpper(text[0]) + text.Substring(1);
    }
}
