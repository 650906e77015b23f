/*
 * Wraps a MeasurementSetup as an entry for the shared entry-handling base. The entry's name, and
 * so its ToString, comes from the setup's Name, and editing the entry does nothing.
 */
using Elvadex.Common;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    public class MeasurementSetupEditingHandler : EntryActionHandler
    {
        private readonly MeasurementSetup setup;

        public MeasurementSetup Setup
        {
            get
            {
                return setup;
            }
        }

        public MeasurementSetupEditingHandler(MeasurementSetup setup)
            : base()
        {
            this.setup = setup;
        }

        public override void EditEntry()
        {
        }

        public override string GetEntryName()
        {
            // Throws NullReferenceException if the handler was built with a null setup.
            return Setup.Name;
        }

        public override string ToString()
        {
            return GetEntryName();
        }
    }
}
