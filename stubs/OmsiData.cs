// Stand-in for the OMSI module's data (Nokia.Omsi.Data); a Connection is the simulated phone at the end of the cable.
using System.Collections.Generic;

namespace Nokia.Omsi.Data
{
    public sealed class Connection
    {
        public PhoneInformation PhoneInformation { get; set; }
        public UpdateInformation UpdateInformation { get; set; }
    }

    public sealed class PhoneId
    {
        public string ImeiNumber { get; set; }
        public string EsnNumber { get; set; }
        public string MeId { get; set; }
    }

    public sealed class PhoneInformation
    {
        public PhoneId PhoneId { get; set; }
        public string ModelName { get; set; }
        public string Psn { get; set; }
        public FirmwareVersion FirmwareVersion { get; set; }
    }

    public sealed class FirmwareVersion
    {
        public string Version { get; set; }
        public string ProductConfiguration { get; set; }
    }

    public sealed class UpdateInformation
    {
        public List<FirmwareVersion> FirmwareVersions { get; set; }
        public FirmwareVersion DefaultFirmware { get; set; }
    }

    public sealed class PhoneInformationResult
    {
        public PhoneInformation PhoneInformation { get; set; }
        public UpdateInformation UpdateInformation { get; set; }
    }
}
