/*
 * One row of module grade statistics: a person's Fio, a module name and a result, all kept as
 * text.
 */
namespace WE.Services.Contracts;

public class ModuleGradeStatisticReportDto
{
    public string Fio { get; set; }
    public string Name { get; set; }
    public string Result { get; set; }
    
    public ModuleGradeStatisticReportDto()
    {
    }

    public ModuleGradeStatisticReportDto(string fio, string name, string result) {
        Fio = fio;
        Name = name;
        Result = result;
    }
}
