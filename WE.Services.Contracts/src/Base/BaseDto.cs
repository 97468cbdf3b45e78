namespace WE.Services.Contracts.Base;

/// <summary>
/// DTO-контейнер представляет собой базовый класс для объектов предметной области, сохраняемых в БД
/// </summary>
public abstract class BaseDto
{
    /// <summary>
    /// Уникальный идентификатор
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Leaves Id at its default until a caller assigns it.
    /// </summary>
    public BaseDto()
    {
    }

    public BaseDto(Guid id)
    {
        Id = id;
    }
}
