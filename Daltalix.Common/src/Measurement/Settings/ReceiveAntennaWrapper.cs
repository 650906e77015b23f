using System;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// The receive antenna's height scan: the parameters MastMovement (UP, DOWN or BOTH), Min and
    /// Max (heights with their unit).
    /// </summary>
    public class ReceiveAntennaWrapper : SettingsGroupWrapper
    {
        public enum MAST_MOVEMENT
        {
            UP,
            DOWN,
            BOTH
        }

        public ReceiveAntennaWrapper(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// A movement that is not UP or DOWN is a scan in both directions.
        /// </summary>
        public MAST_MOVEMENT MastMovementType
        {
            get
            {
                MAST_MOVEMENT movement;
                return Enum.TryParse(GetText("MastMovement"), true, out movement) ? movement : MAST_MOVEMENT.BOTH;
            }
        }

        public string MinString
        {
            get { return GetValueString("Min"); }
        }

        public string MaxString
        {
            get { return GetValueString("Max"); }
        }
    }
}
