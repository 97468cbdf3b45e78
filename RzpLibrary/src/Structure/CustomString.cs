/*
 * xs:string value that returns its text, or an empty string when the text is null.
 */
using System.Xml.Serialization;

namespace RzpLibrary.Structure;

[XmlRoot("string", Namespace = RzpNamespacesSettings.xs)]
[XmlType("string", Namespace = RzpNamespacesSettings.xs)]
public class CustomString : ValueProperty
{
    /// <summary>
    /// Значение
    /// </summary>
    public string Value => Content ?? "";
}
