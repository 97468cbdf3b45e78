/*
 * Header fields of the message, kept as raw strings; CreationDate is not parsed into a date here.
 */
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPData;

[Serializable]
public class CSZUPFormatHeader
{
    public CSZUPFormatHeader()
    {
    }

    [XmlElement(ElementName = "Format")]
    public string? Format { get; set; }

    [XmlElement(ElementName = "CreationDate")]
    public string? CreationDate { get; set; }

    [XmlElement(ElementName = "AvailableVersion")]
    public string? AvailableVersion { get; set; }
}
