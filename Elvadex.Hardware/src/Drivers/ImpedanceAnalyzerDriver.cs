/*
 * Impedance analyzer base that adds nothing to the list-frequency receiver contract except
 * reporting its display name as the device type name.
 */
using System;

using Daltalix.Hardware.Common;

// ReSharper disable once CheckNamespace
namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    public abstract class ImpedanceAnalyzerDriver : ListFrequencyReceiverDriver
    {
        public const string Displayname = "Impedance Analyzer";
        protected ImpedanceAnalyzerDriver()
        {
        }

        protected ImpedanceAnalyzerDriver(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
        }

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }
    }
}
