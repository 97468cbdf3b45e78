using WE.Domain.Core.Enums;
using WE.Common.Extensions;
using WE.Common.Security;

namespace WE.Services.Contracts.Base;

/// <summary>
/// DTO-контейнер конфигуратора взаимодействия с синхронизацией данных по расписанию (по факту ежесуточной) 
/// </summary>
public abstract class ScheduleConfigDto : ConfigDto
{
    /// <summary>
    /// Время загрузки данных - расписание (по факту ежесуточное)
    /// </summary>
    public string? SynchroTime { get; set; }

    /// <summary>
    /// Спсиок дней инициирующий загрузку данных
    /// </summary>
    public Days StartLoadingDays { get; set; }
    /// <summary>
    /// Массив значений дней
    /// </summary>
    public int[] StartLoadingDayValues { get; set; }
    /// <summary>
    /// Описание дней
    /// </summary>
    private string _startLoadingDayNames { get; set; }
    /// <summary>
    /// Computed once from StartLoadingDays and cached; a later change to StartLoadingDays is not
    /// reflected unless the cached text is empty.
    /// </summary>
    public string? StartLoadingDayNames 
    { 
        get
        {
            if(string.IsNullOrEmpty(_startLoadingDayNames))
            {
                _startLoadingDayNames = StartLoadingDays.Description();
            }
            return _startLoadingDayNames;
        }
    }

    protected ScheduleConfigDto()
    {
    }

    protected ScheduleConfigDto(Guid id, 
                                string userName, 
                                byte[]? password,
                                string synchroTime, 
                                Days startLoadingDays, 
                                string userHasChanged,
                                DateTime dateOfChange) : base(id, userName,  password, userHasChanged, dateOfChange)
    {
        SynchroTime = synchroTime;
        StartLoadingDays = startLoadingDays;
        // StartLoadingDayValues is filled only here; the parameterless constructor leaves it null
        // and the StartLoadingDays setter does not refresh it.
        StartLoadingDayValues = startLoadingDays.GetArrayValues();
    }
}
