// The start: does MultiTools' part for the OMSI adaptation, attaching the phone of a phone file and running one job on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.MultiTools.Omsi;
using Nokia.CareSuite.MultiTools.Primitives;
using Nokia.CareSuite.Preferences;
using Nokia.CareSuite.ProductAdaptation;
using Nokia.Omsi.Data;

namespace OmsiHost
{
    public static class Program
    {
        /// <summary>
        /// Only these keys of the phone file reach the refurbish adaptation's preferences. The
        /// phone's identity keys stay out of them.
        /// </summary>
        private static readonly string[] PreferenceKeys = { "EnableRefurbishLog", "DiagnosticLogPath", "RefurbishLogFormat" };

        /// <summary>
        /// Exit codes are 2 for bad arguments or an unknown command, 1 when the job or the product
        /// read fails, and 0 when the final product read succeeds.
        /// </summary>
        public static int Main(string[] args)
        {
            // "info" needs two arguments, while "update" and "refurbish" need three. An unknown
            // command with only two arguments also lands here; with three arguments it reaches the
            // default case instead.
            if (args.Length < 2 || (args[0] != "info" && args.Length < 3))
            {
                Console.Error.WriteLine("usage: OmsiHost info PHONE_FILE | update PHONE_FILE VERSION | refurbish PHONE_FILE VERSION");
                return 2;
            }

            // Each line containing '=' is split at its first '=' and both sides are trimmed, so
            // "Psn = A=1" gives key "Psn" and value "A=1". Lines without '=' are skipped, and a
            // key given twice makes ToDictionary throw ArgumentException.
            Dictionary<string, string> values = File.ReadAllLines(args[1])
                .Where(line => line.Contains('='))
                .ToDictionary(line => line.Substring(0, line.IndexOf('=')).Trim(), line => line.Substring(line.IndexOf('=') + 1).Trim());
            // One connectivity both attaches the phone and is handed to the MultiOmsi that both
            // adaptations share, so the connection returned below is the one each job and reader
            // is asked about.
            OmsiConnectivity connectivity = new OmsiConnectivity();
            IConnection connection = connectivity.Attach(CreatePhone(values));
            MultiOmsi omsi = new MultiOmsi(connectivity, new OmsiLoader());
            IMultiSoftwareUpdate softwareUpdate = new MultiOmsiSoftwareUpdate(omsi);
            IMultiRefurbish refurbish = new MultiOmsiRefurbish(omsi, new ApplicationPreferences(
                values.Where(value => PreferenceKeys.Contains(value.Key)).ToDictionary(value => value.Key, value => value.Value)));

            switch (args[0])
            {
                case "info":
                    return PrintProductInfo(softwareUpdate.GetProductInfoReader(connection));
                case "update":
                    // A second product reader is taken for the same connection, so the version
                    // printed after flashing is read from the phone as it is once the job has run.
                    return Flash(softwareUpdate.GetSoftwareUpdate(connection), args[2], softwareUpdate.GetProductInfoReader(connection));
                case "refurbish":
                    return Flash(refurbish.GetRefurbish(connection), args[2], refurbish.GetProductInfoReader(connection));
                default:
                    Console.Error.WriteLine("unknown command: " + args[0]);
                    return 2;
            }
        }

        /// <summary>The simulated phone of a phone file's values.</summary>
        public static Connection CreatePhone(IDictionary<string, string> values)
        {
            // Every key read here must be in the phone file. With the Dictionary that Main passes,
            // a missing key throws KeyNotFoundException.
            string productCode = values["ProductCode"];
            // Empty and blank entries are dropped after trimming, so "1.0, ,2.0," gives two
            // versions, 1.0 and 2.0. An empty value gives an empty list, and each offered version
            // carries the phone's product code.
            List<FirmwareVersion> available = values["AvailableVersions"]
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(version => new FirmwareVersion { Version = version, ProductConfiguration = productCode })
                .ToList();
            // The default firmware is the last version on offer, or null when none is offered. The
            // current software version is a separate object with the same product code.
            return new Connection
            {
                PhoneInformation = new PhoneInformation
                {
                    PhoneId = new PhoneId { ImeiNumber = values["Imei"], EsnNumber = values["Esn"], MeId = values["Meid"] },
                    ModelName = values["ModelName"],
                    Psn = values["Psn"],
                    FirmwareVersion = new FirmwareVersion { Version = values["SoftwareVersion"], ProductConfiguration = productCode }
                },
                UpdateInformation = new UpdateInformation { FirmwareVersions = available, DefaultFirmware = available.LastOrDefault() }
            };
        }

        private static int Flash(ISoftwareUpdate job, string version, IProductInfoReader productInfoReader)
        {
            // The completion handler stores its error here and it is read right after Start. Only
            // a completion raised before Start returns affects the exit code; if none is raised,
            // the result rests on the product read alone.
            Exception error = null;
            job.OnProgress += (sender, e) => Console.WriteLine("{0}% {1}", e.Progress, e.Message);
            job.OnCompleted += (sender, e) =>
            {
                error = e.Error;
                Console.WriteLine(error == null ? "Completed" : "Failed: " + error.Message);
            };
            job.Start(version);
            int read = PrintProductInfo(productInfoReader);
            // A failed job gives 1 even when the read that follows it succeeded.
            return error == null ? read : 1;
        }

        private static int PrintProductInfo(IProductInfoReader reader)
        {
            // Stays 1 unless a successful read completes before ReadAsync returns. A read that
            // reports an error, or one that completes later, leaves the exit code at 1.
            int result = 1;
            reader.ProductInfoReadCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    Console.WriteLine("Error: " + e.Error.Message);
                    return;
                }

                Console.WriteLine("Product code: " + e.ProductInfo.ProductCode);
                Console.WriteLine("Software version: " + e.ProductInfo.SoftwareVersion);
                // Versions are joined with ", ", so two offered versions print as "Available: a,
                // b".
                Console.WriteLine("Available: " + string.Join(", ", e.ProductInfo.AvailableSoftwareVersions));
                Console.WriteLine("Status: " + e.ProductInfo.Status);
                result = 0;
            };
            reader.ReadAsync();
            return result;
        }
    }
}
