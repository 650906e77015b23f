/*
 * Builds the antenna-pattern report sheet. The constructor gathers distinct frequency labels from
 * every non-reference position that has an active trace. Writing has the module export its pattern
 * images into a folder named after the sheet. It then fills three rows: frequencies, E-Plane image
 * paths and H-Plane image paths. The export method is called by name at run time, so the module's
 * runtime type must provide it.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;

namespace Elvadex.ProjectManagement.Reports
{
    public class AntennaPatternResultsDataAccessor : ResultsDataAccessor
    {
        private readonly MeasurementModule _module;
        private readonly HashSet<string> _frequencySet;

        /// <summary>
        /// The frequencies are the x values of the positions' result series, each listed once.
        /// </summary>
        public AntennaPatternResultsDataAccessor(OrderDetailDir orderDetailDir, MeasurementModule module)
            : base(orderDetailDir, module, positionData => (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultData : null)
        {
            _module = module;
            _frequencySet = new HashSet<string>();
            foreach (MeasurementPositionData<XYDataSeries> positionData in module.MeasurementData.PositionsData)
            {
                // Reference positions are skipped here, although the getter passed to the base
                // above still accepts them.
                XYDataSeries series = (!positionData.IsReference && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultData : null;
                if (series == null)
                    continue;
                foreach (decimal x in series.XValues)
                {
                    // A label joins value and unit, e.g. 2.4 with unit GHz gives "2.4 GHz"; the
                    // same label from several positions is stored once.
                    _frequencySet.Add(x + " " + series.XUnitDisplay);
                }
            }
        }

        public override PositionInSheet WriteMeasurementData(IXlsEditor reportEditor, object sheet)
        {
            int row = 1;
            string sheetName = reportEditor.GetSheetName(sheet);
            // Images go in a subfolder of the order directory named after the sheet, with a
            // trailing separator appended.
            string imagesDirectory = Path.Combine(OrderDetailDir.Path, sheetName) + Path.DirectorySeparatorChar;
            if (!Directory.Exists(imagesDirectory))
            {
                Directory.CreateDirectory(imagesDirectory);
            }

            string primaryPlaneStr = "H-Plane";
            string secondaryPlaneStr = "E-Plane";

            var imageParameters = new object[] {imagesDirectory, ".emf", ImageFormat.Emf};
            // Invokes ExportAllPatternImages(directory, ".emf", Emf) by name; the cast throws
            // unless it returns a Dictionary<string, List<string>> keyed by plane.
            var images = (Dictionary<string, List<string>>) _module.GetType().
                InvokeMember("ExportAllPatternImages", System.Reflection.BindingFlags.InvokeMethod, null, _module, imageParameters);

            // The indexer throws if the export result lacks either plane key.
            List<string> primaryPlaneImageFiles = images[primaryPlaneStr];
            List<string> secondaryPlaneImageFiles = images[secondaryPlaneStr];

            var frequencies = new List<string>(_frequencySet);
            reportEditor.SetCellValue(sheet, 1, row, "Frequency");
            // Row 1 holds the label in column 1 and one frequency per column from column 2, in the
            // set's enumeration order.
            for(var j = 0; j < _frequencySet.Count; j++)
            {
                reportEditor.SetCellValue(sheet, j + 2, row, frequencies[j]);
            }
            ++row;

            reportEditor.SetCellValue(sheet, 1, row, secondaryPlaneStr);
            for (var j = 0; j < secondaryPlaneImageFiles.Count; j++)
            {
                // Cells hold paths relative to the order directory, e.g. sheet Pattern and
                // exported file .../Pattern/a.emf give Pattern combined with a.emf.
                string imagesPath = Path.Combine(sheetName, Path.GetFileName(secondaryPlaneImageFiles[j]));
                reportEditor.SetCellValue(sheet, j + 2, row, imagesPath);
            }
            ++row;

            reportEditor.SetCellValue(sheet, 1, row, primaryPlaneStr);
            for (var j = 0; j < primaryPlaneImageFiles.Count; j++)
            {
                string imagesPath = Path.Combine(sheetName, Path.GetFileName(primaryPlaneImageFiles[j]));
                reportEditor.SetCellValue(sheet, j + 2, row, imagesPath);
            }
            return null;
        }
    }
}
