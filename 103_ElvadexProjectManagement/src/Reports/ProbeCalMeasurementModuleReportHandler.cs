using Elvadex.Gui.Base.Dialogs;
using Elvadex.Gui.Dialogs;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Devices;
using Elvadex.Common.Elements.UUT;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;
using Elvadex.ProjectManagement.Logic;
using Elvadex.Hardware.Drivers.RfSwitch;

namespace Elvadex.ProjectManagement.Reports
{
#pragma warning disable 612

    public class ProbeCalMeasurementModuleReportHandler : MeasurementModuleReportHandler
    { }

#pragma warning restore 612
}
