/*
 * Bundles system-wide data: the current filial, general settings, current user profile, an edition
 * string and a cache-clearing flag.
 */
namespace WE.Services.Contracts;

public sealed class SystemDto
{
    public SystemDto()
    {
    }

    public SystemDto(NameDto сurrentFilial, GeneralSettingDto generalSetting)
    {
        GeneralSettings = generalSetting;
        CurrentFilial = сurrentFilial;
    }

    /// <summary>
    /// Version, release date and HF are constant strings fixed in the class, not read from
    /// settings.
    /// </summary>
    public string VersionSoftware => "1.0.0";

    public string DateOfRelease => "01.04.2023";

    public string HF => "";

    public string? Edition { get; set; }

    public bool NeedClearCache { get; set; }

    public NameDto CurrentFilial { get; set; }

    public GeneralSettingDto GeneralSettings { get; set; }

    public UserProfileDto CurUserProfile { get; set; }
}
