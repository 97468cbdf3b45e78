/*
 * Abstract base for configuration DTOs that adds an account name and a password. When built from
 * stored data, the password bytes are turned into a string by DES.Decrypt.
 */
using WE.Common.Security;

namespace WE.Services.Contracts.Base;

/// <summary>
/// DTO-контейнер конфигуратора взаимодействия 
/// </summary>
public abstract class ConfigDto: ChangedDto
{
    /// <summary>
    /// Учётная запись
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// Пароль
    /// </summary>
    public string? Password { get; set; }
    
    protected ConfigDto() 
    {
    }
    
    protected ConfigDto(Guid id,
                        string userName,
                        byte[]? password,
                        string userHasChanged, 
                        DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
        UserName = userName;
        // The parameterless constructor skips this step, so Password is only filled from bytes
        // here.
        Password = DES.Decrypt(password);
    }
}
