/*
 * Pairs a property's name attribute with a typed value, and maps the name text to an enum member
 * by its Description.
 */
using RzpLibrary.Enums;
using RzpLibrary.Structure;
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPProperties;

[Serializable]
[XmlRoot(ElementName = "Property")]
public class CSZUPProperty
{
    /// <summary>
    /// Наименование свойства
    /// </summary>
    [XmlAttribute("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Наименование свойства
    /// </summary>
    public CSZUPEnums.CSZUPPropertyName PropertyName => ParseName(Name);

    /// <summary>
    /// Получение типа данных свойства
    /// </summary>
    /// <returns></returns>
    private CSZUPEnums.CSZUPPropertyName ParseName(string? currentName)
    {
        if (string.IsNullOrEmpty(currentName))
            return CSZUPEnums.CSZUPPropertyName.none;

        // Linear scan in ascending enum order, repeated on every PropertyName read; the match is
        // exact and case-sensitive, and on a shared description the earlier member wins, so
        // "ДатаПриема" gives dateGet.
        foreach (CSZUPEnums.CSZUPPropertyName suit in Enum.GetValues(typeof(CSZUPEnums.CSZUPPropertyName)).Cast<CSZUPEnums.CSZUPPropertyName>().ToList())
        {
            if (CSZUPEnums.GetEnumDescription(suit) == currentName)
                return suit;
        }
        // Unknown names fall back to none, as null and empty names do above.
        return CSZUPEnums.CSZUPPropertyName.none;
    }

    /// <summary>
    /// Информация
    /// </summary>
    [XmlElement(ElementName = "Value", Namespace = RzpNamespacesSettings.OneSCore)]
    public ValueProperty? Value { get; set; }
}
