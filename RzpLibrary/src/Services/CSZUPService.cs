using RzpLibrary.Base;
using RzpLibrary.CSZUPData;
using System.Xml;
using System.Xml.Serialization;

namespace RzpLibrary.Services;

/// <summary>
/// Loads and deserializes the exchange file, holding fixed organisation codes that callers can
/// compare against.
/// </summary>
public class CSZUPService
{
    #region Наименования

    /// <summary>
    /// Код организации в источнике для выгрузки в СЗУП
    /// </summary>
    public string IAOrgCode { get; } = "05cbf4a3-dfef-11da-ab91-00123ffc9d2f";

    /// <summary>
    /// Код ЦСО в источнике для выгрузки в СЗУП
    /// </summary>
    public string CSOCodeCSZUP { get; } = "3092e026-3cdc-11e5-8c67-00155d0083c8";

    /// <summary>
    /// Код представительства в Томске в источнике для выгрузки в СЗУП
    /// </summary>
    public string TomskPredstavCodeCSZUP { get; } = "6e782e6e-a2f9-11e4-8588-00155d0083c8";

    /// <summary>
    /// Код представительства в Кемерово в источнике для выгрузки в СЗУП
    /// </summary>
    public string KemRDUCodeCSZUP { get; } = "1dfe1c3b-dffb-11da-a651-00123ffbcd47";

    /// <summary>
    /// Дополнительное соглашение (тип работы)
    /// </summary>
    public string DefaultUnionName { get; } = "ВнутреннееСовместительство";


    /// <summary>
    /// Получение файла для выгрузки из СЗУП
    /// </summary>
    /// <returns>Содержимое файла</returns>
    public async Task<BaseResponseModel<CSZUPFormatFile>> LoadCSZUPFile(string PathToFile, LoginToAccessFile? LoginMethod = null, LogoutAfterAccessFile? LogoutMethod = null)
    {
        // Runs the blocking XML read on a thread-pool thread.
        return await Task.Run(() =>
        {
            // Login happens before the file is opened; a null context means the logout step is
            // skipped.
            object? UserContext = LoginMethod?.Invoke();
            // Every failure, including a missing file or bad XML, comes back as an error response
            // instead of an exception.
            try
            {
                using XmlReader reader = new XmlTextReader(PathToFile) { DtdProcessing = DtdProcessing.Ignore };
                // Builds a new serializer on each call.
                XmlSerializer ser = new(typeof(CSZUPFormatFile));
                CSZUPFormatFile obj = (CSZUPFormatFile)ser.Deserialize(reader);
                return new BaseResponseModel<CSZUPFormatFile>(obj);
            }
            catch (Exception ex)
            {
                return new BaseResponseModel<CSZUPFormatFile>(ex, null);
            }
            finally
            {
                // Logout runs on both success and failure, but only when login returned a context.
                if (UserContext != null && LogoutMethod != null)
                    LogoutMethod(UserContext);
            }
        });
    }

    #endregion

    #region РассшифровкаМетодов

    /// <summary>
    /// Метод входа для доступа к файлу
    /// </summary>
    public delegate object? LoginToAccessFile();

    /// <summary>
    /// Метод выхода после доступа к файлу
    /// </summary>
    public delegate void LogoutAfterAccessFile(object UserContext);

    #endregion
}
