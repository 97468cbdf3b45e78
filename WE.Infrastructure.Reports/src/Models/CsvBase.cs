/*
 * Abstract base with no members, shared by the CSV row models.
 */
namespace WE.Infrastructure.Reports.Models;

public abstract class CsvBase
{
    protected CsvBase()
    {
    }
}
