/*
 * Builds a previous-generation .cmf measurement file in a fresh temporary folder, then reads it
 * back the way the older API does. PluginXml and MeasurementData produce the two zip entries;
 * ZipStorer packs them, FileIO.unzip unpacks them, and frmCableLoss loads the plugin XML and then
 * the data file. Finally, Daltalix10MeasurementImportUtils converts the loaded settings and traces
 * into the newer frequency range, segment and series types.
 */
using System;
using System.Data;
using System.IO;
using Daltalix.Measurement.Plugins.CableLoss;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.Legacy;
using dotNETUtils;
using Xunit;

namespace Elvadex.Tests
{
    /// <summary>A measurement file of the previous generation (.cmf), read through the older measurement API and imported.</summary>
    public class LegacyMeasurementFileTests
    {
        /// <summary>
        /// Plugin text with name, custom name, a description, a 30 MHz to 1 GHz range, and a
        /// FrequencyStep DataSet of two rows: 30–200 MHz by 0.5 and 200–1000 MHz by 1.0.
        /// </summary>
        static string PluginXml()
        {
            var steps = new DataSet();
            DataTable table = steps.Tables.Add("FrequencyStep");
            table.Columns.Add("no", typeof(int));
            foreach (string column in new[] { "start", "stop", "step" })
                table.Columns.Add(column, typeof(double));
            table.Rows.Add(1, 30.0, 200.0, 0.5);
            table.Rows.Add(2, 200.0, 1000.0, 1.0);
            var writer = new StringWriter();
            // The inline schema keeps the int and double column types when the XML is read back;
            // without it, DataSet reading would infer string columns.
            steps.WriteXml(writer, XmlWriteMode.WriteSchema);
            return "<Plugin><Name>CableLoss</Name><CustomName>Cable 1</CustomName><Description><Customer><Value>ACME</Value></Customer></Description>"
                + "<MeasurementSettings><FrequencyRange><Start unit='MHz'><Value>30</Value></Start><Stop unit='GHz'><Value>1</Value></Stop></FrequencyRange>"
                + "<FrequencyStep>" + writer + "</FrequencyStep></MeasurementSettings></Plugin>";
        }

        /// <summary>
        /// The "Traces" table indexes the data tables by id: its row points to table "dir", trace
        /// number 1 (column "1"), with x in MHz and y in dBm.
        /// </summary>
        static DataSet MeasurementData()
        {
            var data = new DataSet();
            DataTable traces = data.Tables.Add("Traces");
            traces.Columns.Add("id");
            traces.Columns.Add("no", typeof(int));
            traces.Columns.Add("default", typeof(bool));
            traces.Columns.Add("xunit");
            traces.Columns.Add("yunit");
            traces.Rows.Add("dir", 1, true, "MHz", "dBm");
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
            // Rewound so the archive reads the data from its start; the stream stays open until
            // Close, which is when ZipStorer reads it.
            dataStream.Position = 0;
            string cmf = Path.Combine(dir, "cable1.cmf");
            ZipStorer zip = ZipStorer.Create(cmf, "");
            zip.AddStream(ZipStorer.Compression.Deflate, "plugin.xml", new MemoryStream(System.Text.Encoding.UTF8.GetBytes(PluginXml())), DateTime.Now, "");
            zip.AddStream(ZipStorer.Compression.Deflate, "data.xml", dataStream, DateTime.Now, "");
            // Close writes the archive to cmf, because it was made by Create; nothing exists on
            // disk before this call.
            zip.Close();
            FileIO.unzip(cmf, dir);

            var plugin = new frmCableLoss(null);
            plugin.LoadFromXml(Path.Combine(dir, "plugin.xml"));
            plugin.SetAdditionalDataFiles(new[] { Path.Combine(dir, "data.xml") });

            Assert.Equal("CableLoss", plugin.getName());
            Assert.Equal("Cable 1", plugin.getCustomName());
            // Holds only if the schema written with the data restored the int type of the "no"
            // column.
            Assert.Equal(typeof(int), plugin.Settings.Data.Tables["Traces"].Columns["no"].DataType);
            Assert.Equal(-12.25, (double)plugin.Settings.Data.Tables["dir"].Rows[1]["1"]);

            var settings = (MeasurementSettings)plugin.Settings.MeasurementSettings;
            // The range starts as 9 kHz–6 GHz and is overwritten from the plugin settings, so Stop
            // becomes 1 GHz from the Stop element's unit 'GHz' and value 1.
            var range = new Elvadex.MeasurementLogic.Parameters.FrequencyRange("9 kHz - 6 GHz");
            Daltalix10MeasurementImportUtils.ImportFrequencyRange(settings.FrequencyRange, range);
            Assert.Equal("1 GHz", range.Stop.ValueAsString);
            // One segment per FrequencyStep row, so two segments; the second starts at the first
            // row's stop, 200 MHz.
            FrequencySegments segments = Daltalix10MeasurementImportUtils.ConvertFrequencyStepsToFrequencySegments(settings.FrequencyStep);
            Assert.Equal(2, segments.Count);
            Assert.Equal("200 MHz", segments[1].Start.ValueAsString);
            // Reads trace 1 of table "dir" through the "Traces" index; point 1 is the 1000 MHz row
            // at -12.25, in dBm taken from the yunit column.
            FrequencyLogMagnitudeSeries trace = Daltalix10MeasurementImportUtils.GetTraceData(plugin.Settings.Data, "Traces", "dir", 1, "Direct");
            Assert.Equal(-12.25m, trace.GetY(1));
            Assert.Equal(LogUnit.dBm, trace.AmplitudeUnit);
        }
    }
}
