using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities.Settings
{
    /// <summary>
    /// Класс, содержащий секретный ключ
    /// </summary>
    public class ApiSetting : NamedEntity
    {
        /// <summary>
        /// Cекретный ключ
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// Создаёт экземпляр класса ключа
        /// </summary>
        public ApiSetting()
        {

        }

        /// <summary>
        /// Создаёт экземпляр класса ключа
        /// </summary>
        /// <param name="name">Название организации</param>
        /// <param name="sercretKey">Секретный ключ</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public ApiSetting(string name, string sercretKey, string userHasChanged) : base(name, userHasChanged)
        {
            // The key string is stored exactly as it is passed in. The base constructor has
            // already set Name and UserHasChanged.
            SecretKey = sercretKey;
        }

        /// <summary>
        /// Обновляет свойства сущности
        /// </summary>
        /// <param name="name">Название организации</param>
        /// <param name="sercretKey">Секретный ключ</param>
        /// <param name="userHasChanged">Уникальный идентификатор записи сотрудника ЦА</param>
        public void Update(string name, string sercretKey, string userHasChanged)
        {
            // The base Update sets Name, then stamps UserHasChanged and DateOfChange after the key
            // is assigned.
            SecretKey = sercretKey;
            base.Update(name, userHasChanged);
        }
    }
}
