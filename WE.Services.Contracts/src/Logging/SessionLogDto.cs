using WE.Services.Contracts.Base;

namespace WE.Services.Contracts.Logging;

public sealed class SessionLogDto : ChangedDto
{
    /// <summary>
    /// Имя пользователя
    /// </summary>
    public string? Login { get; set; }

    /// <summary>
    /// Адрес пользователя в сети
    /// </summary>
    public string? IP { get; set; }

    /// <summary>
    /// Дата входа в систему
    /// </summary>
    public DateTime LoginDate { get; set; }

    public SessionLogDto()
    {
    }

    public SessionLogDto(Guid id, string? login, DateTime loginDate, string? iP, string userHasChanged, DateTime dateOfChange) 
    : base(id, userHasChanged, dateOfChange)
    {
        // LoginDate is converted to local time, matching DateOfChange, so both dates share one
        // time basis.
        LoginDate = loginDate.ToLocalTime();
        Login = login;
        IP = iP;
    }
}
