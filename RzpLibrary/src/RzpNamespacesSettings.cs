using System.Xml.Serialization;

namespace RzpLibrary;

/// <summary>
/// XML namespaces of the exchange message; they must match the export exactly or the serializer
/// silently leaves those elements null.
/// </summary>
public class RzpNamespacesSettings
{
    /// <summary>
    /// Формат выходного файла
    /// </summary>
    public const string ExchangeMessage = "http://www.1c.ru/SSL/Exchange/Message";

    /// <summary>
    /// Формат выходного файла
    /// </summary>
    public const string EnterpriseData = "http://v8.1c.ru/edi/edi_stnd/EnterpriseData/1.6";

    /// <summary>
    /// Формат выходного файла
    /// </summary>
    public const string OneSCore = "http://v8.1c.ru/8.1/data/core";

    /// <summary>
    /// Standard XML Schema namespace, used for the typed boolean, dateTime, decimal and string
    /// values.
    /// </summary>
    public const string xs = "http://www.w3.org/2001/XMLSchema";
}
