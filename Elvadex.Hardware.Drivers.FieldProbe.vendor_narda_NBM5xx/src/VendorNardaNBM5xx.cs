/*
 * Abstract base for the NBM5xx field-probe drivers. It ties the driver to the generic
 * FieldProbeDriver type for both its reported device type and its parameter set. It also supplies
 * a factory that builds the catalogue of probe specifications this driver family can use.
 */
using System;
using System.Collections.Generic;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx
{
    public abstract class VendorNardaNBM5xx : Elvadex.Hardware.Drivers.FieldProbeDriver
    {
        
        /// <summary>
        /// Reports the generic FieldProbeDriver type rather than this vendor class.
        /// </summary>
        public override Type DeviceType => typeof(Elvadex.Hardware.Drivers.FieldProbeDriver);


        public VendorNardaNBM5xx()
        {
            // The parameter set is created for the generic FieldProbeDriver type, not for the
            // concrete subclass.
            _deviceParameters = new DeviceParameters(typeof(Elvadex.Hardware.Drivers.FieldProbeDriver));
        }

        public SensorsList CreateSensorsList()

        {
            // Each call builds sixteen new specification objects, so callers never share probe
            // instances between lists. The order here is the order handed to SensorsList.
            return new SensorsList(new List<FieldProbeSpecification>
            {
                   new EF0391(),
                   
                   new HF0191(),
                   
                   new HF3061(),
                   
                   new EF0392(),
                   
                   new EF0691(),
                   
                   new EF0692(),
                   
                   new EF1891(),
           
                   new EF4091(),
                   
                   new EF5091(),
                   
                   new EF6092(),
              
                   new EF9091(),
                   
                   new EF5092(),
                   
                   new EA5091(),
                   
                   new EB5091(),
                   
                   new EC5091(),
                   
                   new ED5091()
            });
        }
    }

}
