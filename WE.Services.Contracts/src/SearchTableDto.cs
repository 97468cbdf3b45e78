namespace WE.Services.Contracts;

/// <summary>
/// Параметры запроса справочных данных: раздел, строка поиска и подразделение
/// </summary>
public class SearchDto
{
    public string pageid { get; set; }

    public string search_data { get; set; }

    public Guid? filialid { get; set; }
}

/// <summary>
/// Параметры запроса таблицы (jqGrid): страница, число строк, сортировка, поиск и период
/// </summary>
public class SearchTableDto : SearchDto
{
    public int page { get; set; } = 1;

    public int rows { get; set; } = 20;

    public string sidx { get; set; }

    public string sord { get; set; }

    public int search_param { get; set; }

    public string dt_start { get; set; }

    public string dt_end { get; set; }

    public string term { get; set; }
}
