/*
 * Holds cable-loss scan settings: a serialized list of device-under-test kinds and lock rules.
 * SetLock extends the base lock to the protective attenuator factor and to the device list.
 */
using System;
using System.Runtime.Serialization;

using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementModules.CableLoss
{
    [Serializable]
    [DataContract]
    public class MeasurementSettings : FrequencyScanMeasurementSettings
    {
        /// <summary>
        /// DataContractSerializer does not run field initializers, so a deserialized object gets
        /// its list from the stored data rather than from these defaults.
        /// </summary>
        [DataMember]
        private DeviceUnderTestList _devicesUnderTest =
            new DeviceUnderTestList
            {
                new Cable("Attenuation"),
                new Attenuator("Attenuation"),
                new Amplifier("Gain"),
                new Coupler("Attenuation"),
                new CurrentProbe("Transfer Impedance"),
                new BCIProbe("Insertion Loss"),
                new LISN_Isolation("Isolation"),
                new LISN_VDF("VDF"),
                new LISN_Impedance("Impedance"),
                new Other("Attenuation")
            };

        /// <summary>
        /// The list can be edited through this property but never replaced.
        /// </summary>
        public DeviceUnderTestList DevicesUnderTest
        {
            get
            {
                return _devicesUnderTest;
            }
        }

        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            // The attenuator factor is unlocked only when forced. For example, SetLock(false,
            // false) leaves its lock unchanged, while SetLock(true, false) still locks it.
            if (!enabled && force)
            {
                SetLock(ProtectiveAttenuatorFactor, false);
            }

            else if (enabled)
            {
                SetLock(ProtectiveAttenuatorFactor, true);
            }

            // The device list follows enabled regardless of force.
            DevicesUnderTest.IsLocked = enabled;
        }
    } // end class MeasurementSettings
} // end namespace Elvadex.MeasurementModules.CableLoss
