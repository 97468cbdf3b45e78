/*
 * Holds the named Property elements attached to a record, which CSZUPDivisions searches by
 * PropertyName.
 */
using RzpLibrary.CSZUPProperties;
using RzpLibrary.Structure;
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPData;

[Serializable]
[XmlRoot(ElementName = "AdditionalInfo", Namespace = RzpNamespacesSettings.ExchangeMessage)]
[XmlInclude(typeof(CustomStructure))]
public class CSZUPAdditionalInfo
{
    /// <summary>
    /// Starts empty so FirstOrDefault lookups find nothing instead of hitting null when no Property
    /// element appears.
    /// </summary>
    public CSZUPAdditionalInfo() => Properties = new List<CSZUPProperty>();

    /// <summary>
    /// Ключевые свойства справочника
    /// </summary>
    [XmlElement("Property", Namespace = RzpNamespacesSettings.OneSCore)]
    public List<CSZUPProperty>? Properties { get; set; }
}
