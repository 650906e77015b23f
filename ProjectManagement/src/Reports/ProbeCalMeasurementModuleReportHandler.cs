using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;

namespace Elvadex.ProjectManagement.Reports
{
#pragma warning disable 612

    public class ProbeCalMeasurementModuleReportHandler : MeasurementModuleReportHandler
    {
        /// <summary>
        /// One handler for all probe calibration measurements: the first module's handler, followed
        /// by the results, devices and auxiliary equipment of the others, in the given order.
        /// </summary>
        public ProbeCalMeasurementModuleReportHandler(OrderDetailDir orderDetailDir, params MeasurementModule[] modules)
            : base(orderDetailDir, modules[0])
        {
            for (int i = 1; i < modules.Length; i++)
            {
                MeasurementModuleReportHandler handler = new MeasurementModuleReportHandler(orderDetailDir, modules[i]);
                ResultsDataAccessors.AddRange(handler.ResultsDataAccessors);
                DeviceDrivers.AddRange(handler.DeviceDrivers);
                DevicesInfo.AddRange(handler.DevicesInfo);
                AuxiliaryEquipment.AddRange(handler.AuxiliaryEquipment);
            }
        }
    }

#pragma warning restore 612
}
