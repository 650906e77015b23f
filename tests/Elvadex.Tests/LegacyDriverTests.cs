/*
 * Checks the older-generation device drivers through the older driver API. Each driver's
 * GetDescription XML is loaded into an XmlDocument, wrapped in a DeviceDescriptionWrapper on its
 * first node, and then read or edited through Utils and the wrapper. The last three tests give the
 * driver a RecordingConnection as Comm, run InitDevice on a description, and then look for exact
 * command strings in the recorded Commands. Each test builds its own driver, document and
 * connection, so no state passes between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using Xunit;

namespace Elvadex.Tests
{
    /// <summary>The older-generation drivers describe themselves in XML, read through the older driver API.</summary>
    public class LegacyDriverTests
    {
        /// <summary>
        /// Each row gives a driver type (built through its parameterless constructor), the expected
        /// value of its "Type" parameter, and one parameter whose value is read back as text with
        /// its unit, such as "100cm" or "0.1MHz".
        /// </summary>
        [Theory]
        [InlineData(typeof(Daltalix.Hardware.Drivers.Mast.FrankoniaMastFC06p.FrankoniaMastFC06p), "Mast", "LowerHeight", "100cm")]
        [InlineData(typeof(Daltalix.Hardware.Drivers.Receiver.FieldFox_Network_Analyzer_Keysight.FieldFox_Network_Analyzer_Keysight), "NetworkAnalyzer", "Rbw", "0.0001MHz")]
        [InlineData(typeof(Daltalix.Hardware.Drivers.Receiver.PNA_N5244.PNA_N5244), "NetworkAnalyzer", "Model", "N5244B")]
        [InlineData(typeof(Daltalix.Hardware.Drivers.Transmitter.Keysight_33600A.Keysight_33600A), "Transmitter", "Model", "33622A")]
        [InlineData(typeof(Daltalix.Hardware.Drivers.Receiver.EMI_Receiver_Series_SF.EMI_Receiver_Series_SF), "Receiver", "Model", "ESI 26")]
        [InlineData(typeof(Daltalix.Hardware.Drivers.Receiver.ESW_Receiver_Series_SF.ESW_Receiver_Series_SF), "Receiver", "Model", "ESW-8")]
        [InlineData(typeof(Daltalix.Hardware.Drivers.ESA_Series.ESA_E_Series_HP), "Receiver", "Span", "0.1MHz")]
        [InlineData(typeof(Daltalix.Hardware.Drivers.Receiver.FieldFox_Spectrum_Analyzer_Keysight.FieldFox_Spectrum_Analyzer_Keysight), "SpectrumAnalyzer", "Span", "0.05MHz")]
        public void DescriptionIsReadThroughTheWrapper(Type driverType, string type, string parameter, string value)
        {
            var driver = (DeviceDriver)Activator.CreateInstance(driverType);
            var document = new XmlDocument();
            document.LoadXml(driver.GetDescription());
            // FirstChild is cast to XmlElement, so the description text must begin with its root
            // element; a leading XML declaration or comment node would make the cast throw.
            var description = new DeviceDescriptionWrapper((XmlElement)document.FirstChild);

            Assert.Equal(type, description.GetParameter("Type").Value);
            Assert.Equal(value, Utils.ReadParameterValue(description, parameter));
            // A name the description lacks reads as the marker "!N/A!" instead of throwing, and
            // the edit test below relies on the same marker.
            Assert.Equal("!N/A!", Utils.ReadParameterValue(description, "Nope"));
        }

        [Fact]
        public void DescriptionIsEditedThroughTheWrapper()
        {
            var document = new XmlDocument();
            document.LoadXml(new Daltalix.Hardware.Drivers.Transmitter.Keysight_33600A.Keysight_33600A().GetDescription());
            var description = new DeviceDescriptionWrapper((XmlElement)document.FirstChild);

            // SetFrequencyRange writes the bounds into the existing "FrequencyRange" parameter,
            // which is then read back through its Max.
            Utils.SetFrequencyRange(description, "1Hz", "80MHz");
            Assert.Equal("80MHz", description.GetParameter("FrequencyRange").Max);
            // RemoveParameter reports true when it removed something, and afterwards the name
            // reads as missing ("!N/A!").
            Assert.True(description.RemoveParameter("Delay"));
            Assert.Equal("!N/A!", Utils.ReadParameterValue(description, "Delay"));
        }
    
        /// <summary>An instrument connection that answers the identification and logs every command.</summary>
        class RecordingConnection : ICommunication
        {
            /// <summary>
            /// Every Write appends its command here in order, and ReadString decides its reply from
            /// the last entry.
            /// </summary>
            public readonly List<string> Commands = new List<string>();
            public ResourcesPool SearchForResources(string filter) { return null; }
            public bool OpenConnection(string address, string type) { return true; }
            public bool OpenConnection(DeviceResource resource) { return true; }
            public object getSession() { return null; }
            public bool CloseConnection() { return true; }
            public string Write(string command) { Commands.Add(command); return command; }
            /// <summary>
            /// Returns a zero-filled array of the requested length, so binary reads never fail but
            /// carry no data.
            /// </summary>
            public byte[] Read(int length) { return new byte[length]; }
            public int ReadInt() { return 0; }
            /// <summary>
            /// Answers the N5244B identification only right after "*IDN?" and "0.1" after any other
            /// command; Last() throws on an empty list, so a Write must come before the first read.
            /// </summary>
            public string ReadString() { return Commands.Last() == "*IDN?" ? "Keysight,N5244B,123,1.0" : "0.1"; }
            public string ReadString(bool ignoreTimeout) { return ReadString(); }
            public int ReadSTB() { return 0; }
            public void EnableSRQ() { }
            public void EnableSRQ(int sre, int ese) { }
            public void SetSRQTimeout(int sec) { }
            public void WaitForSRQ() { }
            public void SetSTBFilter(int val) { }
            public int GetSTBFilter() { return 0; }
            public bool TerminationCharacterEnabled { get; set; }
            public int Timeout { get; set; }
            public byte TerminationCharacter { get; set; }
        }

        /// <summary>
        /// Builds a list-valued parameter whose entries are the given values plus "ParameterFile",
        /// and selects "ParameterFile" as its Value; for example, "0.1s","0.2s" becomes the list
        /// 0.1s, 0.2s, ParameterFile.
        /// </summary>
        static void AddList(DeviceDescriptionWrapper command, XmlDocument document, string name, string unit, params string[] values)
        {
            var parameter = new SettingsParameterWrapper(name, 0f, typeof(double), document, unit);
            foreach (string value in values.Concat(new[] { "ParameterFile" }))
                parameter.AddValueToList(value);
            parameter.Value = "ParameterFile";
            command.AddParameter(parameter.WrappedXmlElement);
        }

        [Fact]
        public void NetworkAnalyzerSetsTheDwellTimeOfEverySegment()
        {
            var driver = new Daltalix.Hardware.Drivers.Receiver.PNA_N5244.PNA_N5244();
            var document = new XmlDocument();
            document.LoadXml(driver.GetDescription());
            var description = new DeviceDescriptionWrapper((XmlElement)document.FirstChild);
            var connection = new RecordingConnection();
            driver.Comm = connection;
            // The identification is queried on the recording connection, which answers "*IDN?"
            // with the N5244B string, and the result is passed to the driver's pre-initialisation
            // together with the description.
            driver.PreInit1Exposed(description, driver.QueryIDNExposed(connection));

            var command = new DeviceDescriptionWrapper();
            // Every editable parameter is copied except DwellTime, so the list-valued DwellTime
            // added next is the only one in the command.
            foreach (SettingsParameterWrapper parameter in description.EditableParameters.Where(p => p.Name != "DwellTime"))
                command.AddParameter(parameter.WrappedXmlElement);
            // The two-entry lists describe two segments: 100–200 MHz and 200–300 MHz, with steps
            // of 10 and 20 MHz and dwell times of 0.1 s and 0.2 s.
            AddList(command, document, "DwellTime", "s", "0.1s", "0.2s");
            AddList(command, document, "Start", "MHz", "100MHz", "200MHz");
            AddList(command, document, "Stop", "MHz", "200MHz", "300MHz");
            AddList(command, document, "FrequencyStep", "MHz", "10MHz", "20MHz");
            driver.InitDevice(new DeviceDescriptionWrapper(command.WrappedElement));

            // Expects one dwell command per segment, numbered from 1, with the unit dropped from
            // the value: "0.1s" becomes SEGM1 0.1 and "0.2s" becomes SEGM2 0.2.
            Assert.Contains("SENS:SEGM1:SWE:DWEL 0.1", connection.Commands);
            Assert.Contains("SENS:SEGM2:SWE:DWEL 0.2", connection.Commands);
        }

        /// <summary>The bridge's connection waits for completion of a command that ends in *OPC.</summary>
        [Fact]
        public void WriteSafeAsksForCompletionInTheSameCommand()
        {
            var driver = new Daltalix.Hardware.Drivers.Receiver.FieldFox_Spectrum_Analyzer_Keysight.FieldFox_Spectrum_Analyzer_Keysight();
            var document = new XmlDocument();
            document.LoadXml(driver.GetDescription());
            var connection = new RecordingConnection();
            driver.Comm = connection;
            driver.InitDevice(new DeviceDescriptionWrapper((XmlElement)document.FirstChild));

            // Contains compares whole strings, so the command and *OPC must go out in one Write
            // joined by ';', not as two separate writes.
            Assert.Contains(":INIT:CONT OFF;*OPC", connection.Commands);
        }

        /// <summary>The receiver parses its level reply as text, so it asks for the trace data in ASCII.</summary>
        [Fact]
        public void ReceiverAsksForTheTraceAsText()
        {
            var driver = new Daltalix.Hardware.Drivers.Receiver.EMI_Receiver_Series_SF.EMI_Receiver_Series_SF();
            var document = new XmlDocument();
            document.LoadXml(driver.GetDescription());
            var connection = new RecordingConnection();
            driver.Comm = connection;
            driver.InitDevice(new DeviceDescriptionWrapper((XmlElement)document.FirstChild));

            // The same whole-string match: the ASCII data format and *OPC must be sent together in
            // one command.
            Assert.Contains(":FORM:DATA ASC;*OPC", connection.Commands);
        }
    }
}
