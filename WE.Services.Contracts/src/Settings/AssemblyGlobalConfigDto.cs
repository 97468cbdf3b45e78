/*
 * Global configuration record holding a name and a secret key, alongside the editor and change
 * time from ChangedDto.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts.Settings;

/// <summary>
/// DTO-контейнер для представления глобальной конфигурации
/// </summary>
public sealed class AssemblyGlobalConfigDto : ChangedDto
{
    /// <summary>
    /// Секретный ключ
    /// </summary>
    public string? SecretKey { get; set; }

    /// <summary>
    /// Наименование
    /// </summary>
    public string? Name { get; set; }


    public AssemblyGlobalConfigDto()
    {
    }

    /// <summary>
    /// Unlike ConfigDto's password, the secret key arrives as a string and is stored without any
    /// DES.Decrypt step.
    /// </summary>
    public AssemblyGlobalConfigDto(Guid id, 
                                   string name, 
                                   string secretKey, 
                                   string userHasChanged, 
                                   DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
       Name = name;
       SecretKey = secretKey;
    }
}
