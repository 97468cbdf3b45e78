using WE.Common.Security;

namespace WE.Services.Contracts.Base;

/// <summary>
/// DTO-контейнер объекта сохраняемого в БД для идентификации версии
/// </summary>
public abstract class ChangedDto : BaseDto
{
    /// <summary>
    /// Пользователь, который сохранил объект в БД
    /// </summary>
    public string UserHasChanged { get; set; }

    /// <summary>
    /// Время сохранения
    /// </summary>
    public DateTime DateOfChange { get; set; }
  

    public ChangedDto()
    {
    }

    public ChangedDto(Guid id, string userHasChanged, DateTime dateOfChange)
    : base(id)
    {
        UserHasChanged = userHasChanged;
        // DateOfChange is kept in local time: ToLocalTime treats an Unspecified kind as UTC and
        // leaves a Local value unchanged.
        DateOfChange = dateOfChange.ToLocalTime();
    }
}
