/*
 * Combines several measurement modules into one report handler. The base handler is built from the
 * first module. The devices, drivers and auxiliary equipment of every later module are appended by
 * building a temporary handler for each. The results are then replaced by a single accessor from
 * the virtual CreateDataAccessor, which subclasses can override to choose the accessor type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;
using Elvadex.Common;

namespace Elvadex.ProjectManagement.Reports
{
    public partial class MergedMeasurementModuleReportHandler : MeasurementModuleReportHandler
    {
        /// <summary>
        /// Passes allowDifferentMeasurements as false.
        /// </summary>
        public MergedMeasurementModuleReportHandler(OrderDetailDir orderDetailDir, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter,
            params MeasurementModule[] modules)
            : this(orderDetailDir, resultDataGetter, false, modules)
        {
            
        }

        /// <summary>
        /// The devices and auxiliary equipment of all modules are listed; the results are the one
        /// merged accessor built by CreateDataAccessor.
        /// </summary>
        public MergedMeasurementModuleReportHandler(OrderDetailDir orderDetailDir, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter,
            bool allowDifferentMeasurements, params MeasurementModule[] modules)
            : base(orderDetailDir, modules[0])
        {
            // Needs at least one module, because modules[0] is handed to the base constructor
            // first. The loop starts at 1 so the first module's equipment is not added twice.
            for (int i = 1; i < modules.Length; i++)
            {
                MeasurementModuleReportHandler handler = new MeasurementModuleReportHandler(orderDetailDir, modules[i]);
                DeviceDrivers.AddRange(handler.DeviceDrivers);
                DevicesInfo.AddRange(handler.DevicesInfo);
                AuxiliaryEquipment.AddRange(handler.AuxiliaryEquipment);
            }

            // Replaces the accessor list the base built for modules[0], so the report gets one
            // merged accessor instead of per-module results. CreateDataAccessor is virtual and
            // called here, so an override runs before any derived constructor body.
            ResultsDataAccessors = new List<IResultsDataAccessor> { CreateDataAccessor(orderDetailDir, resultDataGetter, allowDifferentMeasurements, modules.ToList()) };
        }

        protected virtual MergedResultsDataAccessor CreateDataAccessor(OrderDetailDir orderDetailDir, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter, bool allowDifferentMeasurements, List<MeasurementModule> modules)
        {
            // Only AllowDifferentMeasurements comes from the caller; MergePositionsByOrder is
            // always set to true here.
            MergeDataPolicy mergePolicy = new MergeDataPolicy
            {
                AllowDifferentMeasurements = allowDifferentMeasurements,
                MergePositionsByOrder = true,
            };

            return new MergedResultsDataAccessor(
                orderDetailDir,
                modules.ToList(),
                resultDataGetter,
                mergePolicy);
        }
    }
}
