/*
 * Builds a square table that converts one of each listed field strength unit into every other
 * unit, writes it to a spreadsheet and opens it for manual inspection. Row i is the source unit
 * and column j the target.
 */
using Elvadex.Common.IO;

using GemBox.Spreadsheet;

using System.Diagnostics;
using System.IO;

namespace Elvadex.Common.Data
{
    public class FieldStrengthConversionsTest
    {
        public static void Run()
        {
            string[]FieldStrengthUnits = {"mA/m","A/m","kA/m","mV/m","V/m","kV/m", "nT", "uT", "mT", "T", 
                           "mW/cm2", "W/m2", 
                           "mG", "G"};

            ExcelFile file = XlsEditorGemBox.CreateFile();
            
            ExcelWorksheet metricsTab = file.Worksheets.Add("Test");
            
            
            for (int i = 0; i < FieldStrengthUnits.Length; i++)
            {
                // Parsed from text such as "1mA/m", so each row starts from one unit of its own
                // kind.
                FieldStrengthMagnitude v = new FieldStrengthMagnitude("1" + FieldStrengthUnits[i]);
                for (int j = 0; j < FieldStrengthUnits.Length; j++)
                {
                    metricsTab.Cells[i, j].Value = v.GetValueInUnit(FieldStrengthUnits[j]);
                }
            }

            string fileName = Path.GetTempFileName();
            // The extension is changed to xls so that Process.Start hands the file to whatever
            // program the shell associates with that type.
            fileName = Path.ChangeExtension(fileName, "xls");
            file.SaveXls(fileName);

            Process.Start(fileName);
        }
    }
}
