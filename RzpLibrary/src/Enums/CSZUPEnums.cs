/*
 * Names of the properties found in the message, each tied through its Description to the exact
 * name attribute text, plus a helper that reads that text and a two-value result code.
 */
using System.ComponentModel;

namespace RzpLibrary.Enums;

public static class CSZUPEnums
{
    /// <summary>
    /// Наименования типов свойств
    /// </summary>
    public enum CSZUPPropertyName
    {
        /// <summary>
        /// Has no Description, so GetEnumDescription returns "none"; ParseName uses it for
        /// unmatched names.
        /// </summary>
        none,

        [Description("Р_ДекларируемаяДолжность")]
        post,
        [Description("КодВПрограмме")]
        key,
        [Description("Р_Наименование")]
        pname,
        [Description("ФизическоеЛицо")]
        fizInfo,
        [Description("Ссылка")]
        link,
        [Description("ФИО")]
        fio,
        [Description("ДатаРождения")]
        dateBirthday,
        [Description("ИНН")]
        inn,
        [Description("ОбъектФормата")]
        objectFormat,
        /// <summary>
        /// Shares its Description with dateGetUser; ParseName meets this member first and returns
        /// it for that text.
        /// </summary>
        [Description("ДатаПриема")]
        dateGet,
        [Description("ТекущееПодразделение")]
        currentDivision,
        [Description("Наименование")]
        name,
        [Description("ВышестоящееПодразделение")]
        headerDivision,
        [Description("ТекущийФилиал")]
        currentFilial,
        [Description("ТекущаяДолжность")]
        currentPost,
        [Description("ДатаИзменения")]
        dateChange,
        [Description("НаходитсяНаИспытательномСроке")]
        inTestPeriod,
        [Description("Организация")]
        organization,
        [Description("НаименованиеПолное")]
        nameFull,
        [Description("НаименованиеСокращенное")]
        nameShort,
        [Description("ЮридическоеФизическоеЛицо")]
        urFiz,
        [Description("ГоловнаяОрганизация")]
        headerOrganization,
        [Description("Филиал")]
        filial,
        [Description("Расформировано")]
        closed,
        [Description("ЭтоФилиал")]
        isFilial,
        [Description("ОперЗона")]
        operZone,
        [Description("ДатаУвольнения")]
        dateRemoveUser,
        [Description("ДатаПриема")]
        dateGetUser,
        [Description("ТекущийВидЗанятости")]
        currentActivityType,
        [Description("АдресЭлектроннойПочты")]
        email,
    }

    /// <summary>
    /// Получение описания значения перечисления
    /// </summary>
    public static string GetEnumDescription(Enum value)
    {
        // Looks up the enum field named by ToString; this expects a defined single member, since
        // an undefined numeric value gives a digit string and no field.
        DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
        // Without a Description the member name itself is returned, e.g. none gives "none".
        return attributes?.Length > 0 ? attributes[0].Description : value.ToString();
    }

    /// <summary>
    /// Explicit values: error is 0 and ok is 1.
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// Ошибка
        /// </summary>
        error = 0,

        /// <summary>
        /// Успешно
        /// </summary>
        ok = 1,
    }
}
