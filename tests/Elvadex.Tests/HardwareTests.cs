using System;
using System.Xml;
using Daltalix.Measurement.Settings;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware;
using Elvadex.Hardware.Legacy;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using Xunit;
using Interfaces = Elvadex.Hardware.Comunication.Interfaces;

namespace Elvadex.Tests
{
    public class HardwareTests
    {
        [Fact]
        public void ParametersAreParsedFromTheDriversStrings()
        {
            var attenuator = new LogMagnitudeParameter("InputAttenuator", "10dB", "10dB", "75dB", "10dB", "20dB", "Auto", "Param");
            Assert.Equal("10 dB", attenuator.ValueAsString);
            Assert.Equal(new[] { "10 dB", "20 dB", "Auto", "Param" }, attenuator.PredefinedValues);
            Assert.True(attenuator.IsVisible && attenuator.EventsEnabled);
            Assert.Equal("Auto", new TimeParameter("SweepTime", "Auto", "0s", "1000s", "Auto", "10ms").ValueAsString);

            var models = new StringParameter(new[] { "N9010A", "N9020A" });
            Assert.Equal("N9010A", models.ValueAsString);
            Assert.Equal(new[] { "N9010A", "N9020A" }, models.PredefinedValues);
        }

        [Fact]
        public void ValuesOutsideTheRangeAreRefused()
        {
            Assert.Throws<ArgumentException>(() => new LogMagnitudeParameter("PowerLevel", "20dBm", "-25dBm", "13dBm"));
        }

        [Fact]
        public void RangesAreParsedAndIntersected()
        {
            var range = new FrequencyRange(null, null, "10MHz", "20GHz");
            Assert.Equal("10 MHz - 20 GHz", range.RangeString);
            range.IntersectRange(new FrequencyRange(min: "1GHz", max: "40GHz"));
            Assert.Equal("1 GHz - 20 GHz", range.RangeString);
        }

        [Fact]
        public void IdentificationAndOptionsAreParsed()
        {
            DeviceInfo info = DeviceDetector.ParseIDNString("Rohde&Schwarz,ESW26,101234,1.20");
            Assert.Equal("ESW26", info.Model);
            Assert.Equal("101234", info.SerialNo);
            Assert.Equal("1.20", info.Version);
            Assert.Equal(new[] { "B10", "K53", "B22" }, DeviceDetector.ParseOPTString("B10, K53,B22"));
        }

        [Fact]
        public void SocketAddressesOpenAtTheirAddress()
        {
            // The shared-lock key of the VISA sessions lives in the application's data folder.
            System.IO.Directory.CreateDirectory(Elvadex.Common.IO.Paths.ApplicationDataPath);
            var connection = new DeviceConnection(Interfaces.TCPIP, "analyzer:5025", null);
            Assert.Equal("TCPIP::analyzer::5025::SOCKET", connection.ConnectionString);
            Assert.True(connection.IsConnectionFor(Interfaces.TCPIP, "analyzer:5025", null));
            Assert.False(connection.IsConnectionFor(Interfaces.TCPIP, "receiver:5025", null));
            Assert.Null(new DeviceConnection(Interfaces.GPIB, "20", null).ConnectionString);
        }

        [Fact]
        public void LegacyParameterIsConvertedFromItsXmlDescription()
        {
            var document = new XmlDocument();
            document.LoadXml("<Rbw unit='MHz' type='System.Double'><Min>1Hz</Min><Max>10MHz</Max><Values customval='true'><Val>10MHz</Val><Val>ParameterFile</Val></Values><Value>1MHz</Value></Rbw>");

            IDeviceParameter parameter = Daltalix10ConversionUtils.ConvertParameter(new SettingsParameterWrapper(document.DocumentElement));
            Assert.IsType<FrequencyParameter>(parameter);
            Assert.Equal("1 MHz", parameter.ValueAsString);
            Assert.Equal(new[] { "10 MHz", "Param" }, parameter.PredefinedValues);
        }
    }
}
