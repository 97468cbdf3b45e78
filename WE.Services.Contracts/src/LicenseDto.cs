/*
 * Carries license details: installation and expiry dates, key, dongle number, organization and
 * three counts.
 */
using System;

namespace WE.Services.Contracts;

public sealed class LicenseDto
{
    public DateTime InstallationDate { get; set; }
    public DateTime? Expires { get; set; }
    public Guid LicenseKey { get; set; }
    public uint Dongle { get; set; }
    public string Organization { get; set; }
    public int Method { get; set; }
    public int Listener { get; set; }
    public int Attestable { get; set; }

    /// <summary>
    /// Because this constructor is private, the constructor with arguments is the only public way
    /// to create an instance.
    /// </summary>
    private LicenseDto()
    { }

    /// <summary>
    /// The arguments come in the order listener, attestable, method. Both dates are converted to
    /// local time, and a null expiry stays null.
    /// </summary>
    public LicenseDto(DateTime installationDate, DateTime? expires, Guid licenseKey, uint dongle, string organization, 
        int listener, int attestable, int method)
    {
        InstallationDate = installationDate.ToLocalTime();
        Expires = expires?.ToLocalTime();
        Method = method;
        Listener = listener;
        Attestable = attestable;
        LicenseKey = licenseKey;
        Dongle = dongle;
        Organization = organization;
    }
}
