using System.Xml.Serialization;

namespace RzpLibrary.CSZUPProperties;
/// <summary>
/// Базовые ключевые свойства справочника
/// </summary>
[Serializable]
public class BasicProperties
{
    /// <summary>
    /// УИД
    /// </summary>
    [XmlElement("Ссылка")]
    public string? UID { get; set; }

    /// <summary>
    /// Наименование
    /// </summary>
    [XmlElement("Наименование")]
    public string? Descr { get; set; }
}
