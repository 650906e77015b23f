/*
 * Checks hardware-side parsing and conversion through xUnit facts. These cover device parameters
 * built from driver strings, value ranges and their intersection, identification replies, and VISA
 * connection strings. They also cover legacy XML descriptions turned into parameters and
 * list-frequency commands. Each fact builds its own objects. Several facts rely on the
 * ValueAsString setter replacing any special value and notifying the parameter's listeners.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Daltalix.Measurement.Settings;
using Elvadex.Common.Data;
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
            // Text with a unit such as "10dB" is expected back with a space, as "10 dB", while
            // word presets such as "Auto" and "Param" stay as written.
            var attenuator = new LogMagnitudeParameter("InputAttenuator", "10dB", "10dB", "75dB", "10dB", "20dB", "Auto", "Param");
            Assert.Equal("10 dB", attenuator.ValueAsString);
            Assert.Equal(new[] { "10 dB", "20 dB", "Auto", "Param" }, attenuator.PredefinedValues);
            Assert.True(attenuator.IsVisible && attenuator.EventsEnabled);
            // A word value such as "Auto" is expected to be reported as is, not parsed as a time.
            Assert.Equal("Auto", new TimeParameter("SweepTime", "Auto", "0s", "1000s", "Auto", "10ms").ValueAsString);

            // With no separate value given, the first option is expected to become the value.
            var models = new StringParameter(new[] { "N9010A", "N9020A" });
            Assert.Equal("N9010A", models.ValueAsString);
            Assert.Equal(new[] { "N9010A", "N9020A" }, models.PredefinedValues);

            // A value assigned after a special value replaces it.
            var mean = new DoubleParameter("Mean", 0) { SpecialValue = "Param" };
            // The DoubleParameter setter parses "2" into a new magnitude and sets SpecialValue to
            // null, so the getter no longer returns "Param".
            mean.ValueAsString = "2";
            Assert.Equal("2", mean.ValueAsString);
            // An enum parameter is held to the same rule: the name "TCPIP" replaces the special
            // value.
            var connection = new EnumParameter<Interfaces>(Interfaces.GPIB) { SpecialValue = "Param" };
            connection.ValueAsString = "TCPIP";
            Assert.Equal("TCPIP", connection.ValueAsString);

            // A new value reaches the parameter's listeners.
            int heard = 0;
            var flag = new BooleanParameter("Preamplifier", true);
            // Each listener counts one change. The flag goes from true to false, and mean's
            // listener is added after the earlier "2", so only "3" counts, which gives heard = 2.
            flag.AddValueChangedListener(parameter => heard++);
            flag.ValueAsString = "False";
            mean.AddValueChangedListener(parameter => heard++);
            mean.ValueAsString = "3";
            Assert.Equal(2, heard);
        }

        [Fact]
        public void ValuesOutsideTheRangeAreRefused()
        {
            // A value of 20 dBm lies outside -25 to 13 dBm, so construction is expected to throw
            // instead of accepting it.
            Assert.Throws<ArgumentException>(() => new LogMagnitudeParameter("PowerLevel", "20dBm", "-25dBm", "13dBm"));
        }

        [Fact]
        public void RangesAreParsedAndIntersected()
        {
            var range = new FrequencyRange(null, null, "10MHz", "20GHz");
            Assert.Equal("10 MHz - 20 GHz", range.RangeString);
            // Intersecting keeps the larger minimum and the smaller maximum: max(10 MHz, 1 GHz) =
            // 1 GHz and min(20 GHz, 40 GHz) = 20 GHz.
            range.IntersectRange(new FrequencyRange(min: "1GHz", max: "40GHz"));
            Assert.Equal("1 GHz - 20 GHz", range.RangeString);

            // An analyzer without S-parameters clears the choice; the next one offers them again.
            var sParameter = new SParameter("S11", "S11", "S21");
            // Synchronizing with an empty option list and then with S11 and S21 is expected to
            // leave S21 selected, not the starting S11.
            sParameter.SynchronizeRange(new StringParameter(new string[0]));
            sParameter.SynchronizeRange(new StringParameter(new[] { "S11", "S21" }));
            Assert.Equal("S21", sParameter.ValueAsString);
        }

        [Fact]
        public void IdentificationAndOptionsAreParsed()
        {
            // The reply is comma-separated in the *IDN? order: manufacturer, model, serial number,
            // firmware version.
            DeviceInfo info = DeviceDetector.ParseIDNString("Rohde&Schwarz,ESW26,101234,1.20");
            Assert.Equal("ESW26", info.Model);
            Assert.Equal("101234", info.SerialNo);
            Assert.Equal("1.20", info.Version);
            // Spaces after commas are trimmed, so " K53" comes back as "K53".
            Assert.Equal(new[] { "B10", "K53", "B22" }, DeviceDetector.ParseOPTString("B10, K53,B22"));
            // A driver whose model is not chosen yet ranks as unused.
            Assert.Equal(0, DeviceDriverPool.GetDeviceUsageRank("Rohde&Schwarz", null, 1.1f));
        }

        [Fact]
        public void SocketAddressesOpenAtTheirAddress()
        {
            // The shared-lock key of the VISA sessions lives in the application's data folder.
            System.IO.Directory.CreateDirectory(Elvadex.Common.IO.Paths.ApplicationDataPath);
            // A "host:port" address on TCPIP becomes a VISA socket resource string.
            var connection = new DeviceConnection(Interfaces.TCPIP, "analyzer:5025", null);
            Assert.Equal("TCPIP::analyzer::5025::SOCKET", connection.ConnectionString);
            Assert.True(connection.IsConnectionFor(Interfaces.TCPIP, "analyzer:5025", null));
            // Matching compares the address, so another host on the same port does not count as
            // the same connection.
            Assert.False(connection.IsConnectionFor(Interfaces.TCPIP, "receiver:5025", null));
            // A GPIB address is expected to give no connection string.
            Assert.Null(new DeviceConnection(Interfaces.GPIB, "20", null).ConnectionString);
        }

        [Fact]
        public void LegacyParameterIsConvertedFromItsXmlDescription()
        {
            var document = new XmlDocument();
            // The customval list holds a frequency and the word ParameterFile, which the converted
            // parameter is expected to list as "Param".
            document.LoadXml("<Rbw unit='MHz' type='System.Double'><Min>1Hz</Min><Max>10MHz</Max><Values customval='true'><Val>10MHz</Val><Val>ParameterFile</Val></Values><Value>1MHz</Value></Rbw>");

            IDeviceParameter parameter = Daltalix10ConversionUtils.ConvertParameter(new SettingsParameterWrapper(document.DocumentElement));
            Assert.IsType<FrequencyParameter>(parameter);
            Assert.Equal("1 MHz", parameter.ValueAsString);
            Assert.Equal(new[] { "10 MHz", "Param" }, parameter.PredefinedValues);
        }

        [Fact]
        public void DriverInfoWithoutADriverKeepsItsSettings()
        {
            // As loaded from a measurement file, before any driver is mounted.
            var info = new DeviceDriverInfo(null) { Manufacturer = "Rohde&Schwarz" };
            // Setting segments works with a null driver, and ToString is expected to give the
            // manufacturer followed by a single space.
            info.FrequencySegments = new List<FrequencySegment> { new FrequencySegment(0, new FrequencyMagnitude(100), new FrequencyMagnitude(200), new FrequencyMagnitude(10)) };
            Assert.Single(info.FrequencySegments);
            Assert.Equal("Rohde&Schwarz ", info.ToString());
        }

        [Fact]
        public void LegacyListFrequencyCommandHasAValueForEverySegment()
        {
            var document = new XmlDocument();
            // The description's own Rbw value is 1MHz.
            document.LoadXml("<Devicedescription><Parameters><Rbw unit='MHz' type='System.Double'><Value>1MHz</Value></Rbw></Parameters></Devicedescription>");
            var segments = new List<FrequencySegment>();
            foreach (string rbw in new[] { "1MHz", "3MHz", null })
            {
                // Segment n spans 100n + 100 to 100n + 200, so the three segments cover 100-200,
                // 200-300 and 300-400, each with a step of 10.
                var segment = new FrequencySegment((uint)segments.Count, new FrequencyMagnitude(100 * segments.Count + 100), new FrequencyMagnitude(100 * segments.Count + 200), new FrequencyMagnitude(10));
                segment.Parameters = new List<IDeviceParameter>();
                if (rbw != null)
                    segment.Parameters.Add(new FrequencyParameter("Rbw", rbw) { DeviceType = nameof(HardwareTests) });
                segments.Add(segment);
            }

            // The last segment has no Rbw of its own.
            var command = Daltalix10CommandFactory.CreateListFrequencyCommand(segments, new DeviceDescriptionWrapper(document.DocumentElement), typeof(HardwareTests));
            // Three segments give four values: the third repeats the second segment's 3MHz, and
            // ParameterFile follows at the end.
            Assert.Equal(new[] { "1MHz", "3MHz", "3MHz", "ParameterFile" }, command.GetParameter("Rbw").Values);
        }
    }
}
