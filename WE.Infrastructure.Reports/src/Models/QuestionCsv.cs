/*
 * Row model of up to three text columns; with no Name attributes, CsvHelper uses the property
 * names as headers.
 */
namespace WE.Infrastructure.Reports.Models;

public sealed class QuestionCsv : CsvBase
{
    public string ColumnA { get; set; }
    public string ColumnB { get; set; }
    public string ColumnC { get; set; }

    public QuestionCsv()
    {
    }
    public QuestionCsv(string columnA) => ColumnA = columnA;
    /// <summary>
    /// Chained constructors fill columns left to right, and any column not passed stays null.
    /// </summary>
    public QuestionCsv(string columnA, string columnB) : this(columnA) => ColumnB = columnB;
    public QuestionCsv(string columnA, string columnB, string columnC) : this(columnA, columnB) => ColumnC = columnC;
}
