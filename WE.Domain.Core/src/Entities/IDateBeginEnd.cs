namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Интерфейс для объектов учебного процесса, имеющих информацию о начале и завершении
    /// </summary>
    public interface IDateBeginEnd<BeginT, EndT>
    {
        /// <summary>
        /// Дата начала
        /// </summary>
        public BeginT DateBegin { get; set; }

        /// <summary>
        /// Дата завершения
        /// </summary>
        public EndT DateEnd { get; set; }
    }
}
