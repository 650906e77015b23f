using System;
using System.Data;
using System.IO;
using Daltalix.Measurement.Plugins.CableLoss;
using Daltalix.Measurement.Settings;
using dotNETUtils;
using Xunit;

namespace Elvadex.Tests
{
    /// <summary>A measurement file of the previous generation (.cmf), read through the older measurement API.</summary>
    public class LegacyMeasurementFileTests
    {
        const string PluginXml = "<Plugin><Name>CableLoss</Name><CustomName>Cable 1</CustomName><Description><Customer><Value>ACME</Value></Customer></Description>"
            + "<MeasurementSettings><FrequencyRange><Start unit='MHz'><Value>30</Value></Start><Stop unit='GHz'><Value>1</Value></Stop></FrequencyRange></MeasurementSettings></Plugin>";

        static DataSet MeasurementData()
        {
            var data = new DataSet();
            DataTable traces = data.Tables.Add("Traces");
            traces.Columns.Add("id");
            traces.Columns.Add("no", typeof(int));
            traces.Columns.Add("default", typeof(bool));
            traces.Rows.Add("dir", 1, true);
            DataTable direct = data.Tables.Add("dir");
            direct.Columns.Add("x", typeof(double));
            direct.Columns.Add("1", typeof(double));
            direct.Rows.Add(30.0, -10.5);
            direct.Rows.Add(1000.0, -12.25);
            return data;
        }

        [Fact]
        public void CmfIsReadThroughThePlugin()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elvadex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var dataStream = new MemoryStream();
            MeasurementData().WriteXml(dataStream, XmlWriteMode.WriteSchema);
            dataStream.Position = 0;
            string cmf = Path.Combine(dir, "cable1.cmf");
            ZipStorer zip = ZipStorer.Create(cmf, "");
            zip.AddStream(ZipStorer.Compression.Deflate, "plugin.xml", new MemoryStream(System.Text.Encoding.UTF8.GetBytes(PluginXml)), DateTime.Now, "");
            zip.AddStream(ZipStorer.Compression.Deflate, "data.xml", dataStream, DateTime.Now, "");
            zip.Close();
            FileIO.unzip(cmf, dir);

            var plugin = new frmCableLoss(null);
            plugin.LoadFromXml(Path.Combine(dir, "plugin.xml"));
            plugin.SetAdditionalDataFiles(new[] { Path.Combine(dir, "data.xml") });

            Assert.Equal("CableLoss", plugin.getName());
            Assert.Equal("Cable 1", plugin.getCustomName());
            Assert.Equal(typeof(int), plugin.Settings.Data.Tables["Traces"].Columns["no"].DataType);
            Assert.Equal(-12.25, (double)plugin.Settings.Data.Tables["dir"].Rows[1]["1"]);
            var range = new FrequencyRangeWrapper(((MeasurementSettings)plugin.Settings.MeasurementSettings).FrequencyRange);
            Assert.Equal("30 MHz - 1 GHz", range.Start + " " + range.StartUnit + " - " + range.Stop + " " + range.StopUnit);
        }
    }
}
