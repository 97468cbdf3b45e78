namespace WE.Services.Contracts;

/// <summary>
/// Результат выполнения запроса с сервера
/// </summary>
public interface IResponse
{
    /// <summary>
    /// Результат выполнения запроса с сервера
    /// </summary>
    public ResponseResultType Result { get; set; }
}

/// <summary>
/// Результат выполнения запроса с сервера
/// </summary>
public enum ResponseResultType
{
    /// <summary>
    /// В процессе выполнения произошла ошибка
    /// </summary>
    Error = 0,
    
    /// <summary>
    /// Запрос выполнен успешно
    /// </summary>
    Ok = 1
}
