namespace WE.Domain.Core.Interfaces
{
    /// <summary>
    /// Сущности, отмеченные временем изменения
    /// </summary>
    public interface IChanged : IDateOfChange
    {
    }
}
