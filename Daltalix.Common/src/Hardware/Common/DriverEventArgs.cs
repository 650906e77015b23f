using System;
using System.Xml;

namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// Measured data: a device description element with its data points.
    /// </summary>
    public class DriverEventArgs : EventArgs
    {
        public DriverEventArgs(XmlElement xml)
        {
            Xml = xml;
        }

        public XmlElement Xml { get; private set; }
    }
}
