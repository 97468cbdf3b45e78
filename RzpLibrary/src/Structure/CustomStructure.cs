/*
 * Core Structure value: besides one nested Value it inherits the Property list, which
 * CSZUPDivisions searches for a link entry.
 */
using System.Xml.Serialization;

namespace RzpLibrary.Structure;

[XmlRoot("Structure", Namespace = RzpNamespacesSettings.OneSCore)]
[XmlType("Structure", Namespace = RzpNamespacesSettings.OneSCore)]
public class CustomStructure: ValueProperty
{
    /// <summary>
    /// Значение
    /// </summary>
    [XmlElement("Value", Namespace = RzpNamespacesSettings.OneSCore)]
    public ValueProperty? Value { get; set; }
}
