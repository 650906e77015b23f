/*
 * Writes measurement results, factor data and limits into spreadsheet sheets through an
 * IXlsEditor, as a base for concrete report classes. The constructor that takes a module gathers
 * its measurement data, instruments and frequency unit, and for frequency scan settings also a
 * frequency table; WriteFrequencies and WriteFactor then take frequencies from that table in place
 * of each series' own. Most writers use one layout: row 1 holds headers, column 1 holds
 * frequencies, and position values go into columns found by matching the position id in a header
 * row from column 2 on. Subclasses get sheets through GetSheet and then call these writers.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;

namespace Elvadex.MeasurementModules.Report
{
    public abstract class XlsReportAdapter
    {
        /// <summary>
        /// Stays null unless the module's settings are frequency scan settings, and always null
        /// after the editor-only constructor.
        /// </summary>
        protected MeasurementLogic.Parameters.FrequencySegments _frequencySegments = null;
        protected FrequencyUnit _frequencyUnit;
        
        /// <summary>
        /// Every sheet read and write goes through this editor; the module constructor supplies a
        /// GemBox-based one.
        /// </summary>
        protected IXlsEditor Editor = null;

        /// <summary>
        /// The module reported on, its measurement data and its instruments; set by the constructor
        /// taking the module.
        /// </summary>
        protected MeasurementModule MeasurementModule;
        protected MeasurementData<XYDataSeries> _measurementData;
        protected DevicesCombination _devicesCombination;

        /// <summary>
        /// Sets only the editor, so module, data and instruments stay unset and WriteFrequencies
        /// falls back to each series' own X values.
        /// </summary>
        protected XlsReportAdapter(IXlsEditor editor)
        {
            Editor = editor;
        }

        /// <summary>
        /// A report on the module, written with a new editor. Frequencies are given in the module's
        /// frequency unit; the frequency segments are the module's frequency table (segments clipped
        /// to the frequency range), when its settings are frequency scan settings.
        /// </summary>
        protected XlsReportAdapter(MeasurementModule module) : this(new XlsEditorGemBox())
        {
            MeasurementModule = module;
            _measurementData = module.MeasurementData;
            _devicesCombination = module.Instruments;
            _frequencyUnit = module.UiState.FrequencyUnit;
            var settings = module.MeasurementSettings as MeasurementLogic.Settings.FrequencyScanMeasurementSettings;
            if (settings != null)
            {
                _frequencySegments = settings.GetFrequencyTable(_devicesCombination);
            }
        }

        /// <summary>
        /// Throws ArgumentException instead of returning null, so callers can use the returned
        /// sheet without checking it.
        /// </summary>
        protected object GetSheet(String name)
        {
            var sheet = Editor.GetSheet(name);
            if (sheet == null)
            {
                throw new ArgumentException("Sheet with name " + name + " doesn't exists");
            }
            return sheet;
        }
        
        /// <summary>
        /// Each non-reference position gets its results written as Y values from row 2 into the
        /// column whose row-1 header matches its id. Nothing is written at all when the reference
        /// position has no active trace, and positions whose getter returns null or that have no
        /// matching column are skipped.
        /// </summary>
        protected void WriteResultsDataToColumns(object sheet, MeasurementData<XYDataSeries> measurementData, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultsGetterFunc)
        {
            bool firstHasBeenWritten = false;
            foreach (var mpd in measurementData.PositionsData)
            {
                if (!mpd.IsReference)
                {
                    if (measurementData.ReferencePosition.ActiveTrace != null)
                    {
                        XYDataSeries results = resultsGetterFunc(mpd);
                        if (results != null)
                        {
                            // Only the first non-null result set writes the frequency column,
                            // converted to the global unit, and later positions are written beside
                            // it unchanged.
                            if (!firstHasBeenWritten)
                            {
                                XlsUtils.WriteXData(results.ConvertToGlobalFrequencyUnit(), true, sheet, 1, 1, Editor);
                                firstHasBeenWritten = true;
                            }

                            // -1 means no header in row 1 matches the id.
                            int posCol = XlsUtils.FindColumn(sheet, 1, 2, mpd.Id, Editor);
                            if (posCol != -1)
                            {
                                XlsUtils.WriteYData(results, null, false, false, sheet, 2, posCol, Editor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The getter supplies factor data per position id, and srow is the header row searched for
        /// id-prefixed columns. Values start on the row after it, while the frequency column is
        /// still written from row 1, column 1.
        /// </summary>
        protected void WritePositionsFactorData(object sheet, string newSheetName, MeasurementData<XYDataSeries> measurementData, Func<string, FrequencyLogMagnitudeSeries> factorDataSeriesForPosIdGetter, int srow,  IXlsEditor editor)
        {
            if (!string.IsNullOrEmpty(newSheetName))
            {
                editor.SetSheetName(sheet, newSheetName);
            }

            List<decimal> allMeasurementFrequency = null;
            foreach (var mpd in measurementData.PositionsData)
            {
                FrequencyLogMagnitudeSeries series = null;
                // An exception from the getter is treated like a null series, so that position is
                // skipped and the others are still written.
                try
                {
                    series = factorDataSeriesForPosIdGetter(mpd.Id);
                }
                catch
                {
                   // continue
                }

                if (series != null)
                {
                    series = series.ConvertToGlobalFrequencyUnit();
                    if(allMeasurementFrequency == null) 
                    {
                        // Written once from the first position with a series. The returned list is
                        // passed to every WriteYData call, so each position's values line up with
                        // these frequencies.
                        allMeasurementFrequency = WriteFrequencies(series, true, sheet, 1, 1, editor);
                    }
                    foreach (int posCol in XlsUtils.FindColumnsStartingWith(sheet, srow, 2, mpd.Id, editor))
                    {
                        XlsUtils.WriteYData(series, null, false, false, sheet, srow + 1, posCol, editor, null, allMeasurementFrequency);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the factor type's text as the new sheet name.
        /// </summary>
        protected void WriteFactorDataToPositionColumns(object sheet, FactorData factorData, MeasurementData<XYDataSeries> measurementData, IXlsEditor editor)
        {
            WriteFactorDataToPositionColumns(sheet, factorData.FactorType.ToText(), factorData, measurementData, editor);
        }

        /// <summary>
        /// Writes the same default series into every active, non-reference position that has
        /// traces. If there is no default series, the sheet is renamed but left otherwise
        /// unwritten.
        /// </summary>
        protected void WriteFactorDataToPositionColumns(object sheet, string newSheetName, FactorData factorData, MeasurementData<XYDataSeries> measurementData, IXlsEditor editor)
        {
            if (!string.IsNullOrEmpty(newSheetName))
            {
                editor.SetSheetName(sheet, newSheetName);
            }

            FrequencyLogMagnitudeSeries data = factorData.GetDefaultSeries();
            if (data == null)
            {
                return;
            }
            data = data.ConvertToGlobalFrequencyUnit();
            List<decimal> allMeasurementFrequency = null;

            foreach (var md in measurementData.PositionsData)
            {
                if (md.IsReference)
                {
                    continue;
                }
                // This runs for the first non-reference position even when it is inactive or has
                // no traces. The frequency column can therefore appear without any value columns.
                if (allMeasurementFrequency == null)
                {
                    allMeasurementFrequency = WriteFrequencies(data, true, sheet, 1, 1, editor);
                }
                if (md.Active && md.TraceCount != 0)
                {
                    foreach (int posCol in XlsUtils.FindColumnsStartingWith(sheet, 1, 2, md.Id, editor))
                    {
                        XlsUtils.WriteYData(data, null, false, false, sheet, 2, posCol, editor, null, allMeasurementFrequency);
                    }
                }
            }
        }

        /// <summary>
        /// The frequency table takes priority over the series' X values and is requested in the
        /// series' unit. For example, an X label "Frequency" with unit display "MHz" gives the
        /// header "Frequency [MHz]", and a null header is passed when header is false. Callers use
        /// the returned list to align Y values.
        /// </summary>
        protected List<decimal> WriteFrequencies(FrequencyLogMagnitudeSeries series, bool header, object sheet, int row, int col, IXlsEditor editor, string numberFormat = null)
        {
            List<decimal> frequencies;
            if (_frequencySegments != null)
            {
                frequencies = _frequencySegments.GetFrequencies(series.FrequencyUnit);
            }
            else
            {
                frequencies = series.XValues;
            }
            string headerText = header ? series.XLabel + " [" + series.XUnitDisplay + "]" : null;
            XlsUtils.WriteValues(frequencies, headerText, sheet, row, col, editor, numberFormat);
            return frequencies;
        }

        /// <summary>
        /// Empty factor data deletes the sheet instead of leaving it blank. Otherwise writing
        /// starts at row 2, column 1.
        /// </summary>
        protected void WriteFactor(object sheet, FactorData data)
        {
            if (!data.IsEmpty())
            {
                // Taken from the default series, so the frequency table is asked for in the same
                // unit as the data. A null table is passed on when there are no segments.
                var frequencyUnit = data.GetDefaultSeries().FrequencyUnit;
                // Without segments, Write takes the series' own frequencies in the global unit.
                XlsReportUtils.Write(data, true, sheet, 2, 1, Editor, _frequencySegments?.GetFrequencies(frequencyUnit)); 
            }
            else
            {
                Editor.DeleteSheet(sheet);
            }
        }
        /// <summary>
        /// Looks up the "V direct" sheet before anything else, so a missing sheet throws even when
        /// there is no reference trace. The reference trace's series fills the frequency column and
        /// every matching column of active positions with traces. Every such column therefore holds
        /// the same values.
        /// </summary>
        protected void WriteVdirectDataToPosColumns(MeasurementData<XYDataSeries> measurementData)
        {
            object sheet = GetSheet("V direct");
            var refTrace = measurementData.ReferencePosition.ActiveTrace;
            if (refTrace == null)
            {
                return;
            }

            foreach (var md in measurementData.PositionsData)
            {
                if (md.IsReference)
                {
                    // The frequency column has a fixed place in column 1, so where the reference
                    // sits in PositionsData does not change the output.
                    XlsUtils.WriteXData(refTrace.DataSeries.ConvertToGlobalFrequencyUnit(), true, sheet, 1, 1, Editor);
                }
                else if(md.Active && md.TraceCount != 0)
                {
                    int posCol = XlsUtils.FindColumn(sheet, 1, 2, md.Id, Editor);
                    if (posCol != -1)
                    {
                        XlsUtils.WriteYData(refTrace.DataSeries, null, false, false, sheet, 2, posCol, Editor);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the X values of xyDataSeries in column 1, with limit values interpolated at each
        /// X beside them. Min and Max series go to columns 2 and 3; otherwise the first series in
        /// the collection goes to column 2. An empty limit or an empty series writes nothing.
        /// </summary>
        protected void WriteLimits(object sheet, FactorData limit, XYDataSeries xyDataSeries, bool writeHeader = true)
        {
            if (limit.IsEmpty())
            {
                return;
            }
            if (xyDataSeries.Count == 0)
            {
                return;
            }
            xyDataSeries.ConvertToGlobalFrequencyUnit();
            var minLimit = (FrequencyLogMagnitudeSeries)limit.GetSeries("Min");
            var maxLimit = (FrequencyLogMagnitudeSeries)limit.GetSeries("Max");
            if (minLimit != null && maxLimit != null)
            {
                // The frequency unit is set on the Copy results, not on the series held by limit,
                // and it is matched to the data's X unit before interpolating at those X values.
                minLimit = minLimit.Copy(false);
                maxLimit = maxLimit.Copy(false);
                minLimit.FrequencyUnit = xyDataSeries.GetXUnitAsFrequencyUnit();
                maxLimit.FrequencyUnit = xyDataSeries.GetXUnitAsFrequencyUnit();
                XlsUtils.WriteXData(xyDataSeries, writeHeader, sheet, writeHeader ? 1 : 2, 1, Editor);
                if (writeHeader)
                {
                    Editor.SetCellValue(sheet, 1, 2, minLimit.Name + " [" + minLimit.YUnitDisplay + "]");
                    Editor.SetCellValue(sheet, 1, 3, maxLimit.Name + " [" + maxLimit.YUnitDisplay + "]");
                }
                Editor.SetColumnNumberFormat(sheet, 2, XlsUtils.YValueNumberFormatExcel);
                Editor.SetColumnNumberFormat(sheet, 3, XlsUtils.YValueNumberFormatExcel);
                // Point i goes in row i + 2, under the header row, so three points fill rows 2 to
                // 4.
                for (int i = 0; i < xyDataSeries.Count; i++)
                {
                    decimal x = xyDataSeries.GetX(i);
                    Editor.SetCellValue(sheet, i + 2, 2, minLimit.GetYInterpolated(x));
                    Editor.SetCellValue(sheet, i + 2, 3, maxLimit.GetYInterpolated(x));
                }
                return;
            }

            // Reached when either Min or Max is missing; this branch throws if the first series
            // slot is null.
            var limitToUse = limit.DataSeriesCollection[0];
            if (limitToUse == null)
            {
                throw new ArgumentException("Limit series doesn't exist.");
            }
            limitToUse = limitToUse.Copy(false);
            limitToUse.FrequencyUnit = xyDataSeries.GetXUnitAsFrequencyUnit();
            XlsUtils.WriteXData(xyDataSeries, writeHeader, sheet, writeHeader ? 1 : 2, 1, Editor);
            if (writeHeader)
            {
                Editor.SetCellValue(sheet, 1, 2, limitToUse.Name + " [" + limitToUse.YUnitDisplay + "]");
            }
            Editor.SetColumnNumberFormat(sheet, 2, XlsUtils.YValueNumberFormatExcel);
            for (int i = 0; i < xyDataSeries.Count; i++)
            {
                decimal x = xyDataSeries.GetX(i);
                Editor.SetCellValue(sheet, i + 2, 2, limitToUse.GetYInterpolated(x));
            }
        }
    }
}
