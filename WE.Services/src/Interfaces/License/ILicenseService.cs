using WE.Services.Contracts;

namespace WE.Services.Interfaces.License
{
    /// <summary>
    /// Сведения о лицензии системы
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Лицензия, найденная в указанном каталоге, или null, если её нет
        /// </summary>
        LicenseDto? GetLicense(string currentDirectory);
    }
}
