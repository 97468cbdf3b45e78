using System.ComponentModel;
using System.DirectoryServices;


namespace WE.Common.Services
{
    /// <summary>
    /// перечень атрибутов Active Directory для поиска
    /// </summary>
    public enum ADSearchType
    {
        /// <summary>
        /// The member names match Active Directory attribute names; descriptions are display
        /// labels.
        /// </summary>
        [Description("Фамилия")]
        SN,
        [Description("Имя")]
        GivenName,
        [Description("Логин")]
        SamAccountName,
        [Description("Электронная почта")]
        Mail
    }
    
}
