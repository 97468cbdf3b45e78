/*
 * One-column CsvHelper row model whose header text matches the header on UserCsv.PostName.
 */
using CsvHelper.Configuration.Attributes;

namespace WE.Infrastructure.Reports.Models;

public sealed class PostCsv : CsvBase
{
    [Name("Должность")]
    public string Name { get; set; }

    public PostCsv()
    {
    }
    public PostCsv(string name)
    {
        Name = name;
    }
}
