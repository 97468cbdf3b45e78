namespace WE.Infrastructure.Reports
{
    /// <summary>
    /// Параметр fastreport
    /// </summary>
    internal sealed class FastReportParam
    {
        /// <summary>
        /// Параметр для клиентской части сбора данных
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Параметр для серверной части сбора данных
        /// </summary>
        public string Value { get; set; }
    }
}
