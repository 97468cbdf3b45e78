/*
 * Base of every typed value; the serializer picks a subclass from xsi:type via the XmlInclude
 * list.
 */
using RzpLibrary.CSZUPData;
using System.Xml.Serialization;

namespace RzpLibrary.Structure;

[XmlRoot("Value", Namespace = RzpNamespacesSettings.OneSCore)]
[XmlType("Value", Namespace = RzpNamespacesSettings.OneSCore)]
[XmlInclude(typeof(CustomStructure))]
[XmlInclude(typeof(CustomString))]
[XmlInclude(typeof(CustomBoolean))]
[XmlInclude(typeof(CustomDateTime))]
[XmlInclude(typeof(CustomArray))]
[XmlInclude(typeof(CustomDecimal))]
public class ValueProperty: CSZUPAdditionalInfo
{
    /// <summary>
    /// Raw element text, which each subclass converts on every read.
    /// </summary>
    [XmlText]
    public string? Content { get; set; }
}
