/*
 * Generic start/stop pair whose Start and Stop properties are serialized by data contract. It
 * stores the two values without checking their order.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [DataContract]
    [Serializable]
    public class RangeParameter<T>
    {
        private T _start;

        private T _stop;

        /// <summary>
        /// Leaves both Start and Stop at default(T).
        /// </summary>
        public RangeParameter()
        {
        }

        public RangeParameter(T start, T stop)
        {
            Start = start;
            Stop = stop;
        }

        /// <summary>
        /// Начальное значение параметра диапазона
        /// </summary>
        [DataMember]
        public T Start { get => _start; set => _start = value; }

        /// <summary>
        /// Конечное значение параметра диапазона
        /// </summary>
        [DataMember]
        public T Stop { get => _stop; set => _stop = value; }

        /// <summary>
        /// Reports the declared type argument, not the runtime type of the stored values.
        /// </summary>
        public Type ParameterType => typeof(T);
    }
}
