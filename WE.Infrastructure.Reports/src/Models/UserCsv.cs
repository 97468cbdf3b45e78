/*
 * CsvHelper row model for one user, where each property's Name attribute sets its column header.
 * The post and department columns reuse the headers of PostCsv and DepartmentCsv.
 */
using CsvHelper.Configuration.Attributes;

namespace WE.Infrastructure.Reports.Models;

public sealed class UserCsv : CsvBase
{
    [Name("ФИО")]
    public string Name { get; set; }

    [Name("Логин")]
    public string Login { get; set; }

    [Name("Email")]
    public string Email { get; set; }

    [Name("Должность")]
    public string PostName { get; set; }

    [Name("Подразделение")]
    public string DepartmentName { get; set; }

    [Name("Проверяющий")]
    public string DepartmentCurator { get; set; }

    /// <summary>
    /// The parameterless constructor allows creating an empty row and setting its properties
    /// afterwards.
    /// </summary>
    public UserCsv()
    {

    }

    /// <summary>
    /// Arguments are positional, with login before email; the body assigns them in a different
    /// order, which has no effect.
    /// </summary>
    public UserCsv(
        string name,
        string login,
        string email,
        string postName,
        string departmentName,
        string departmentCurator)
    {
        Name = name;
        Email = email;
        Login = login;
        DepartmentName = departmentName;
        DepartmentCurator = departmentCurator;
        PostName = postName;
    }
}
