/*
 * Exposes descriptive text, a model data series and result, uncertainty, limit and merged counts
 * for one results set. It also writes the measurement data into a report sheet through an
 * IXlsEditor, returning a position in that sheet.
 */
using System;
using Elvadex.MeasurementModules.Report;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.ProjectManagement.Data;
using Elvadex.Common.IO;

namespace Elvadex.ProjectManagement.Reports {
    public interface IResultsDataAccessor {

        string Description { get; }

        string Method { get; }

        string Site { get;}

        Elvadex.Common.Data.XYDataSeries ModelSeries { get; }

        string ResultName { get; }

        int ResultsCount { get; }

        int UncertaintiesCount { get; }

        int LimitsCount { get; }

        int MergedCount { get; }

        Elvadex.MeasurementModules.Report.PositionInSheet WriteMeasurementData(IXlsEditor reportEditor, Object sheet);
    }
}
