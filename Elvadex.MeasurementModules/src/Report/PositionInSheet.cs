namespace Elvadex.MeasurementModules.Report
{
    /// <summary>
    /// A cell of a report sheet, as the writers of XlsReportUtils return it: the row and the column
    /// written last (both start at 1).
    /// </summary>
    public class PositionInSheet
    {
        public PositionInSheet(int row, int col)
        {
            Row = row;
            Col = col;
        }

        public int Row { get; set; }

        public int Col { get; set; }
    }
}
