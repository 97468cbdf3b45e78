/*
 * Root of the deserialized message, read by CSZUPService.LoadCSZUPFile; Header and Body are
 * matched in two different XML namespaces.
 */
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPData;

[Serializable]
[XmlType(AnonymousType = true)]
[XmlRoot("Message")]
public class CSZUPFormatFile
{
    [XmlElement(ElementName = "Header", Namespace = RzpNamespacesSettings.ExchangeMessage)]
    public CSZUPFormatHeader? Header { get; set; }
    [XmlElement(ElementName = "Body", Namespace = RzpNamespacesSettings.EnterpriseData)]
    public CSZUPBody? Body { get; set; }
}
