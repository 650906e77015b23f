/*
 * Base class giving each derived handler its own new UncertaintyDefinitionHandler and an optional
 * DevicesCombination, both kept in protected fields.
 */
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;

namespace Elvadex.MeasurementModules
{
    public abstract class DataHandlerAdapter 
    {        
        protected UncertaintyDefinitionHandler UncertaintyDefinitionHandler;
        protected DevicesCombination Instruments;

        /// <summary>
        /// Chains with null, so Instruments stays null while the uncertainty handler is still
        /// created.
        /// </summary>
        protected DataHandlerAdapter():this(null)
        {
        }

        protected DataHandlerAdapter(DevicesCombination instruments)
        {
            UncertaintyDefinitionHandler = new UncertaintyDefinitionHandler();
            Instruments = instruments;
        }
    }
}
