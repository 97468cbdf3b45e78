/*
 * One-column CsvHelper row model; its Name attribute sets a header that matches the one on
 * UserCsv.DepartmentName.
 */
using CsvHelper.Configuration.Attributes;

namespace WE.Infrastructure.Reports.Models;

public sealed class DepartmentCsv : CsvBase
{
    [Name("Подразделение")]
    public string Name { get; set; }

    public DepartmentCsv()
    {
    }
    public DepartmentCsv(string name)
    {
        Name = name;
    }
}
