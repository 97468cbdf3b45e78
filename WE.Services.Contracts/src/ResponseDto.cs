namespace WE.Services.Contracts;

/// <summary>
/// Ответ с одним объектом данных
/// </summary>
public class EntityResponseDto<T> : IResponse
{
    public ResponseResultType Result { get; set; } = ResponseResultType.Ok;

    public T Data { get; set; }

    public EntityResponseDto()
    {
    }

    public EntityResponseDto(T data)
    {
        Data = data;
    }
}

/// <summary>
/// Ответ со списком объектов данных
/// </summary>
public class EntitysResponseDto<T> : EntityResponseDto<IEnumerable<T>>
{
    public EntitysResponseDto(IEnumerable<T> data) : base(data)
    {
    }
}

/// <summary>
/// Ответ с одним простым значением
/// </summary>
public class SimpleResponseDto<T> : EntityResponseDto<T?> where T : struct
{
    public SimpleResponseDto(T data) : base(data)
    {
    }
}

/// <summary>
/// Ответ для таблицы (jqGrid): число страниц, текущая страница, число записей и записи страницы
/// </summary>
public class DataTableResponseDto<T> : IResponse
{
    public ResponseResultType Result { get; set; } = ResponseResultType.Ok;

    public int Total { get; set; }

    public int Page { get; set; }

    public int Records { get; set; }

    public IEnumerable<T> Rows { get; set; } = new List<T>();

    public object UserData { get; set; }

    public string Message { get; set; }

    public DataTableResponseDto()
    {
    }

    public DataTableResponseDto(IEnumerable<T> rows)
    {
        Rows = rows;
    }

    public DataTableResponseDto(int total, int page, int records, IEnumerable<T> rows)
    {
        Total = total;
        Page = page;
        Records = records;
        Rows = rows;
    }

    public DataTableResponseDto(int total, int page, int records, IEnumerable<T> rows, object userData)
        : this(total, page, records, rows)
    {
        UserData = userData;
    }
}

/// <summary>
/// Ответ без данных: только результат выполнения запроса
/// </summary>
public abstract class BaseResponseDto : IResponse
{
    public ResponseResultType Result { get; set; }
}

/// <summary>
/// Ответ об успешном выполнении запроса
/// </summary>
public class SuccessResponseDto : BaseResponseDto
{
    public SuccessResponseDto()
    {
        Result = ResponseResultType.Ok;
    }
}

/// <summary>
/// Ответ об ошибке: заголовок и текст ошибки
/// </summary>
public class ErrorResponseDto : BaseResponseDto
{

    public string Title { get; set; }

    public string Message { get; set; }

    public ErrorResponseDto(string title, string message)
    {
        Result = ResponseResultType.Error;
        Title = title;
        Message = message;
    }

    public ErrorResponseDto(string title, Exception exception)
        : this(title, exception.InnerException?.Message ?? exception.Message)
    {
    }
}
