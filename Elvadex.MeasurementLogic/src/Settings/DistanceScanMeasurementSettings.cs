/*
 * Holds settings for a measurement that scans over distance as well as frequency: a distance range
 * and a list of distance segments. GetDistanceSegments trims the stored segments to the range,
 * dropping those outside it and shortening those that cross its ends. The range is also reported
 * as a critical parameter, and the segment list is locked together with the base settings except
 * in advanced mode.
 */
namespace Elvadex.MeasurementLogic.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Elvadex.Hardware.Drivers.Parameter;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.MeasurementLogic.Parameters;
    using DistanceRange = Elvadex.MeasurementLogic.Parameters.DistanceRange;

    [DataContract]
    [Serializable()]
    public class DistanceScanMeasurementSettings : FrequencyScanMeasurementSettings
    {
        /// <summary>
        /// The scan runs over 0 to 40 cm in the six steps of a Daltalix 10 Site VSWR measurement:
        /// 0, 2, 10, 18, 30 and 40 cm.
        /// </summary>
        public DistanceScanMeasurementSettings()
        {
            ScanDistance = new DistanceRange(new Elvadex.Common.Data.DistanceMagnitude("0cm"), new Elvadex.Common.Data.DistanceMagnitude("40cm"));
            // Adjacent segments share their end points, and the third value works as the step
            // within a segment, so 2cm to 18cm in 8cm steps gives 2, 10 and 18cm.
            ScanDistanceSegments = new DistanceSegments
            {
                new DistanceSegment(1, new Elvadex.Common.Data.DistanceMagnitude("0cm"), new Elvadex.Common.Data.DistanceMagnitude("2cm"), new Elvadex.Common.Data.DistanceMagnitude("2cm")),
                new DistanceSegment(2, new Elvadex.Common.Data.DistanceMagnitude("2cm"), new Elvadex.Common.Data.DistanceMagnitude("18cm"), new Elvadex.Common.Data.DistanceMagnitude("8cm")),
                new DistanceSegment(3, new Elvadex.Common.Data.DistanceMagnitude("18cm"), new Elvadex.Common.Data.DistanceMagnitude("30cm"), new Elvadex.Common.Data.DistanceMagnitude("12cm")),
                new DistanceSegment(4, new Elvadex.Common.Data.DistanceMagnitude("30cm"), new Elvadex.Common.Data.DistanceMagnitude("40cm"), new Elvadex.Common.Data.DistanceMagnitude("10cm"))
            };
        }

        protected override Dictionary<string, IDeviceParameterRange> CriticalMeasurementParameters
        {
            get
            {
                Dictionary<string, IDeviceParameterRange> parameters = base.CriticalMeasurementParameters;
                // The range is added under the key "DistanceRange" to whatever the base property
                // builds; Dictionary.Add throws if that key is already present.
                parameters.Add("DistanceRange", this.ScanDistance);
                return parameters;
            }
        }

        [DataMember]
        public DistanceRange ScanDistance { get; set; }

        [DataMember]
        public DistanceSegments ScanDistanceSegments { get; set; }

        public DistanceSegments GetDistanceSegments()
        {
            // Removals act on this new collection, so ScanDistanceSegments itself keeps all its
            // entries.
            DistanceSegments inRangeSegments = new DistanceSegments(this.ScanDistanceSegments);
            decimal? scanDistanceStart = this.ScanDistance.Start.Magnitude.ValueInDefaultUnit;
            decimal? scanDistanceStop = this.ScanDistance.Stop.Magnitude.ValueInDefaultUnit;
            List<DistanceSegment> outOfRangeSegments = new List<DistanceSegment>();

            foreach (DistanceSegment segment in inRangeSegments)
            {
                // A segment that touches the range only at an end point counts as outside. With a
                // range of 5cm to 25cm, segments 1 (0-2) and 4 (30-40) are dropped, segment 2 is
                // clipped to start at 5cm and segment 3 to stop at 25cm. If a range bound has no
                // value, the lifted comparisons are false and nothing is dropped or clipped.
                if (segment.Start.Magnitude.ValueInDefaultUnit >= scanDistanceStop
                    || segment.Stop.Magnitude.ValueInDefaultUnit <= scanDistanceStart)
                {
                    outOfRangeSegments.Add(segment);
                    continue;
                }

                if (segment.Start.Magnitude.ValueInDefaultUnit < scanDistanceStart)
                {
                    segment.Start.Magnitude.ValueAsString = this.ScanDistance.Start.Magnitude.ValueAsString;
                }

                if (segment.Stop.Magnitude.ValueInDefaultUnit > scanDistanceStop)
                {
                    segment.Stop.Magnitude.ValueAsString = this.ScanDistance.Stop.Magnitude.ValueAsString;
                }
            }

            // Removal waits until the loop ends so the collection is not changed while it is being
            // enumerated.
            foreach (DistanceSegment outOfRangeSegment in outOfRangeSegments)
            {
                inRangeSegments.Remove(outOfRangeSegment);
            }

            return inRangeSegments;
        }

        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);
            // In advanced mode the segments stay editable whatever the caller asks for, while the
            // base settings still get the requested lock.
            if (this.IsAdvancedMode)
            {
                enabled = false;
            }

            this.ScanDistanceSegments.IsLocked = enabled;
        }
    }
}
