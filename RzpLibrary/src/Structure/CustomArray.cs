/*
 * Value variant for a core Array element that holds one nested Value, itself any ValueProperty
 * subtype.
 */
using System.Xml.Serialization;

namespace RzpLibrary.Structure;

[XmlRoot("Array", Namespace = RzpNamespacesSettings.OneSCore)]
[XmlType("Array", Namespace = RzpNamespacesSettings.OneSCore)]
public class CustomArray: ValueProperty
{
    /// <summary>
    /// Значение
    /// </summary>
    [XmlElement("Value", Namespace = RzpNamespacesSettings.OneSCore)]
    public ValueProperty? Value { get; set; }
}
