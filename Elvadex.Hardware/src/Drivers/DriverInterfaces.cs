/*
 * Declares the contracts that hardware drivers implement and the callback shapes they use. Every
 * driver exposes a type name, connect, disconnect and connection-state calls, and its settings as
 * a DeviceParameters object. Signal generators add frequency, power level, init, start and stop
 * calls on top of that base. Settings travel as IDeviceParameter objects, which carry a value as
 * text along with allowed values, range text, UI flags and change listeners. Delegates carry
 * angle, height and distance readings, and an exception when a movement finishes.
 */
using System;
using System.Reflection.Emit;

namespace Elvadex.Hardware.Drivers    {
    public delegate void RotationDataHandler(Elvadex.Common.Data.AngleMagnitude angleReached);
    public delegate void HeightDataHandler(Elvadex.Common.Data.DistanceMagnitude heightReached);
    public enum ProbeSensorType { Integrated, ExternalSenzor }
    public delegate void DistanceDataHandler(Elvadex.Common.Data.DistanceMagnitude distanceReached);

  	public interface IDeviceDriver
    { 
		string DeviceTypeName { get; }

		void Connect();

		void Disconnect();

		bool IsConnected();

		Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameters DeviceParameters { get; }
	}

      public interface IPowerDriver 
		{ 		
			/// <summary>
			/// Results come back as lists, so a driver can return more than one frequency series
			/// per call.
			/// </summary>
			System.Collections.Generic.List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries> GetPowerSeries();     		
			System.Collections.Generic.List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries> GetGainSeries(); 
		}

        public interface ISingleFrequencySignalGeneratorDriver : IDeviceDriver  {

            void SetFrequency(Elvadex.Common.Data.FrequencyMagnitude magnitude);

            void Init();

            void Start();

            void SetPowerLevel(Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter power);

            /// <summary>
            /// Takes the delay as a device parameter, like the power, rather than as a plain
            /// number.
            /// </summary>
            void SetPowerLevel(Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter power, Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter delay);

            void Stop();
        }
 /// <summary>
 /// Takes only an exception, so a movement-finished callback gets no position or other result data.
 /// </summary>
 public delegate void MovementFinishedDataHandler(Exception ex);
}

namespace Elvadex.Hardware.Legacy
{
    public interface IDaltalix10SingleFrequencyDriverWrapper {

        /// <summary>
        /// Receives the whole parameter collection in one call rather than one parameter at a time.
        /// </summary>
        void SetParameterValues(System.Collections.Generic.ICollection<Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter> parameters); 
    }
}

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    public delegate void DeviceParameterValueChanged(IDeviceParameter parameter);
    public interface IDeviceParameter
    {
        string Id { get; }
        string DeviceType { get; set; }

        string DevicesSetupPositionName { get; set; }

        string Name { get; }

        int DeviceTypeIndex { get; set; }

        System.Type ParameterType { get; }

        bool IsNullValueAllowed { get; set; }
        bool IgnoreAtInitParameterChangedCheck { get; set; }

        /// <summary>
        /// In StringParameter, setting this replaces the stored value and clears any special value.
        /// </summary>
        string ValueAsString { get; set; }

        string ValueInDefaultUnitsAsString { get; }

        string[] PredefinedValues { get; set; }

        string RangeString { get; set; }

        bool CanHaveCustomValue { get; set; }
        bool IsVisible { get; set; }
        bool IsLocked { get; set; }
        bool IsReadonly { get; set; }

        bool HasValueChangeListeners { get; }
        void NotifyValueChangeListeners();

        /// <summary>
        /// With the default of false, a copy is made without the value-change handlers unless they
        /// are asked for.
        /// </summary>
        IDeviceParameter GetCopy(bool includeHandlers = false);

        /// <summary>
        /// In StringParameter this copies the other parameter's predefined values and moves the
        /// current value onto the first of them when it is not in the list.
        /// </summary>
        void SynchronizeRange(IDeviceParameter param);
        void IntersectRange(IDeviceParameter param);

        void AddValueChangedListener(DeviceParameterValueChanged listener);

        bool EventsEnabled { get; set; }
    }
}

namespace Elvadex.Hardware.Visa {
    public interface IStbHandler
    { 
         /// <summary>
         /// Receives the stb value as an int together with the connection it belongs to.
         /// </summary>
         void Process(int stb, DeviceConnection conn);
    }
}
