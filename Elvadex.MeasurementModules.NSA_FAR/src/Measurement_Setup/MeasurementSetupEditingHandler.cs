/*
 * Wraps one MeasurementSetup as an editable entry. Its displayed name comes from GetEntryName and
 * ToString, and both read the setup's Name at call time, so renaming the setup changes the entry
 * text.
 */
using Elvadex.Common;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup
{
    public class MeasurementSetupEditingHandler : EntryActionHandler
    {
        private readonly MeasurementSetup m_setup;

        public MeasurementSetupEditingHandler(MeasurementSetup setup)
        {
            m_setup = setup;
        }

        public MeasurementSetup Setup
        {
            get { return m_setup; }
        }

        public override void EditEntry()
        {
        }

        public override string GetEntryName()
        {
            return m_setup.Name;
        }

        public override string ToString()
        {
            return GetEntryName();
        }
    }
}
