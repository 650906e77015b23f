/*
 * Wraps a MeasurementSetup as an EntryActionHandler entry named after the setup. ToString returns
 * the same name, so anything that displays the handler shows the setup's Name.
 */
using Elvadex.Common;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup
{
    public class MeasurementSetupEditingHandler : EntryActionHandler
    {
        private readonly MeasurementSetup setup;

        public MeasurementSetupEditingHandler(MeasurementSetup setup) 
        {
            this.setup = setup;
        }

        public MeasurementSetup Setup => setup;

        public override void EditEntry()
        {
        }
        

        public override string GetEntryName()
        {
            return setup.Name;
        }

        public override string ToString()
        {
            return GetEntryName();
        }
    }
}
