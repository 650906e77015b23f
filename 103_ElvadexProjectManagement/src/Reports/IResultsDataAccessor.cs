using System;
using Elvadex.MeasurementModules.Common;
using Elvadex.MeasurementModules.Report;
using Elvadex.MeasurementModules.Report.Actions;
using Elvadex.MeasurementModules.Report.Files;
using Elvadex.MeasurementModules.Report.Page;
using Elvadex.Common;
using Elvadex.ProjectManagement.Nodes;
using Elvadex.Common.Data;
using dotUtils.Args;
using LegionPrintLib;
using Legion.Data;
using Elvadex.Common.Gui;
using Elvadex.ProjectManagement.Data.Merged;
using Elvadex.ProjectManagement.Persistence;
using Elvadex.ProjectManagement.Data;
using Elvadex.Common.IO;
using Unit = Elvadex.Common.Data.Unit;
using ResultPoint = Elvadex.ProjectManagement.Data.ResultPoint;
using Elvadex.ProjectManagement.Data.Node;

namespace Elvadex.ProjectManagement.Reports {
    /// <summary>
    /// Source of one measurement result for spreadsheet reports.
    /// </summary>
    public interface IResultsDataAccessor {

        string Description { get; }

        string Method { get; }

        string Site { get;}

        Elvadex.Common.Data.XYDataSeries ModelSeries { get; }

        string ResultName { get; }

        /// <summary>
        /// The counts give how many results, uncertainties, limits and merged entries this result
        /// has.
        /// </summary>
        int ResultsCount { get; }

        int UncertaintiesCount { get; }

        int LimitsCount { get; }

        int MergedCount { get; }

        /// <summary>
        /// Writes the measurement data into the given sheet through reportEditor and returns a
        /// sheet position.
        /// </summary>
        Elvadex.MeasurementModules.Report.PositionInSheet WriteMeasurementData(IXlsEditor reportEditor, Object sheet);
    }
}
