using System.IO;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.ProjectManagement.Reports
{
    /// <summary>
    /// The report is written into a copy of the embedded template CalReport.xlsm: the calibration
    /// sheet (order, conditions and the list of results) and the equipment sheet, after which the
    /// result sheets are added.
    /// </summary>
    public partial class CalReport
    {
        private const string CalibrationSheetName = "Calibration";
        private const string EquipmentSheetName = "Equipment";

        private readonly UncertaintyDefinitionHandler uncertaintyDefinitionHandler = new UncertaintyDefinitionHandler();

        public CalReport() : base(new XlsEditorGemBox())
        {
            using (Stream stream = GetType().Assembly.GetManifestResourceStream(GetType().Namespace + ".CalReport.xlsm"))
            {
                Editor.Load(stream, ExcelFiletype.Xlsm);
            }
        }
    }
}
