// Stand-in for the host ERP's API (Soneta.Business.UI): the report service, a renderer, so it
// renders a small text output made from the context's document and print parameters.
// Written from the add-on's callers; not the host's code.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Soneta.Business;

namespace Soneta.Business.UI
{
    public enum ReportFormats { PDF, XLSX, XLS, CSV, DOCX, RTF, TXT, HTML, MHT, PNG }

    public enum AspxSource { System, Local, Storage }

    public class ReportResult
    {
        public Context Context { get; set; }
        public ReportFormats OutputFormat { get; set; }
        public string TemplateFileName { get; set; }
        public AspxSource TemplateFileSource { get; set; }
        public bool AskForParameters { get; set; }
        public object OutputHandler { get; set; }
        public CultureInfo CultureInfo { get; set; }
        public Type DataType { get; set; }
    }

    public interface IReportService
    {
        Stream GenerateReport(ReportResult result);
    }

    public class ReportService : IReportService
    {
        /// <summary>Lists the format, template, culture and every context value's public properties.</summary>
        public Stream GenerateReport(ReportResult result)
        {
            var text = new StringBuilder();
            text.AppendLine($"{result.OutputFormat} {result.TemplateFileSource} {result.TemplateFileName} {result.CultureInfo?.Name}");
            foreach (var value in result.Context.Values)
            {
                text.Append(value.GetType().Name).Append(':');
                foreach (var p in value.GetType().GetProperties().Where(p => p.DeclaringType == value.GetType() && p.GetIndexParameters().Length == 0
                    && (p.PropertyType.IsValueType || p.PropertyType == typeof(string))))
                    text.Append(' ').Append(p.Name).Append('=').Append(p.GetValue(value));
                text.AppendLine().AppendLine(value.ToString());
            }
            return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
        }
    }
}
