/*
 * Body of the exchange message: three record lists, each filled from repeated sibling elements
 * with no wrapper element.
 */
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPData;

[Serializable]
public class CSZUPBody
{
    /// <summary>
    /// Lists start empty, so a message lacking any section yields an empty list rather than null.
    /// </summary>
    public CSZUPBody()
    {
        PostsList = new List<CSZUPPosts>();
        DivisionsList = new List<CSZUPDivisions>();
        UserList = new List<CSZUPUsers>();
    }

    /// <summary>
    /// Список должностей
    /// </summary>
    [XmlElement("Справочник.Должности")]
    public List<CSZUPPosts>? PostsList { get; set; }

    /// <summary>
    /// Список подразделений
    /// </summary>
    [XmlElement("Справочник.Подразделения")]
    public List<CSZUPDivisions>? DivisionsList { get; set; }

    /// <summary>
    /// Список работников
    /// </summary>
    [XmlElement("Справочник.ДенежныеДокументы")]
    public List<CSZUPUsers>? UserList { get; set; }
}
