/*
 * xs:dateTime value: empty text gives null; other text goes through DateTime.Parse under the
 * current culture.
 */
using System.Xml.Serialization;

namespace RzpLibrary.Structure;

[XmlRoot("dateTime", Namespace = RzpNamespacesSettings.xs)]
[XmlType("dateTime", Namespace = RzpNamespacesSettings.xs)]
public class CustomDateTime : ValueProperty
{
    /// <summary>
    /// Значение
    /// </summary>
    public DateTime? Value => !string.IsNullOrEmpty(Content) ? DateTime.Parse(Content) : null;
}
