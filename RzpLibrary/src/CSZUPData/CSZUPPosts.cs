/*
 * Position record: read-only UID and Descr are computed from the key properties element, and the
 * serializer does not write them.
 */
using RzpLibrary.CSZUPProperties;
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPData;

[Serializable]
public class CSZUPPosts
{
    public CSZUPPosts()
    {
        AdditionalInfo = new CSZUPAdditionalInfo();
        Properties = new CSZUPPostsProperties();
    }

    /// <summary>
    /// Уникальный ID
    /// </summary>
    public string UID => Properties.UID ?? "";

    /// <summary>
    /// Strips only leading spaces, e.g. "  Engineer " becomes "Engineer "; a missing name gives an
    /// empty string.
    /// </summary>
    public string Descr => (Properties.Descr ?? "").TrimStart(' ');

    /// <summary>
    /// Уникальный ID СЗУП
    /// </summary>
    [XmlElement(ElementName = "AdditionalInfo", Namespace = RzpNamespacesSettings.ExchangeMessage)]
    public CSZUPAdditionalInfo? AdditionalInfo { get; set; }

    /// <summary>
    /// Ключевые свойства справочника
    /// </summary>
    [XmlElement(ElementName = "КлючевыеСвойства")]
    public CSZUPPostsProperties? Properties { get; set; }
}
