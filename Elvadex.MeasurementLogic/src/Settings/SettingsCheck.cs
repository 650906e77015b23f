/*
 * Static checks that validate measurement settings before a run. Frequency checks compare series,
 * ranges, device limits and factor data against a measurement frequency range, all in the default
 * unit, and throw when the data does not cover the range. Field-strength checks compare a target
 * with probe or system min/max limits. That target may be an absolute value, a percentage that
 * scales a limit curve, or an ICNIRP marker that makes each frequency segment supply its own
 * target. Some of these checks throw, and others only show a warning through
 * ApplicationMessageHandler. Nothing is shared between calls, so the methods can be called in any
 * order.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;
using Elvadex.Common;
using Elvadex.Hardware;
using FrequencyRange = Elvadex.MeasurementLogic.Parameters.FrequencyRange;
using FieldStrengthRange = Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange;

namespace Elvadex.MeasurementLogic.Settings
{
    /// <summary>
    /// Contains only static members and holds no instance state.
    /// </summary>
    public class SettingsCheck
    {
        /// <summary>
        /// Passes when the series spans the whole range, that is, the first sample is at or below
        /// Start and the last is at or above Stop. Only the endpoints are read, so the samples are
        /// taken to be in ascending frequency order. For example, data from 10 to 1000 with a range
        /// of 20 to 500 passes, while a range of 5 to 500 fails because 10 &gt; 5. A null series is
        /// skipped, and a null value on either side makes the lifted comparisons false, so no
        /// exception is thrown.
        /// </summary>
        public static void CheckRange(IFrequencyDataSeries data, FrequencyRange frequencyRange)
        {
            if (data == null)
                return;

            // An empty series is rejected first so that the reads at index 0 and Count - 1 below
            // stay valid.
            if (data.Count < 1)
                throw new ArgumentOutOfRangeException(data.Name + " doesn't contain enough data.");

            decimal? first = data.GetFrequencyMagnitude(0).ValueInDefaultUnit;
            decimal? last = data.GetFrequencyMagnitude(data.Count - 1).ValueInDefaultUnit;

            decimal? start = frequencyRange.Start.Magnitude.ValueInDefaultUnit;
            decimal? stop = frequencyRange.Stop.Magnitude.ValueInDefaultUnit;

            if (first > start || last < stop)
                throw new ArgumentOutOfRangeException(data.Name + " <" + data.GetFrequencyMagnitude(0).ValueAsString + "; " + data.GetFrequencyMagnitude(data.Count - 1).ValueAsString + ">doesn't correspond with frequency range <" + frequencyRange.StartValueParameter.ValueAsString + "; " + frequencyRange.StopValueParameter.ValueAsString + ">");
        }

        /// <summary>
        /// A one-sample series passes only when its frequency equals the given one exactly. A
        /// longer series passes when the frequency lies between the first and last samples, with
        /// both ends included. For example, samples 100..500 accept 100 and 500 but reject 501.
        /// </summary>
        public static void CheckRange(IFrequencyDataSeries data, FrequencyMagnitude frequency)
        {
            if (data != null)
            {
                if (data.Count < 1)
                    throw new ArgumentOutOfRangeException(data.Name + " doesn't contain enough data.");

                decimal? first = data.GetFrequencyMagnitude(0).ValueInDefaultUnit;
                decimal? frequencyValue = frequency.ValueInDefaultUnit;

                if (data.Count == 1)
                {
                    if (first != frequencyValue)
                    {
                        throw new ArgumentOutOfRangeException(data.Name + " doesn't correspond with frequency range.");
                    }
                }
                else
                {
                    decimal? last = data.GetFrequencyMagnitude(data.Count - 1).ValueInDefaultUnit;

                    if (frequencyValue < first || frequencyValue > last)
                    {
                        throw new ArgumentOutOfRangeException(data.Name + " doesn't correspond with frequency range.");
                    }
                }
            }
        }

        /// <summary>
        /// With a percent target, every curve amplitude, read in the limit's unit, is scaled by the
        /// percentage and must lie within Min..Max. For example, an amplitude of 20 at 50 % gives
        /// 10. The first point outside the limits throws. Otherwise the absolute target is
        /// converted to Min's unit. Max.Value is compared without any conversion.
        /// </summary>
        public static void CheckRange(FieldStrengthMagnitude fieldStrength, FrequencyFieldStrengthDataSeries series, FieldStrengthRange fieldStrengthRange)
        {
            FieldStrengthMagnitude min = fieldStrengthRange.Min;
            FieldStrengthMagnitude max = fieldStrengthRange.Max;
            // target is the percentage for a percent target, otherwise the value read in the limit unit.
            decimal? target = fieldStrength.Unit == FieldStrengthUnit.perc ? fieldStrength.Value : fieldStrength.GetValue(min.Unit);

            if (fieldStrength.Unit == FieldStrengthUnit.perc)
            {
                for (int i = 0; i < series.Count; i++)
                {
                    decimal amplitude = series.GetAmplitude(i, min.Unit);
                    decimal? value = amplitude * target / 100;
                    if (value < min.Value || value > max.Value)
                        throw new ArgumentException("Target fieldstrength is not in min/max range");
                }

                return;
            }

            if (target < min.Value || target > max.Value)
                throw new ArgumentException("Target fieldstrength is not in field probe range");
        }

        /// <summary>
        /// Passes when data encloses frequencyRange, with both ends included. A null data range is
        /// skipped.
        /// </summary>
        public static void CheckRange(FrequencyRange data, FrequencyRange frequencyRange)
        {
            if (data == null)
                return;

            decimal? first = data.Start.Magnitude.ValueInDefaultUnit;
            decimal? last = data.Stop.Magnitude.ValueInDefaultUnit;

            decimal? start = frequencyRange.Start.Magnitude.ValueInDefaultUnit;
            decimal? stop = frequencyRange.Stop.Magnitude.ValueInDefaultUnit;

            if (first > start || last < stop)
                throw new ArgumentOutOfRangeException("Data  doesn't correspond with frequency range.");
        }

        /// <summary>
        /// Reads the device's "FrequencyRange" parameter. If the driver or that parameter is null,
        /// the check is skipped. The requested Start and Stop must both lie within the device's
        /// Min..Max. For example, a device rated for 1..6000 rejects a Stop of 7000.
        /// </summary>
        public static void CheckRange(DeviceDriver deviceDriver, FrequencyRange frequencyRange)
        {
            if (deviceDriver == null)
                return;

            Elvadex.Hardware.Drivers.Parameter.FrequencyRange deviceRange = deviceDriver.DeviceParameters.Get<Elvadex.Hardware.Drivers.Parameter.FrequencyRange>("FrequencyRange");
            if (deviceRange == null)
                return;

            decimal? stop = frequencyRange.Stop.Magnitude.ValueInDefaultUnit;
            decimal? deviceMax = deviceRange.Max.ValueInDefaultUnit;
            decimal? start = frequencyRange.Start.Magnitude.ValueInDefaultUnit;
            decimal? deviceMin = deviceRange.Min.ValueInDefaultUnit;

            if (stop > deviceMax || start < deviceMin)
                throw new ArgumentOutOfRangeException(deviceDriver.DeviceTypeName + " doesn't support measurement frequency range");
        }

        /// <summary>
        /// Checks the factor's default series in the same way as the series overload. An empty
        /// factor, or one with no default series, is accepted without checking.
        /// </summary>
        public static void CheckRange(FactorData factorData, FrequencyRange frequencyRange)
        {
            if (factorData.IsEmpty())
                return;

            if (factorData.GetDefaultSeries() == null)
                return;

            // The cast requires the default series to be a FrequencyLogMagnitudeSeries, and any
            // other type fails here with InvalidCastException.
            FrequencyLogMagnitudeSeries frequencySeries = (FrequencyLogMagnitudeSeries)factorData.GetDefaultSeries();
            // At least two points are required, which is stricter than the one-point minimum of
            // the IFrequencyDataSeries overload.
            if (frequencySeries.Count < 2)
                throw new ArgumentException(factorData.Name + " doesn't correspond with frequency range.");

            decimal? first = frequencySeries.GetFrequencyMagnitude(0).ValueInDefaultUnit;
            decimal? last = frequencySeries.GetFrequencyMagnitude(frequencySeries.Count - 1).ValueInDefaultUnit;

            decimal? start = frequencyRange.Start.Magnitude.ValueInDefaultUnit;
            decimal? stop = frequencyRange.Stop.Magnitude.ValueInDefaultUnit;

            // This is the negation of the failure test used in the other overloads, so returning
            // here means the series covers the range.
            if (!(first > start || last < stop))
            {
                return;
            }

            // When the factor has no name, the message falls back to a generic label.
            string name = string.IsNullOrEmpty(factorData.Name) ? "Factor data" : factorData.Name;
            throw new ArgumentException(name + " doesn't correspond with frequency range.");
        }

        /// <summary>
        /// A null list is skipped. The factors are checked in list order, and the first one that
        /// fails throws, so the ones after it are not checked.
        /// </summary>
        public static void CheckRange(List<FactorData> factorData, FrequencyRange frequencyRange)
        {
            if (factorData != null)
            {
                foreach (FactorData factor in factorData)
                {
                    CheckRange(factor, frequencyRange);
                }
            }
        }

        /// <summary>
        /// Pre-initializes the probe driver if needed so that its Probe specification can be read.
        /// A missing probe throws, while a probe without a field-strength range skips the check.
        /// The probe's limits are then handed to the shared range check, together with a
        /// probe-specific warning text.
        /// </summary>
        public static void CheckIfTheSettingsConformFieldProbe(FieldProbeDriver probeDriver, FieldStrengthParameter targetFieldStrength, FrequencyFieldStrengthDataSeries iCNIRPseries, FrequencySegments frequencySegments)
        {
            if (!DeviceDriverProxy.IsPreInitialized(probeDriver))
            {
                probeDriver.PreInit();
            }

            FieldProbeSpecification fieldProbeSpecification = probeDriver.Probe;
            if (fieldProbeSpecification == null)
            {
                throw new Exception("Probe is not selected.");
            }

            if (fieldProbeSpecification.FieldStrengthRange == null)
                return;

            FieldStrengthMagnitude min = fieldProbeSpecification.FieldStrengthRange.Min;
            FieldStrengthMagnitude max = fieldProbeSpecification.FieldStrengthRange.Max;

            CheckTargetFieldstrengthRanges(min, max, targetFieldStrength, iCNIRPseries, frequencySegments, "Target field strength is not in field probe range");
        }

        /// <summary>
        /// Never throws for an out-of-range target and only warns; it throws for a missing curve or
        /// a segment without the target parameter. There are three modes: an absolute target, a
        /// percent target applied to the curve, and ICNIRP, where each segment's own target is
        /// used. ICNIRP mode is detected by comparing the parameter's text with the enum name.
        /// Emin's unit is the common unit for all comparisons.
        /// </summary>
        public static void CheckTargetFieldstrengthRanges(FieldStrengthMagnitude Emin, FieldStrengthMagnitude Emax, FieldStrengthParameter targetFieldStrength, FrequencyFieldStrengthDataSeries iCNIRPseries, FrequencySegments frequencySegments, string message = "Target field strength is not in the system range.")
        {
            FieldStrengthUnit unit = Emin.Unit;
            bool isIcnirp = targetFieldStrength.ValueAsString == SpecialValuesEnum.ICNIRP.ToString();

            // For an absolute target there is one comparison and at most one warning, and the
            // curve and segments are never consulted.
            if (!isIcnirp && targetFieldStrength.Magnitude.Unit != FieldStrengthUnit.perc)
            {
                decimal? target = targetFieldStrength.Magnitude.GetValue(unit);
                if (target < Emin.Value || target > Emax.Value)
                {
                    ApplicationMessageHandler.ShowWarningMessage(message, null);
                }

                return;
            }

            // Both the ICNIRP mode and the percent mode need the curve, so its absence is an error
            // in both.
            if (iCNIRPseries == null)
                throw new ArgumentNullException("ICNIRP standard is not selected");

            FrequencyUnit frequencyUnit = iCNIRPseries.FrequencyUnit;
            // This flag limits each call to a single warning, no matter how many frequencies fall
            // outside the limits.
            bool warningShown = false;

            if (isIcnirp)
            {
                string parameterId = targetFieldStrength.Id;
                // Only the non-overlapping segments are walked, so a frequency shared by two
                // segments is not checked twice through overlap.
                List<FrequencySegment> segments = frequencySegments.GetNotOverlappingSegments();
                // In ICNIRP mode the curve is converted to the limits' unit, so a segment's percent
                // target scales field strengths. For example, a curve value of 80 at a frequency and
                // a segment target of 50 gives 80 * 50 / 100 = 40.
                iCNIRPseries = iCNIRPseries.GetConverted(frequencyUnit, unit);
                foreach (FrequencySegment segment in segments)
                {
                    Dictionary<string, IDeviceParameter> parameters = segment.GetParameterIdsDictionary();
                    // Every segment must carry a parameter with the same id as the global target.
                    // Without it the per-segment target is undefined, so the method throws.
                    if (!parameters.ContainsKey(parameterId))
                    {
                        throw new Exception("No fieldstrength parameter is defined for the segment.");
                    }

                    FieldStrengthParameter targetFieldStrengthSegment = (FieldStrengthParameter)parameters[parameterId];
                    foreach (decimal frequency in segment.GetFrequencies(frequencyUnit))
                    {
                        decimal value;
                        if (targetFieldStrengthSegment.Magnitude.Unit == FieldStrengthUnit.perc)
                        {
                            decimal? limit = iCNIRPseries.GetYInterpolated(frequency);
                            // The percent scaling is done in double and then converted back to
                            // decimal. For example, a limit of 61.4 at 50 % gives 30.7.
                            double limitValue = (double)limit.Value, percent = (double)targetFieldStrengthSegment.Magnitude.Value.Value;
                            double scaled = (limitValue * percent) / 100;
                            value = Convert.ToDecimal(scaled);
                        }
                        else
                        {
                            // An absolute segment target is converted to the limits' unit and does
                            // not depend on the curve.
                            value = targetFieldStrengthSegment.Magnitude.GetValue(unit).Value;
                        }

                        if (value < Emin.Value || value > Emax.Value)
                        {
                            if (!warningShown)
                            {
                                ApplicationMessageHandler.ShowWarningMessage(message, null);
                                warningShown = true;
                            }
                        }
                    }
                }

                return;
            }

            // For a plain percent target the curve is converted to the limits' unit, and each point
            // becomes curve * percent / 100. For example, 61 with a target of 50 % gives 30.5,
            // which is then compared with Emin and Emax.
            iCNIRPseries = iCNIRPseries.GetConverted(frequencyUnit, unit);
            // Every frequency of every segment is checked, and the value at each one is
            // interpolated from the curve rather than read from its stored samples.
            foreach (FrequencySegment segment in frequencySegments.GetNotOverlappingSegments())
            {
                foreach (decimal frequency in segment.GetFrequencies(frequencyUnit))
                {
                    decimal? value = iCNIRPseries.GetYInterpolated(frequency) * targetFieldStrength.Magnitude.Value / 100;
                    if (value < Emin.Value || value > Emax.Value)
                    {
                        if (!warningShown)
                        {
                            ApplicationMessageHandler.ShowWarningMessage(message, null);
                            warningShown = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This overload works on the curve's stored samples rather than segment frequencies.
        /// Unlike the segment-based version, it shows a warning for each sample that falls outside
        /// the range, so one call can show several. A null curve with a percent target throws, and
        /// a probe without a range skips the check.
        /// </summary>
        public static void CheckIfTheSettingsConformFieldProbe(FieldProbeDriver probeDriver, FieldAxis axisToMeasure, FieldStrengthMagnitude targetFieldStrength, FrequencyFieldStrengthDataSeries iCNIRPseries)
        {
            if (!DeviceDriverProxy.IsPreInitialized(probeDriver))
            {
                probeDriver.PreInit();
            }

            FieldProbeSpecification probe = probeDriver.Probe;
            if (probe.FieldStrengthRange == null)
                return;

            FieldStrengthMagnitude Emin = probe.FieldStrengthRange.Min;
            FieldStrengthMagnitude Emax = probe.FieldStrengthRange.Max;

            if (targetFieldStrength.Unit == FieldStrengthUnit.perc)
            {
                if (iCNIRPseries == null)
                    throw new ArgumentNullException("ICNIRP standard is not selected");

                for (int i = 0; i < iCNIRPseries.Count; i++)
                {
                    decimal direct = iCNIRPseries.GetAmplitude(i, Emin.Unit);
                    decimal? value = direct * targetFieldStrength.Value / 100;
                    if (value < Emin.Value || value > Emax.Value)
                    {
                        ApplicationMessageHandler.ShowWarningMessage("Target field strength is not in field probe range", null);
                    }
                }

                return;
            }

            // An absolute target is converted into Emin's unit and compared with both limits.
            decimal? target = targetFieldStrength.GetValue(Emin.Unit);
            if (target < Emin.Value || target > Emax.Value)
            {
                ApplicationMessageHandler.ShowWarningMessage("Target field strength is not in field probe range", null);
            }
        }

        /// <summary>
        /// Unlike the probe checks, this one throws instead of warning. Min and max must share a
        /// unit because values are compared with their raw Value fields.
        /// </summary>
        public static void CheckTargetFieldstrengthRanges(FieldStrengthMagnitude fieldStrengthMin, FieldStrengthMagnitude fieldStrengthMax, FieldStrengthMagnitude targetFieldStrength, FrequencyFieldStrengthDataSeries iCNIRPseries, FrequencyRange frequencyRange)
        {
            FieldStrengthMagnitude min = fieldStrengthMin;
            FieldStrengthMagnitude max = fieldStrengthMax;
            if (min.Unit != max.Unit)
                throw new ArgumentException("Target field strength min/max units don't match");

            if (targetFieldStrength.Unit == FieldStrengthUnit.perc)
            {
                if (iCNIRPseries == null)
                    throw new ArgumentNullException("ICNIRP standard is not selected");

                // In percent mode the curve must first cover the measurement range, so this call
                // throws before any amplitude is scaled.
                CheckRange(iCNIRPseries, frequencyRange);
                for (int i = 0; i < iCNIRPseries.Count; i++)
                {
                    decimal other = iCNIRPseries.GetAmplitude(i, min.Unit);
                    // For example, a sample of 40 at a 25 % target gives 10, which must lie within
                    // min..max. The offending scaled value is included in the exception text.
                    decimal? value = other * targetFieldStrength.Value / 100;
                    if (value < min.Value || value > max.Value)
                    {
                        throw new ArgumentException("Target field strength " + value.ToString() + " is not in min/max range");
                    }
                }

                return;
            }

            decimal? target = targetFieldStrength.GetValue(min.Unit);
            if (target < min.Value || target > max.Value)
            {
                throw new ArgumentException("Target fieldstrength " + target.ToString() + " is not in min/max range");
            }
        }

        /// <summary>
        /// A null series and a series with no points are both treated as not set, and the given
        /// description prefixes the message.
        /// </summary>
        public static void CheckIfEmpty(string description, XYDataSeries series)
        {
            if (series == null || series.Count == 0)
            {
                throw new ArgumentException(description + " not set.");
            }
        }
    }
}
