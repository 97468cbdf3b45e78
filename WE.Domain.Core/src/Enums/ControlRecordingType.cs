using System.ComponentModel;

namespace WE.Domain.Core.Enums
{
    /// <summary>
    /// Возможность видеозаписи с монитора и/или камеры
    /// </summary>
    public enum ControlRecordingType
    {
        /// <summary>
        /// Не делать запись
        /// </summary>
        [Description("Не выполнять видеофиксацию")]
        None,

        /// <summary>
        /// Делать запись с экрана монитора
        /// </summary>
        [Description("Выполнять запись с экрана монитора")]
        Screen,

        /// <summary>
        /// Делать запись с веб-камеры
        /// </summary>
        [Description("Выполнять запись с веб-камеры")]
        Camera,

        /// <summary>
        /// Делать запись с экрана монитора и веб-камеры
        /// </summary>
        [Description("Выполнять запись с экрана монитора и веб-камеры")]
        ScreenAndCamera
    }
}
