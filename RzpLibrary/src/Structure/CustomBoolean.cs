/*
 * xs:boolean value: empty text reads as false, otherwise bool.Parse, which throws FormatException
 * on text like "1".
 */
using System.Xml.Serialization;

namespace RzpLibrary.Structure;

[XmlRoot("boolean", Namespace = RzpNamespacesSettings.xs)]
[XmlType("boolean", Namespace = RzpNamespacesSettings.xs)]
public class CustomBoolean : ValueProperty
{
    /// <summary>
    /// Значение
    /// </summary>
    public bool Value => !string.IsNullOrEmpty(Content) && bool.Parse(Content);
}
