namespace RzpLibrary;

/// <summary>
/// String helpers used to match names from the export.
/// </summary>
public static class RzpExtenstions
{
    /// <summary>
    /// Получить строку с корректным символьным значением для дальнейшей работы с файлом
    /// </summary>
    /// <param name="currentString"></param>
    /// <returns></returns>
    public static string PrepareStringFormatWithSpecificSymbols(this string currentString) => BasePrepareStringFormatWithSpecificSymbols(currentString);

    /// <summary>
    /// Replaces ё with е in both cases and trims only spaces and tabs, so line breaks remain; for
    /// example " Алёна\t" becomes "Алена".
    /// </summary>
    private static string BasePrepareStringFormatWithSpecificSymbols(string currentString) => currentString.Replace("ё", "е").Replace("Ё", "Е").Trim(' ', '\t');
}
