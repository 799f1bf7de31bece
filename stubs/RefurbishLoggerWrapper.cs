// Stand-in for the refurbish logger plug-in (Nokia.CareSuite.PlugIns.RefurbishLoggerWrapper):
// writes one log file a refurbish, in the format chosen.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Nokia.CareSuite.PlugIns.RefurbishLoggerWrapper
{
    public enum EnumLogFileFormat { DefaultFormat, XmlFormat, CsvFormat, AttXmlFormat }

    public sealed class RefurbishLogInformation
    {
        public string Imei { get; set; }
        public string Esn { get; set; }
        public string Meid { get; set; }
        public string Psn { get; set; }
        public string ModelName { get; set; }
        public string TypeDesignator { get; set; }
        public string FirmwareVersion { get; set; }
        public bool RefurbishSucceed { get; set; }
        public string RefurbishErrorText { get; set; }
    }

    public class RefurbishLoggerException : Exception
    {
        public RefurbishLoggerException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    public interface IRefurbishLoggerWrapper
    {
        void SetDiagnosticLogDirectory(string path, EnumLogFileFormat format);
        void WriteLog(RefurbishLogInformation information);
    }

    public sealed class RefurbishLoggerWrapper : IRefurbishLoggerWrapper
    {
        private string directory;
        private EnumLogFileFormat format;

        public void SetDiagnosticLogDirectory(string path, EnumLogFileFormat format)
        {
            if (string.IsNullOrEmpty(path))
                throw new RefurbishLoggerException("The diagnostic log directory is empty.");

            this.directory = path;
            this.format = format;
        }

        public void WriteLog(RefurbishLogInformation information)
        {
            PropertyInfo[] properties = typeof(RefurbishLogInformation).GetProperties();
            string[] names = properties.Select(p => p.Name).ToArray();
            string[] values = properties.Select(p => Convert.ToString(p.GetValue(information))).ToArray();
            string extension = ".txt";
            string text;
            switch (format)
            {
                case EnumLogFileFormat.CsvFormat:
                    extension = ".csv";
                    text = string.Join(",", names) + Environment.NewLine + string.Join(",", values.Select(v => "\"" + v.Replace("\"", "\"\"") + "\"")) + Environment.NewLine;
                    break;
                case EnumLogFileFormat.XmlFormat:
                case EnumLogFileFormat.AttXmlFormat:
                    extension = ".xml";
                    string root = format == EnumLogFileFormat.XmlFormat ? "RefurbishLog" : "AttRefurbishLog";
                    text = new XElement(root, names.Select((n, i) => new XElement(n, values[i]))).ToString();
                    break;
                default:
                    text = string.Concat(names.Select((n, i) => n + ": " + values[i] + Environment.NewLine));
                    break;
            }

            try
            {
                Directory.CreateDirectory(directory);
                File.WriteAllText(Path.Combine(directory, information.Imei + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + extension), text);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new RefurbishLoggerException("The refurbish log could not be written: " + ex.Message, ex);
            }
        }
    }
}
