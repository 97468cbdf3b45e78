/*
 * xs:decimal value parsed with the invariant culture, so "12.50" yields 12.50 on any machine
 * locale; empty text gives null.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace RzpLibrary.Structure;

[XmlRoot("decimal", Namespace = RzpNamespacesSettings.xs)]
[XmlType("decimal", Namespace = RzpNamespacesSettings.xs)]
public class CustomDecimal : ValueProperty
{
    /// <summary>
    /// Значение
    /// </summary>
    public decimal? Value => !string.IsNullOrEmpty(Content) ? decimal.Parse(Content, CultureInfo.InvariantCulture) : null;
}
