namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления импортируемого пользователя системы
/// </summary>
public sealed class UserImportDto
{
    /// <summary>
    /// ФИО
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Адрес эл.почты
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    /// Логин
    /// </summary>
    public string? Login { get; set; }


    /// <summary>
    /// Наименование группы
    /// </summary>
    public string? DepartmentName { get; set; }

    /// <summary>
    /// Является ли руководителем подразделения
    /// </summary>
    public bool DepartmentCurator { get; set; }

    /// <summary>
    /// Наименование должности
    /// </summary>
    public string? PostName { get; set; }

    public UserImportDto()
    {
    }

    /// <summary>
    /// Parameter order differs from property order: postName comes before departmentName.
    /// </summary>
    public UserImportDto(string? name,
                         string? login,
                         string? email,
                         string? postName, 
                         string? departmentName, 
                         string? departmentCurator) 
    {
        Name = name;
        Email = email;
        Login = login;
        DepartmentName = departmentName;
        PostName = postName;
        if (!string.IsNullOrEmpty(departmentCurator))
        {
          // Only a value that upper-cases to "ДА" sets DepartmentCurator; null, empty or any other
          // text leaves it false. ToUpper uses the current culture.
          if (departmentCurator.ToUpper() == "ДА")
          {
             DepartmentCurator = true;
          }
        }
    }
}
