using System;
using System.Linq;
using System.Xml;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Xunit;

namespace Elvadex.Tests
{
    /// <summary>The older-generation drivers describe themselves in XML, read through the older driver API.</summary>
    public class LegacyDriverTests
    {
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
            var description = new DeviceDescriptionWrapper((XmlElement)document.FirstChild);

            Assert.Equal(type, description.GetParameter("Type").Value);
            Assert.Equal(value, Utils.ReadParameterValue(description, parameter));
            Assert.Equal("!N/A!", Utils.ReadParameterValue(description, "Nope"));
        }

        [Fact]
        public void DescriptionIsEditedThroughTheWrapper()
        {
            var document = new XmlDocument();
            document.LoadXml(new Daltalix.Hardware.Drivers.Transmitter.Keysight_33600A.Keysight_33600A().GetDescription());
            var description = new DeviceDescriptionWrapper((XmlElement)document.FirstChild);

            Utils.SetFrequencyRange(description, "1Hz", "80MHz");
            Assert.Equal("80MHz", description.GetParameter("FrequencyRange").Max);
            Assert.True(description.RemoveParameter("Delay"));
            Assert.Equal("!N/A!", Utils.ReadParameterValue(description, "Delay"));
        }
    }
}
