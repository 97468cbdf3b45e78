/*
 * Division key properties; Parent nests this same type, so CSZUPDivisions reads the parent's UID
 * from it.
 */
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPProperties;

[Serializable]
public class CSZUPDivisionsProperties : BasicProperties
{
    /// <summary>
    /// Вышестоящее подразделение
    /// </summary>
    [XmlElement("ВышестоящееПодразделение")]
    public CSZUPDivisionsProperties? Parent { get; set; }

}
