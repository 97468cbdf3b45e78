// Stand-in for the licence file and hardware dongle (ILicenseService.GetLicense): no licence can be
// had here, so every look-up answers "no licence" (null), whatever the folder holds.
using WE.Services.Contracts;
using WE.Services.Interfaces.License;

namespace License
{
    public sealed class LicenseService : ILicenseService
    {
        public LicenseDto? GetLicense(string currentDirectory) => null;
    }
}
