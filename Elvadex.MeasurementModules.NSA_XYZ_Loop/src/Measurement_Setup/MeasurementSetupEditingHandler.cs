/*
 * Wraps a measurement setup as an entry that can be named and listed. Both the entry name and
 * ToString return the setup's Name, so any list showing these entries displays that name. The
 * setup is fixed when the handler is built.
 */
using Elvadex.Common;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup
{
    public class MeasurementSetupEditingHandler : EntryActionHandler
    {
        #region Fields
        private readonly MeasurementSetup setup;
        #endregion

        #region Constructors
        public MeasurementSetupEditingHandler(MeasurementSetup setup)
        {
            this.setup = setup;
        }
        #endregion

        #region Properties
        public MeasurementSetup Setup
        {
            get
            {
                return setup;
            }
        }
        #endregion

        #region Methods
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
        #endregion
    }
}
