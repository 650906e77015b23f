/*
 * Describes a selectable coil setup: a name, plus a description and a coil factor wrapped as named
 * parameters, with a fixed set of presets. ToString returns the name, so a list of configurations
 * shows each one by its name.
 */
namespace Elvadex.MeasurementLogic.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Elvadex.Hardware.Drivers.Parameter.Base;

    [DataContract]
    [Serializable()]
    public class HelmholtzCoilConfig
    {
        public HelmholtzCoilConfig(string name, string description, double coilFactor)
        {
            this.Name = name;
            this.Description = new StringParameter("Description", description);
            this.CoilFactor = new DoubleParameter("Coil Factor", coilFactor);
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public StringParameter Description { get; set; }

        /// <summary>
        /// Only the constructor sets the factor.
        /// </summary>
        [DataMember]
        public DoubleParameter CoilFactor { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }

        public static List<HelmholtzCoilConfig> Configurations
        {
            get
            {
                // A new list of new objects is built on every read, so changes to a returned entry
                // do not reach later reads. The Custom entry has a factor of 1.0 and an empty
                // description.
                return new List<HelmholtzCoilConfig>
                {
                    new HelmholtzCoilConfig("LE0372", "1 Wdg DC - 1MHz", 3.37935),
                    new HelmholtzCoilConfig("LE0219", "10 Wdg DC - 100kHz", 33.48397),
                    new HelmholtzCoilConfig("LE0220", "150 Wdg DC - 10kHz", 466.904372),
                    new HelmholtzCoilConfig("Custom", "", 1.0)
                };
            }
        }
    }
}
