// Stand-in for FastReport (the report renderer, not served here): only the members ReportGenerator
// calls. Load requires the template file, RegisterData and SetParameterValue keep the rows and
// values, and Export writes the exporter's name, the parameters and every registered row (the
// properties of each row object, by reflection) as plain text lines to the stream.
using System.Collections;
using FastReport.Export;

namespace FastReport.Utils
{
    public static class Config
    {
        public static bool WebMode { get; set; }
    }
}

namespace FastReport.Export
{
    public abstract class ExportBase
    {
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : ExportBase { }
}

namespace FastReport.Export.OoXML
{
    public class Word2007Export : ExportBase { }
    public class Excel2007Export : ExportBase { }
}

namespace FastReport.Export.Odf
{
    public class ODTExport : ExportBase { }
    public class ODSExport : ExportBase { }
}

namespace FastReport
{
    public class Report : IDisposable
    {
        private string template;
        private readonly List<(string Name, IEnumerable Rows)> data = new();
        private readonly Dictionary<string, object> parameters = new();

        public void Load(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException($"Report template {fileName} not found", fileName);
            template = fileName;
        }

        public void RegisterData(IEnumerable rows, string name) => data.Add((name, rows));

        public void SetParameterValue(string name, object value) => parameters[name] = value;

        public bool Prepare() => template != null;

        public void Export(ExportBase export, Stream stream)
        {
            using var writer = new StreamWriter(stream, leaveOpen: true);
            writer.WriteLine(export.GetType().Name);
            foreach (var p in parameters)
                writer.WriteLine($"{p.Key}={p.Value}");
            foreach (var (name, rows) in data)
                foreach (var row in rows)
                    writer.WriteLine($"{name}: " + string.Join("; ", row.GetType().GetProperties()
                        .Where(p => p.GetIndexParameters().Length == 0)
                        .Select(p => $"{p.Name}={p.GetValue(row)}")));
        }

        public void Dispose()
        {
        }
    }
}
