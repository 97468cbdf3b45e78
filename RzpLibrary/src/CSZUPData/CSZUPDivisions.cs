using RzpLibrary.CSZUPProperties;
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPData;

/// <summary>
/// A department record: its key properties plus extra properties read from AdditionalInfo.
/// </summary>
[Serializable]
public class CSZUPDivisions
{
    /// <summary>
    /// Defaults keep the derived getters working when an element is missing from the input.
    /// </summary>
    public CSZUPDivisions()
    {
        AdditionalInfo = new CSZUPAdditionalInfo();
        Properties = new CSZUPDivisionsProperties();
    }

    /// <summary>
    /// Уникальный ID
    /// </summary>
    public string UID => Properties.UID ?? "";

    /// <summary>
    /// Удалено
    /// </summary>
    public bool Deleted => ((AdditionalInfo.Properties.FirstOrDefault(m => m.PropertyName == Enums.CSZUPEnums.CSZUPPropertyName.closed)?.Value as Structure.CustomBoolean)?.Value ?? false);

    /// <summary>
    /// Фактическое обстоятельство
    /// </summary>
    public bool Actual => true;

    /// <summary>
    /// Избыточное обстоятельство
    /// </summary>
    public bool Spare => Deleted;

    /// <summary>
    /// Код
    /// </summary>
    public string Code => (AdditionalInfo.Properties.FirstOrDefault(m => m.PropertyName == Enums.CSZUPEnums.CSZUPPropertyName.key)?.Value as Structure.CustomString)?.Value ?? "";

    /// <summary>
    /// Вышестоящее подразделение
    /// </summary>
    public string Parent => Properties.Parent?.UID ?? "";

    /// <summary>
    /// Флаг проверки на проход в таблицу Organization 
    /// (проверка указанного подразделения является организацией)
    /// </summary>
    public string CodeOrganization
    {
        // Reads the Ссылка link inside the Филиал structure; it gives "" when the property is
        // missing, is not a structure or has no string link.
        get
        {
            Structure.ValueProperty? filialValue = AdditionalInfo.Properties.FirstOrDefault(m => m.PropertyName == Enums.CSZUPEnums.CSZUPPropertyName.filial)?.Value;

            if (filialValue != null && filialValue is Structure.CustomStructure firstStruct)
            {
                if (firstStruct.Properties?.FirstOrDefault(m => m.PropertyName == Enums.CSZUPEnums.CSZUPPropertyName.link)?.Value is Structure.CustomString secondStruct)
                    return secondStruct.Value ?? "";
            }
            return "";
        }
    }

    /// <summary>
    /// Полное наименование (используется для 9 таблицы)
    /// </summary>
    public string FullName => Descr;

    /// <summary>
    /// Сокращенное наименование (используется для 11 таблицы)
    /// </summary>
    public string ShortName => Descr;

    /// <summary>
    /// Головное учреждение (используется для 9 таблицы)
    /// </summary>
    public bool IsOrganization => AdditionalInfo.Properties.FirstOrDefault(m => m.PropertyName == Enums.CSZUPEnums.CSZUPPropertyName.isFilial)?.Value is Structure.CustomBoolean ? (AdditionalInfo.Properties.FirstOrDefault(m => m.PropertyName == Enums.CSZUPEnums.CSZUPPropertyName.isFilial)?.Value as Structure.CustomBoolean).Value : true;

    /// <summary>
    /// Уникальный ID СЗУП
    /// </summary>
    [XmlElement(ElementName = "AdditionalInfo", Namespace = RzpNamespacesSettings.ExchangeMessage)]
    public CSZUPAdditionalInfo? AdditionalInfo { get; set; }

    /// <summary>
    /// Ключевые свойства справочника
    /// </summary>
    [XmlElement(ElementName = "КлючевыеСвойства")]
    public CSZUPDivisionsProperties? Properties { get; set; }
    /// <summary>
    /// Only leading spaces are trimmed; trailing spaces stay as they are.
    /// </summary>
    public string Descr => (Properties.Descr ?? "").TrimStart(' ');
}
