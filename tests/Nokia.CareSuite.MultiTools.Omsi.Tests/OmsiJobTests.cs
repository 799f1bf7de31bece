/*
 * Checks the software update and refurbish adaptations against a simulated phone that
 * Program.CreatePhone builds from the key/value dictionary set up in the constructor. Each test
 * edits that dictionary first and then calls Attach, which builds the phone, a fresh connectivity
 * and both adaptations, with the whole dictionary as their preferences. The Read and Run helpers
 * return whatever completion arrived before ReadAsync or Start returned, so the tests rely on
 * reads and jobs finishing synchronously. Refurbish logs go to a random temporary directory that
 * the tests never create themselves and that Dispose removes, so its absence shows that no log was
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.MultiTools.Primitives;
using Nokia.CareSuite.Preferences;
using Nokia.CareSuite.ProductAdaptation;
using Nokia.Omsi.Data;
using OmsiHost;
using Xunit;

namespace Nokia.CareSuite.MultiTools.Omsi.Tests
{
    public sealed class OmsiJobTests : IDisposable
    {
        /// <summary>
        /// The phone starts on Current and offers both versions, so Other is a valid target and any
        /// other string is not on offer.
        /// </summary>
        private const string Current = "1232.5957.1308.0001";
        private const string Other = "3051.40000.1349.0007";

        /// <summary>
        /// This class never creates the directory itself, so the no-log tests can use
        /// Directory.Exists to check that nothing was written.
        /// </summary>
        private readonly string logDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Phone identity, offered versions and the three log preferences share one dictionary.
        /// xUnit builds a new instance for each test, so one test's edits don't reach the next.
        /// </summary>
        private readonly Dictionary<string, string> phone;
        /// <summary>
        /// Set by Attach and null until it runs.
        /// </summary>
        private IMultiSoftwareUpdate softwareUpdate;
        private IMultiRefurbish refurbish;

        public OmsiJobTests()
        {
            phone = new Dictionary<string, string>
            {
                ["ModelName"] = "Lumia 920 (RM-820)", ["Imei"] = "351234567890123", ["Esn"] = "80A1B2C3", ["Meid"] = "A0000012345678",
                ["Psn"] = "PSN0001234", ["ProductCode"] = "059Q0F5", ["SoftwareVersion"] = Current, ["AvailableVersions"] = Current + "," + Other,
                ["EnableRefurbishLog"] = "true", ["DiagnosticLogPath"] = logDirectory, ["RefurbishLogFormat"] = "default",
            };
        }

        public void Dispose()
        {
            if (Directory.Exists(logDirectory))
                Directory.Delete(logDirectory, true);
        }

        /// <summary>
        /// A new connectivity per call means the attached phone always gets the first id. Unlike
        /// Program, this passes every key of the dictionary to ApplicationPreferences, not only the
        /// preference keys.
        /// </summary>
        private IConnection Attach(Connection oclConnection)
        {
            OmsiConnectivity connectivity = new OmsiConnectivity();
            IConnection connection = connectivity.Attach(oclConnection);
            MultiOmsi omsi = new MultiOmsi(connectivity, new OmsiLoader());
            softwareUpdate = new MultiOmsiSoftwareUpdate(omsi);
            refurbish = new MultiOmsiRefurbish(omsi, new ApplicationPreferences(phone));
            return connection;
        }

        private IConnection Attach()
        {
            // Builds the phone from the dictionary as it is at this moment, so a test's edits must
            // come before this call.
            return Attach(Program.CreatePhone(phone));
        }

        private static ProductInfoReadCompletedEventArgs Read(IProductInfoReader reader)
        {
            // Stays null when no completion is raised before ReadAsync returns, and a test that
            // dereferences it then fails with NullReferenceException.
            ProductInfoReadCompletedEventArgs read = null;
            reader.ProductInfoReadCompleted += (sender, e) => read = e;
            reader.ReadAsync();
            return read;
        }

        private static FlashingCompletedEventArgs Run(ISoftwareUpdate job, string version, List<int> progress = null)
        {
            FlashingCompletedEventArgs completed = null;
            // Progress values are collected only when a list is passed. The completion args come
            // back null if Start returns before completion.
            job.OnProgress += (sender, e) => progress?.Add(e.Progress);
            job.OnCompleted += (sender, e) => completed = e;
            job.Start(version);
            return completed;
        }

        private string[] LogLines()
        {
            // Assert.Single fails unless exactly one log file was written.
            return File.ReadAllLines(Assert.Single(Directory.GetFiles(logDirectory)));
        }

        [Fact]
        public void ReadsProductInfo()
        {
            IConnection connection = Attach();
            ProductInfoReadCompletedEventArgs read = Read(softwareUpdate.GetProductInfoReader(connection));

            Assert.Null(read.Error);
            Assert.Same(connection, read.Connection);
            Assert.Equal("059Q0F5", read.ProductInfo.ProductCode);
            Assert.Equal(Current, read.ProductInfo.SoftwareVersion);
            // The expected order follows the AvailableVersions value.
            Assert.Equal(new[] { Current, Other }, read.ProductInfo.AvailableSoftwareVersions);
            Assert.Equal(SoftwareStatus.Normal, read.ProductInfo.Status);
        }

        [Fact]
        public void PhoneWithNoVersionOnOfferIsNotFound()
        {
            // An empty value leaves the phone with no versions on offer and no default firmware.
            // The read must still succeed but report NotFound.
            phone["AvailableVersions"] = "";
            IConnection connection = Attach();
            ProductInfoReadCompletedEventArgs read = Read(refurbish.GetProductInfoReader(connection));

            Assert.Null(read.Error);
            Assert.Empty(read.ProductInfo.AvailableSoftwareVersions);
            Assert.Equal(SoftwareStatus.NotFound, read.ProductInfo.Status);
        }

        [Fact]
        public void ConnectionWithNoPhoneGivesTheError()
        {
            // A Connection without PhoneInformation. Both the read and the update must report the
            // failure through their completion args rather than throw.
            IConnection connection = Attach(new Connection());

            Assert.NotNull(Read(softwareUpdate.GetProductInfoReader(connection)).Error);
            Assert.NotNull(Run(softwareUpdate.GetSoftwareUpdate(connection), Other).Error);
        }

        /// <summary>
        /// An IConnection that no OmsiConnectivity created. Every getter of both adaptations must
        /// give null for it.
        /// </summary>
        private sealed class OtherConnection : IConnection
        {
        }

        [Fact]
        public void ConnectionThatIsNotOmsiGetsNull()
        {
            // Called only to build the adaptations; the connection it attaches is not used.
            Attach();
            IConnection connection = new OtherConnection();

            Assert.Null(softwareUpdate.GetProductInfoReader(connection));
            Assert.Null(softwareUpdate.GetSoftwareUpdate(connection));
            Assert.Null(refurbish.GetProductInfoReader(connection));
            Assert.Null(refurbish.GetRefurbish(connection));
        }

        [Fact]
        public void UpdatesSoftware()
        {
            IConnection connection = Attach();
            List<int> progress = new List<int>();

            FlashingCompletedEventArgs completed = Run(softwareUpdate.GetSoftwareUpdate(connection), Other, progress);

            Assert.Null(completed.Error);
            Assert.Equal(100, progress.Last());
            // Progress must never go down, so the list must equal its sorted copy.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(Other, Read(softwareUpdate.GetProductInfoReader(connection)).ProductInfo.SoftwareVersion);
        }

        [Fact]
        public void UpdateToVersionNotOnOfferFailsAndKeepsTheVersion()
        {
            IConnection connection = Attach();

            // "9.9" is not on offer, so the completion error must name it and the phone must keep
            // Current.
            Assert.Contains("9.9", Run(softwareUpdate.GetSoftwareUpdate(connection), "9.9").Error.Message);
            Assert.Equal(Current, Read(softwareUpdate.GetProductInfoReader(connection)).ProductInfo.SoftwareVersion);
        }

        [Fact]
        public void RefurbishesAndWritesTheLog()
        {
            IConnection connection = Attach();
            List<int> progress = new List<int>();

            Assert.Null(Run(refurbish.GetRefurbish(connection), Other, progress).Error);

            Assert.Equal(100, progress.Last());
            Assert.Equal(Other, Read(refurbish.GetProductInfoReader(connection)).ProductInfo.SoftwareVersion);
            string[] log = LogLines();
            // The phone file's model name holds the type designator in parentheses. In the default
            // "Name: value" format, the log must show the name without it and the designator on a
            // line of its own.
            Assert.Contains("ModelName: Lumia 920", log);
            Assert.Contains("TypeDesignator: RM-820", log);
            Assert.Contains("RefurbishSucceed: True", log);
        }

        /// <summary>
        /// Each preference value maps to a file extension and an expected first line. The two XML
        /// formats differ only in their root element, an unknown value falls back to the default
        /// text format, and CSV starts with a header naming the log fields.
        /// </summary>
        [Theory]
        [InlineData("default", ".txt", "Imei: 351234567890123")]
        [InlineData("xml", ".xml", "<RefurbishLog>")]
        [InlineData("csv", ".csv", "Imei,Esn,Meid,Psn,ModelName,TypeDesignator,FirmwareVersion,RefurbishSucceed,RefurbishErrorText")]
        [InlineData("at&t xml", ".xml", "<AttRefurbishLog>")]
        [InlineData("unknown", ".txt", "Imei: 351234567890123")]
        public void WritesTheLogInTheFormatChosen(string format, string extension, string firstLine)
        {
            phone["RefurbishLogFormat"] = format;
            IConnection connection = Attach();
            Run(refurbish.GetRefurbish(connection), Other);

            string file = Assert.Single(Directory.GetFiles(logDirectory));
            Assert.Equal(extension, Path.GetExtension(file));
            Assert.Equal(firstLine, File.ReadLines(file).First());
        }

        [Fact]
        public void LogOffLeavesNoFile()
        {
            // With logging off, the log directory must not even be created.
            phone["EnableRefurbishLog"] = "false";

            IConnection connection = Attach();

            Assert.Null(Run(refurbish.GetRefurbish(connection), Other).Error);
            Assert.False(Directory.Exists(logDirectory));
        }

        [Fact]
        public void EmptyLogPathStillCompletes()
        {
            // An empty log path must not turn an otherwise finished refurbish into a failure.
            phone["DiagnosticLogPath"] = "";

            IConnection connection = Attach();

            Assert.Null(Run(refurbish.GetRefurbish(connection), Other).Error);
        }

        [Fact]
        public void RefurbishToVersionNotOnOfferIsNotFound()
        {
            IConnection connection = Attach();

            Assert.Contains("9.9", Run(refurbish.GetRefurbish(connection), "9.9").Error.Message);
            Assert.Equal(Current, Read(refurbish.GetProductInfoReader(connection)).ProductInfo.SoftwareVersion);
            // A refurbish that fails on a version not on offer must write no log.
            Assert.False(Directory.Exists(logDirectory));
        }

        [Fact]
        public void PhoneWithNoVersionListCompletesNotFound()
        {
            Connection oclConnection = Program.CreatePhone(phone);
            // A null list, unlike the empty one in PhoneWithNoVersionOnOfferIsNotFound, must still
            // end both jobs with an error naming the requested version rather than an exception
            // from Start.
            oclConnection.UpdateInformation.FirmwareVersions = null;
            IConnection connection = Attach(oclConnection);

            Assert.Contains(Other, Run(softwareUpdate.GetSoftwareUpdate(connection), Other).Error.Message);
            Assert.Contains(Other, Run(refurbish.GetRefurbish(connection), Other).Error.Message);
        }

        [Fact]
        public void ModelNameWithoutTypeDesignatorCompletesWithTheError()
        {
            // Without the parenthesised designator the refurbish must complete with a
            // FormatException. The version staying Current shows that this failure comes before
            // the phone is flashed.
            phone["ModelName"] = "Lumia 920";
            IConnection connection = Attach();

            Assert.IsType<FormatException>(Run(refurbish.GetRefurbish(connection), Other).Error);
            Assert.Equal(Current, Read(refurbish.GetProductInfoReader(connection)).ProductInfo.SoftwareVersion);
        }
    }
}
