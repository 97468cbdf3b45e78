using System.ComponentModel.DataAnnotations;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления авторизации в UI
/// </summary>
public class LoginDto
{
    /// <summary>
    /// Имя пользователя
    /// </summary>
    [Required(ErrorMessage = "***Введите имя пользователя")]
    public string Name { get; set; }

    /// <summary>
    /// Пароль
    /// </summary>
    [Required(ErrorMessage = "***Введите пароль")]
    [DataType(DataType.Password)]
    public string Password { get; set; }
}
