namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления профиля AuthenticationTicket (билет входа в систему)
/// </summary>
public class AuthenticationTicketDto
{
    /// <summary>
    /// Уникальный ключ
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Данные представляющие профиль пользователя
    /// </summary>
    public byte[]? Data { get; set; }
    
    /// <summary>
    /// Время входа в систему
    /// </summary>
    public DateTime? Expires { get; set; }

    
    /// <summary>
    /// Stores the arguments as given; unlike ChangedDto, Expires is not converted to local time
    /// here.
    /// </summary>
    public AuthenticationTicketDto(string key, byte[]? data, DateTime? expires)
    {
       Key = key;
       Data = data;
       Expires = expires;
    }
}
