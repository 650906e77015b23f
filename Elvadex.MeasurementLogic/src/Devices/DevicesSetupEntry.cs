using Elvadex.Hardware.Drivers;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Devices
{
    /// <summary>
    /// One role, tied to an instrument by a saved "manufacturer model" text and its position among
    /// the connected drivers.
    /// </summary>
    [DataContract]
    public class DevicesSetupEntry
    {
        #region Class member variables


        [DataMember]
        private string _name;


        [DataMember]
        private string _device;


        [DataMember]
        private int _deviceIndex;


        #endregion Class member variables


        #region Constructor


        /// <summary>
        /// The instrument text is built the same way as in SetDevice and IsDevice, so the checks
        /// compare like with like.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DevicesSetupEntry(String name, String deviceManufacturer, String deviceModel, int deviceIndex)
        {
            this._name = name;
            this._device = CreateDevice(deviceManufacturer, deviceModel);
            this._deviceIndex = deviceIndex;
        }


        #endregion Constructor


        #region Properties


        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _name;
            }
        }


        public string Device
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _device;
            }
        }


        public int DeviceIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _deviceIndex;
            }
        }


        #endregion Properties


        #region SetDevice


        /// <summary>
        /// Sets the device name, built from the driver's manufacturer and model, and the device index.
        /// </summary>
        /// <param name="deviceDriverInfo">Driver info holding manufacturer and model.</param>
        /// <param name="index">Device index.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDevice(DeviceDriverInfo deviceDriverInfo, int index)
        {

            this._device = CreateDevice(deviceDriverInfo.Manufacturer, deviceDriverInfo.Models.ValueAsString);
            this._deviceIndex = index;
        }


        #endregion SetDevice


        #region IsDevice


        /// <summary>
        /// Returns true if the device name matches the driver's manufacturer and model and the device index matches.
        /// </summary>
        /// <param name="deviceDriverInfo">Driver info holding manufacturer and model.</param>
        /// <param name="index">Device index.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDevice(DeviceDriverInfo deviceDriverInfo, int index)
        {
            // Needs both the same instrument text and the same position, so an identical
            // instrument at another position does not match.
            return this._device == CreateDevice(deviceDriverInfo.Manufacturer, deviceDriverInfo.Models.ValueAsString) && this._deviceIndex == index;
        }


        /// <summary>
        /// Returns true if the device name matches the driver's manufacturer and model.
        /// </summary>
        /// <param name="deviceDriverInfo">Driver info holding manufacturer and model.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDevice(DeviceDriverInfo deviceDriverInfo)
        {
            // Ignores position, so any connected instrument of the same maker and model matches.
            return this._device == CreateDevice(deviceDriverInfo.Manufacturer, deviceDriverInfo.Models.ValueAsString);
        }


        #endregion IsDevice


        #region Helper Functions


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CreateDevice(string manufacturer, string model)
        {
            // A null manufacturer or model becomes empty text, so "Acme " and " X1" still form a
            // name, and a space inside the manufacturer can make two different pairs give the same
            // text.
            return manufacturer + " " + model;
        }


        #endregion Helper Functions


        #region Invalidate


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Invalidate()
        {
            // With no instrument text the entry matches no driver in either IsDevice until
            // SetDevice sets it again. The position is kept.
            this._device = null;
        }


        #endregion Invalidate
    }
}
