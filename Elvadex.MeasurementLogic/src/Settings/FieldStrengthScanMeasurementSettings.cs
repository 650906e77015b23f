/*
 * Holds the settings for a field strength scan: one overall field strength range plus a list of
 * segments, each carrying its own device parameters. GetUpdatedFieldStrengthSegments rebuilds a
 * copy of the segments so that each segment shows exactly the device parameters currently set to
 * the Measured special value. GetFieldStrengthTable builds on that copy, clips it to the overall
 * range and appends the remaining visible parameters. SetLock keeps the range and segment lock
 * flags in step with the base settings lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using FieldStrengthRange = Elvadex.MeasurementLogic.Parameters.FieldStrengthRange;

namespace Elvadex.MeasurementLogic.Settings
{
    [Serializable, DataContract]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public class FieldStrengthScanMeasurementSettings : MeasurementSettings
    {
        /// <summary>
        /// Enabling always locks the range and the segments, but disabling unlocks them only when
        /// force is true; a plain unlock leaves both locked.
        /// </summary>
        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            if (enabled)
            {
                FieldStrengthRange.IsLocked = true;
                _fieldStrengthSegments.IsLocked = true;
            }
            else if (force)
            {
                FieldStrengthRange.IsLocked = false;
                _fieldStrengthSegments.IsLocked = false;
            }
        }

        /// <summary>
        /// A new dictionary is built on every read, so changing the returned instance does not
        /// change the settings.
        /// </summary>
        protected override Dictionary<string, IDeviceParameterRange> CriticalMeasurementParameters =>
            new Dictionary<string, IDeviceParameterRange>
            {
                {"FieldStrengthRange", _fieldStrengthRange}
            };

        [DataMember]
        private FieldStrengthRange _fieldStrengthRange;

        public virtual FieldStrengthRange FieldStrengthRange
        {
            get => _fieldStrengthRange;
            private set => _fieldStrengthRange = value;
        }

        [DataMember]
        private FieldStrengthSegments _fieldStrengthSegments;

        public virtual FieldStrengthSegments FieldStrengthSegments
        {
            get => _fieldStrengthSegments;
            set => _fieldStrengthSegments = value;
        }

        /// <summary>
        /// Returns a fresh cloned list, leaving the stored segments untouched; an empty list is
        /// returned when no segments are stored.
        /// </summary>
        public FieldStrengthSegments GetUpdatedFieldStrengthSegments(
            DevicesCombination instruments,
            DevicesSetup devicesSetup = null)
        {
            var result = new FieldStrengthSegments();
            if (FieldStrengthSegments == null)
            {
                return result;
            }

            // Without an instruments combination the settings' own DeviceParameters are used, and
            // device setup position names are not assigned.
            var parameters = instruments == null ? DeviceParameters : GetDeviceParameters(instruments);
            var addedCopyOfParameters = new Dictionary<string, IDeviceParameter>();
            IDeviceParameter curParameter;

            foreach (var deviceParameters in parameters)
            {
                foreach (var parameter in deviceParameters.Value)
                {
                    // The copy is made before the filter below, so only the copies that pass the
                    // filter are kept.
                    curParameter = (IDeviceParameter) parameter.GetCopy(false);
                    curParameter.DeviceTypeIndex
                        = DevicesCombination.GetDeviceTypeIndex(deviceParameters.Key);

                    if (instruments != null && devicesSetup != null)
                    {
                        curParameter.DevicesSetupPositionName = devicesSetup.GetEntryNameForDeviceIndex(
                            instruments.GetDeviceIndex(deviceParameters.Key));
                    }

                    // Only visible parameters whose value string equals Measured are collected,
                    // keyed by Id; Dictionary.Add throws if two devices supply the same Id.
                    if (!parameter.IsVisible || parameter.ValueAsString != SpecialValuesEnum.Measured.ToString())
                    {
                        continue;
                    }

                    // The copy carries no value, because the value is produced by the measurement.
                    curParameter.ValueAsString = null;
                    addedCopyOfParameters.Add(curParameter.Id, curParameter);
                }
            }

            foreach (var iSegment in FieldStrengthSegments)
            {
                var segment = ObjectUtils.Clone(iSegment);
                result.Add(segment);
                if (segment.Parameters == null)
                {
                    segment.Parameters = new List<IDeviceParameter>();
                }

                var segmentParameterDictionary = segment.GetParameterIdsDictionary();

                // Every stored parameter is hidden first, so parameters that are no longer
                // measured stay in the segment but are invisible.
                foreach (var param in segmentParameterDictionary)
                {
                    param.Value.IsVisible = false;
                }

                foreach (var param in addedCopyOfParameters)
                {
                    // An existing segment parameter with the same Id is reused, keeping its stored
                    // value; otherwise a fresh copy is appended. For example, a segment holding A
                    // and B, with A and C measured, ends with A visible, B hidden and C added as
                    // visible.
                    if (segmentParameterDictionary.ContainsKey(param.Key))
                    {
                        curParameter = segmentParameterDictionary[param.Key];
                    }
                    else
                    {
                        curParameter = (IDeviceParameter) param.Value.GetCopy(false);
                        segment.Parameters.Add(curParameter);
                    }
                    
                    curParameter.IsVisible = true;
                }
            }

            // The clone keeps the lock state of the stored segments.
            result.IsLocked = FieldStrengthSegments.IsLocked;

            return result;
        }

        public FieldStrengthSegments GetFieldStrengthTable(DevicesCombination instruments)
        {
            var fieldStrengthSegments = GetUpdatedFieldStrengthSegments(instruments);
            var curParameters = GetDeviceParametersNotSetToParam();
            var start = FieldStrengthRange.Start.Magnitude.ValueInDefaultUnit;
            // Comparisons use default-unit values. With the default range of 0.1 to 100 uT, a
            // segment from 150 to 200 uT is dropped, and a segment from 50 to 200 uT has its stop
            // set to the range's 100 uT.
            decimal? end = FieldStrengthRange.Stop.Magnitude.ValueInDefaultUnit;
            // Segments are only collected here and removed after the loop, so the collection is
            // not changed while it is being enumerated.
            var segmentsToRemoveIndexes = new List<FieldStrengthSegment>();

            foreach (var segment in fieldStrengthSegments)
            {
                if (segment.Start.Magnitude.ValueInDefaultUnit > end
                    || segment.Stop.Magnitude.ValueInDefaultUnit < start)
                {
                    segmentsToRemoveIndexes.Add(segment);
                    continue;
                }

                if (segment.Start.Magnitude.ValueInDefaultUnit < start)
                {
                    // Clipping copies the range bound's string value, not the compared number.
                    segment.Start.Magnitude.ValueAsString = FieldStrengthRange.Start.Magnitude.ValueAsString;
                }

                if (segment.Stop.Magnitude.ValueInDefaultUnit > end)
                {
                    segment.Stop.Magnitude.ValueAsString = FieldStrengthRange.Stop.Magnitude.ValueAsString;
                }

                if (segment.Parameters == null)
                {
                    segment.Parameters = new List<IDeviceParameter>();
                }

                // Every kept segment also gets copies of the visible parameters from
                // GetDeviceParametersNotSetToParam, in addition to its measured ones.
                foreach (var parameter in curParameters)
                {
                    if (!parameter.IsVisible)
                    {
                        continue;
                    }

                    segment.Parameters.Add((IDeviceParameter) parameter.GetCopy(false));
                }
            }

            foreach (var segment in segmentsToRemoveIndexes)
            {
                fieldStrengthSegments.Remove(segment);
            }

            return fieldStrengthSegments;
        }

        /// <summary>
        /// Defaults to a range of 0.1 to 100 uT together with the default segment list.
        /// </summary>
        public static FieldStrengthScanMeasurementSettings CreateDefault()
        {
            return new FieldStrengthScanMeasurementSettings
            {
                FieldStrengthRange = new FieldStrengthRange(new FieldStrengthMagnitude(0.1m, FieldStrengthUnit.uT), new FieldStrengthMagnitude(100, FieldStrengthUnit.uT)),
                FieldStrengthSegments = FieldStrengthSegments.CreateDefault()
            };
        }
    }
}
