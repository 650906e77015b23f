/*
 * Derives result traces from measured frequency traces and edits traces in place. Two-trace
 * calculations (deviation, transfer impedance, antenna factors) check that both inputs are
 * present, the same length and in an accepted log unit. They then pair points index by index
 * through the nested comparer and add each derived value to an empty clone of one input, so the
 * output keeps that input's concrete type and X metadata. The field-strength, level and add-factor
 * methods instead look up correction values per frequency from FactorData sets. They return null,
 * or the input unchanged, when their unit or data preconditions are not met.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Algo;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Data
{
    /// <summary>
    /// Holds only static methods and no state, so calls can be made in any order; the in-place
    /// methods (normalising and rounding) change the series they are given, while the others build
    /// a new series.
    /// </summary>
    public class ResultCalculation
    {
        /// <summary>
        /// Returns a one-point series at the given frequency whose Y is the isotropy of the whole
        /// input trace, taken from its smallest and largest Y. frequency.Value is nullable, so a
        /// frequency without a value throws InvalidOperationException at the Add call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateRotationalIsotropy(FrequencyMagnitude frequency, XYDataSeries series)
        {
            FrequencyLogMagnitudeSeries isotropySeries = new FrequencyLogMagnitudeSeries("Isotropy");
            isotropySeries.XLabel = ("Frequency");
            isotropySeries.XUnit = (frequency.Unit.ToText());
            isotropySeries.YLabel = ("Isotropy");
            isotropySeries.YUnit = ("dB");
            // GetMinMaxYValues is used here and in NormalizeToMaxValue with index 0 as the minimum
            // and index 1 as the maximum.
            decimal[] minMax = series.GetMinMaxYValues();
            decimal min = minMax[0];
            decimal max = minMax[1];
            isotropySeries.Add(frequency.Value.Value, Convert.ToDecimal(ResultCalculation.CalculateIsotropy(Convert.ToDouble(min), Convert.ToDouble(max))));
            return isotropySeries;
        }

        /// <summary>
        /// Builds an isotropy trace from three axis traces of equal length. At each index it takes
        /// the smallest and largest of the three Y values and passes them to CalculateIsotropy. X
        /// values come from xSeries only; the X values of the other two traces are never compared.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateRotationalIsotropy(XYDataSeries xSeries, XYDataSeries ySeries, XYDataSeries zSeries)
        {
            // A length mismatch throws before any output is built, so index i below is valid in
            // all three series.
            if (xSeries.Count != ySeries.Count ||
                ySeries.Count != zSeries.Count)
            {
                throw new ArgumentException("Data must be of the same length.");
            }

            // Cloning and then clearing keeps the concrete series type and settings of xSeries
            // while dropping its points; the name, labels and units are then set explicitly.
            XYDataSeries returnSeries = (XYDataSeries)xSeries.Clone();
            returnSeries.Clear();
            returnSeries.Name = ("Isotropy");
            returnSeries.XLabel = xSeries.XLabel;
            returnSeries.XUnit = xSeries.XUnit;
            returnSeries.YLabel = ("Isotropy");
            returnSeries.YUnit = ("dB");

            for (int i = 0; i < xSeries.Count; i++)
            {
                // Start min and max from the X-axis value so that both fold in the Y and Z values
                // below; e.g. 3, 7 and 5 give min 3 and max 7.
                decimal min = xSeries.GetY(i);
                decimal max = min;
                min = Math.Min(min, ySeries.GetY(i));
                max = Math.Max(max, ySeries.GetY(i));
                min = Math.Min(min, zSeries.GetY(i));
                max = Math.Max(max, zSeries.GetY(i));

                returnSeries.Add(xSeries.GetX(i), Convert.ToDecimal(ResultCalculation.CalculateIsotropy(Convert.ToDouble(min), Convert.ToDouble(max))));
            }

            return returnSeries;
        }

        /// <summary>
        /// Equals 10·log10(Smax/Smin), written as the ratio of Smax to the geometric mean of both.
        /// Example: Smin 1 and Smax 100 give sqrt(100) = 10, 100/10 = 10, log10 = 1, times 20 = 20
        /// dB; equal inputs give 0 dB. A zero or negative Smin gives an infinite or NaN result,
        /// which the callers' Convert.ToDecimal turns into an OverflowException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static double CalculateIsotropy(double Smin, double Smax)
        {
            return 20 * Math.Log10((Smax) / (Math.Sqrt(Smin * Smax)));
        }

        /// <summary>
        /// Compares the active traces of two measurement positions and returns null when the
        /// current position is itself the reference, or when the reference position or either
        /// active trace is missing. Both trace series are cast to FrequencyLogMagnitudeSeries, so
        /// another series type throws InvalidCastException; the work is done by the series overload
        /// below.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateDeviation(MeasurementPositionData<XYDataSeries> referencePosition, MeasurementPositionData<XYDataSeries> currentPosition, bool inverted = false)
        {
            if (!currentPosition.IsReference &&
                referencePosition != null &&
                referencePosition.ActiveTrace != null &&
                currentPosition.ActiveTrace != null)
            {
                MeasurementPositionTraceData<XYDataSeries> referenceTrace;
                referenceTrace = referencePosition.ActiveTrace;

                MeasurementPositionTraceData<XYDataSeries> positionTrace;
                positionTrace = currentPosition.ActiveTrace;
                return CalculateDeviation((FrequencyLogMagnitudeSeries)referenceTrace.DataSeries, (FrequencyLogMagnitudeSeries)positionTrace.DataSeries, inverted);
            }

            return null;
        }

        /// <summary>
        /// Shifts the trace in place so that its largest Y becomes 0 and all others are negative or
        /// zero. Example: Y values -5, 2 and 0 have maximum 2 and become -7, 0 and -2.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void NormalizeToMaxValue(XYDataSeries series)
        {
            decimal[] minMaxYValues = series.GetMinMaxYValues();
            decimal factor = minMaxYValues[1];

            for (int i = 0; i < series.Count; i++)
            {
                series.SetY(i, series.GetY(i) - factor);
            }

        }

        /// <summary>
        /// Subtracts, in place, the mean Y of the points whose X is at most 135 or at least 225, so
        /// points strictly between 135 and 225 do not count toward the mean but are still shifted.
        /// Example: X 0, 90, 180 and 270 with Y 2, 4, 100 and 6 average 2, 4 and 6 to 4, giving -2,
        /// 0, 96 and 2.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void NormalizeToMeanValue135(XYDataSeries series)
        {
            decimal meanValue = 0;
            int meanCount = 0;
            for (int i = 0; i < series.Count; i++)
            {
                if (series.GetX(i) >= 225 || series.GetX(i) <= 135)
                {
                    meanCount++;
                    meanValue += series.GetY(i);
                }
            }
            // If no point lies in the counted X ranges, meanCount is 0 and this decimal division
            // throws DivideByZeroException.
            meanValue = meanValue / meanCount;

            for (int i = 0; i < series.Count; i++)
            {
                series.SetY(i, series.GetY(i) - meanValue);
            }
        }

        /// <summary>
        /// Rounds each Y in place with Math.Round on decimal, which rounds midpoints to the even
        /// digit: 2.345 to two places gives 2.34. decimalPlaces must lie between 0 and 28, or
        /// Math.Round throws ArgumentOutOfRangeException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void RoundYToDecimalPlaces(XYDataSeries series, int decimalPlaces)
        {
            for (int i = 0; i < series.Count; i++)
            {
                series.SetY(i, Math.Round(series.GetY(i), decimalPlaces));
            }
        }

        /// <summary>
        /// Returns the point-by-point difference reference minus series, in dB, or its negation
        /// when inverted is true. Example: reference -20 and series -23 give 3, or -3 when
        /// inverted. The result is null when either series is null, when the Y units differ, or
        /// when the unit is not one of the three accepted log units.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateDeviation(XYDataSeries referenceSeries, XYDataSeries series, bool inverted = false)
        {
            XYDataSeries deviationSeries;
            if ((referenceSeries != null) && (series != null))
            {
                DomainComparer comparer = new DomainComparer();

                // The length check runs before the unit check, so traces of different length throw
                // even when their units would otherwise have led to a null result.
                if (referenceSeries.Count != series.Count)
                {
                    throw new InvalidOperationException("Unable to calculate deviation, traces differs in size.");
                }
                if (referenceSeries.YUnit == series.YUnit &&
                    (referenceSeries.YUnit == LogUnit.dBm.ToText() ||
                     referenceSeries.YUnit == LogUnit.dBuV.ToText() ||
                     referenceSeries.YUnit == LogUnit.dBuVperm.ToText()))
                {
                    // The clone keeps the name and X settings of the measured series; only the Y
                    // unit and label are replaced.
                    deviationSeries = (XYDataSeries)series.Clone();
                    deviationSeries.Clear();
                    deviationSeries.YUnit = "dB";
                    deviationSeries.YLabel = "Deviation";
                    for (int i = 0; i < referenceSeries.Count; i++)
                    {
                        // Points are paired strictly by index; the first index whose X values do
                        // not match after unit handling stops the whole calculation with an
                        // exception, so no partial result is returned.
                        if (comparer.Equal(referenceSeries.GetX(i), referenceSeries.XUnit, series.GetX(i), series.XUnit))
                        {
                            decimal delta;
                            delta = referenceSeries.GetY(i) - series.GetY(i);

                            if (inverted)
                            {
                                delta = -delta;
                            }

                            deviationSeries.Add(series.GetX(i), delta);
                        }
                        else
                        {
                            throw new InvalidOperationException("Unable to calculate deviation, traces contain different domain values.");
                        }
                    }

                    return deviationSeries;
                }
            }
            return null;
        }

        /// <summary>
        /// Computes 20·log10(Constants.Z0) plus series minus reference at each point, giving a
        /// trace in dBΩ. Example: series -30 and reference -10 give 20·log10(Z0) - 20. It has the
        /// same null, length, unit and X-pairing rules as CalculateDeviation, but the difference is
        /// taken in the opposite direction.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateTransferImpedance(XYDataSeries referenceSeries, XYDataSeries series)
        {
            XYDataSeries deviationSeries;
            if ((referenceSeries != null) && (series != null))
            {
                DomainComparer comparer = new DomainComparer();

                if (referenceSeries.Count != series.Count)
                {
                    throw new InvalidOperationException("Unable to calculate Transfer Impedance, traces differs in size.");
                }
                if (referenceSeries.YUnit == series.YUnit &&
                    (referenceSeries.YUnit == LogUnit.dBm.ToText() ||
                     referenceSeries.YUnit == LogUnit.dBuV.ToText() ||
                     referenceSeries.YUnit == LogUnit.dBuVperm.ToText()))
                {
                    deviationSeries = (XYDataSeries)series.Clone();
                    deviationSeries.Clear();
                    deviationSeries.YUnit = "dBΩ";
                    deviationSeries.YLabel = "Transfer Impedance";
                    for (int i = 0; i < referenceSeries.Count; i++)
                    {
                        if (comparer.Equal(referenceSeries.GetX(i), referenceSeries.XUnit, series.GetX(i), series.XUnit))
                        {
                            // The Z0 term is the same for every point; it is computed in double
                            // and converted to decimal before being added to the decimal Y values.
                            decimal delta = Convert.ToDecimal(20 * Math.Log10(Constants.Z0)) + series.GetY(i) - referenceSeries.GetY(i);
                            deviationSeries.Add(series.GetX(i), delta);
                        }
                        else
                        {
                            throw new InvalidOperationException("Unable to calculate Transfer Impedance, traces contain different domain values.");
                        }
                    }

                    return deviationSeries;
                }
            }
            return null;
        }

        /// <summary>
        /// Computes reference minus series plus the given factor at each point, in dB/m. Example:
        /// reference -20, series -50 and factor 3 give 33. Unlike the deviation method, only two
        /// units are accepted here, and the subtraction is done in double, so results can carry
        /// double rounding before the conversion back to decimal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateAntennaFactor(XYDataSeries referenceSeries, XYDataSeries series, double factor)
        {
            XYDataSeries deviationSeries;
            if ((referenceSeries != null) && (series != null))
            {
                DomainComparer comparer = new DomainComparer();

                if (referenceSeries.Count != series.Count)
                {
                    throw new InvalidOperationException("Unable to calculate Antenna Factor, traces differs in size.");
                }
                if (referenceSeries.YUnit == series.YUnit &&
                    (referenceSeries.YUnit == LogUnit.dBm.ToText() ||
                     referenceSeries.YUnit == LogUnit.dBuV.ToText()))
                {
                    deviationSeries = (XYDataSeries)series.Clone();
                    deviationSeries.Clear();
                    deviationSeries.YUnit = "dB/m";
                    deviationSeries.YLabel = "Antenna Factor";
                    for (int i = 0; i < referenceSeries.Count; i++)
                    {
                        if (comparer.Equal(referenceSeries.GetX(i), referenceSeries.XUnit, series.GetX(i), series.XUnit))
                        {
                            double referenceValue = Convert.ToDouble(referenceSeries.GetY(i));
                            double seriesValue = Convert.ToDouble(series.GetY(i));
                            decimal delta = Convert.ToDecimal(referenceValue - seriesValue + factor);
                            deviationSeries.Add(series.GetX(i), delta);
                        }
                        else
                        {
                            throw new InvalidOperationException("Unable to calculate Antenna Factor, traces contain different domain values.");
                        }
                    }

                    return deviationSeries;
                }
            }
            return null;
        }

        /// <summary>
        /// Computes the H antenna factor for each point from the shunt and antenna readings. Each
        /// reading becomes a voltage through the square root of Constants.Z0 times
        /// UnitConversions.dBToWatt. The shunt voltage is divided by the shunt factor interpolated
        /// at that frequency, multiplied by coilFactor, divided by the antenna voltage and
        /// expressed as 20·log10. A zero or negative ratio leads to an OverflowException in
        /// Convert.ToDecimal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateAntennaFactorLoopHForHelmholtzCoil(XYDataSeries shuntSeries, XYDataSeries antennaSeries, XYDataSeries shuntFactorSeries, double coilFactor)
        {
            XYDataSeries antennaFactorSeries;
            if ((shuntSeries != null) && (antennaSeries != null))
            {
                DomainComparer comparer = new DomainComparer();

                if (shuntSeries.Count != antennaSeries.Count)
                {
                    throw new InvalidOperationException("Unable to calculate Antenna Factor H, traces differs in size.");
                }
                if (shuntSeries.YUnit == antennaSeries.YUnit &&
                    (shuntSeries.YUnit == LogUnit.dBm.ToText() ||
                     shuntSeries.YUnit == LogUnit.dBuV.ToText()))
                {
                    antennaFactorSeries = (XYDataSeries)antennaSeries.Clone();
                    antennaFactorSeries.Clear();
                    antennaFactorSeries.YUnit = "dB/Ωm";
                    antennaFactorSeries.YLabel = "Antenna Factor H";
                    // The shunt-factor X unit is parsed once, before the loop, and every shunt
                    // frequency is converted into that unit so that GetYInterpolated is asked for
                    // a value in the shunt-factor series' own X scale.
                    FrequencyUnit shuntFactorUnit = shuntFactorSeries.XUnit.ToEnumValue<FrequencyUnit>();
                    for (int i = 0; i < shuntSeries.Count; i++)
                    {
                        if (comparer.Equal(shuntSeries.GetX(i), shuntSeries.XUnit, antennaSeries.GetX(i), antennaSeries.XUnit))
                        {
                            FrequencyMagnitude shuntFrequency = new FrequencyMagnitude(shuntSeries.GetX(i), shuntSeries.XUnit);

                            double shuntValue = Convert.ToDouble(shuntSeries.GetY(i));
                            double antennaValue = Convert.ToDouble(antennaSeries.GetY(i));

                            double shuntFactorValue = Convert.ToDouble(shuntFactorSeries.GetYInterpolated(((DecimalMagnitude<FrequencyUnit>)shuntFrequency).GetValue(shuntFactorUnit).Value));

                            double shuntVoltage = Math.Sqrt(Constants.Z0 * UnitConversions.dBToWatt(shuntValue));
                            double antennaVoltage = Math.Sqrt(Constants.Z0 * UnitConversions.dBToWatt(antennaValue));

                            // Example: shunt voltage 2, shunt factor 4, coilFactor 10 and antenna
                            // voltage 0.5 give (2/4)·10/0.5 = 10, which is 20 dB.
                            double ratio = (shuntVoltage / shuntFactorValue) * coilFactor / antennaVoltage;

                            double H = 20 * Math.Log10(ratio);

                            antennaFactorSeries.Add(antennaSeries.GetX(i), Convert.ToDecimal(H));

                        }
                        else
                        {
                            throw new InvalidOperationException("Unable to calculate Antenna Factor H, traces contain different domain values.");
                        }
                    }

                    return antennaFactorSeries;
                }
            }
            return null;
        }

        /// <summary>
        /// Does the same calculation as the overload above, but takes the shunt factor from the
        /// FactorData's default series and reads its frequency unit from that series' FrequencyUnit
        /// rather than parsing the X-unit text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateAntennaFactorLoopHForHelmholtzCoil(XYDataSeries shuntSeries, XYDataSeries antennaSeries, FactorData shuntFactorData, double coilFactor)
        {
            if ((shuntSeries != null) && (antennaSeries != null))
            {
                DomainComparer comparer = new DomainComparer();

                if (shuntSeries.Count != antennaSeries.Count)
                {
                    throw new InvalidOperationException("Unable to calculate Antenna Factor H, traces differs in size.");
                }

                // The default series is fetched and cast before the unit check, so a default
                // series of another type throws InvalidCastException even when the units would
                // otherwise have led to a null result.
                FrequencyLogMagnitudeSeries shuntFactorSeries = (FrequencyLogMagnitudeSeries)shuntFactorData.GetDefaultSeries();

                if (shuntSeries.YUnit == antennaSeries.YUnit &&
                    (shuntSeries.YUnit == LogUnit.dBm.ToText() ||
                     shuntSeries.YUnit == LogUnit.dBuV.ToText()))
                {
                    XYDataSeries antennaFactorSeries = (XYDataSeries)antennaSeries.Clone();
                    antennaFactorSeries.Clear();
                    antennaFactorSeries.YUnit = "dB/Ωm";
                    antennaFactorSeries.YLabel = "Antenna Factor H";
                    for (int i = 0; i < shuntSeries.Count; i++)
                    {
                        if (comparer.Equal(shuntSeries.GetX(i), shuntSeries.XUnit, antennaSeries.GetX(i), antennaSeries.XUnit))
                        {
                            FrequencyMagnitude shuntFrequency = new FrequencyMagnitude(shuntSeries.GetX(i), shuntSeries.XUnit);

                            double shuntValue = Convert.ToDouble(shuntSeries.GetY(i));
                            double antennaValue = Convert.ToDouble(antennaSeries.GetY(i));

                            double shuntFactorValue = Convert.ToDouble((((XYDataSeries)shuntFactorSeries)).GetYInterpolated(((DecimalMagnitude<FrequencyUnit>)shuntFrequency).GetValue(shuntFactorSeries.FrequencyUnit).Value));

                            double shuntVoltage = Math.Sqrt(Constants.Z0 * UnitConversions.dBToWatt(shuntValue));
                            double antennaVoltage = Math.Sqrt(Constants.Z0 * UnitConversions.dBToWatt(antennaValue));

                            double ratio = (shuntVoltage / shuntFactorValue) * coilFactor / antennaVoltage;

                            double H = 20 * Math.Log10(ratio);

                            antennaFactorSeries.Add(antennaSeries.GetX(i), Convert.ToDecimal(H));

                        }
                        else
                        {
                            throw new InvalidOperationException("Unable to calculate Antenna Factor H, traces contain different domain values.");
                        }
                    }

                    return antennaFactorSeries;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts an H antenna-factor trace into an E antenna-factor trace by adding
        /// 20·log10(Constants.FreeSpaceImpedance) to every Y. It returns null unless the input's Y
        /// unit text equals that of LogUnit.dBuAperm. No X values are compared because only one
        /// trace is involved.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateAntennaFactorLoopEForHelmholtzCoil(XYDataSeries afhSeries)
        {
            if (afhSeries != null)
            {
                if (afhSeries.YUnit == LogUnit.dBuAperm.ToText())
                {
                    XYDataSeries antennaFactorSeries = (XYDataSeries)afhSeries.Clone();
                    antennaFactorSeries.Clear();
                    antennaFactorSeries.YUnit = "dB/m";
                    antennaFactorSeries.YLabel = "Antenna Factor E";
                    for (int i = 0; i < afhSeries.Count; i++)
                    {
                        double value = Convert.ToDouble(afhSeries.GetY(i));

                        double result = value + 20 * Math.Log10(Constants.FreeSpaceImpedance);

                        antennaFactorSeries.Add(afhSeries.GetX(i), Convert.ToDecimal(result));
                    }

                    return antennaFactorSeries;
                }
            }

            return null;
        }

        /// <summary>
        /// Computes the H antenna factor for a TEM cell from a reference trace and a measured
        /// trace. The cell impedance, converted to ohms, and the magnitude of temCellConfig.b,
        /// converted to metres, are read before the unit check. A null temCellConfig or a missing
        /// magnitude therefore fails here even for inputs that would otherwise lead to a null
        /// result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateAntennaFactorLoopHForTemCell(XYDataSeries referenceSeries, XYDataSeries series, TEMCellConfig temCellConfig)
        {
            XYDataSeries deviationSeries;

            if ((referenceSeries != null) && (series != null))
            {
                DomainComparer comparer = new DomainComparer();

                if (referenceSeries.Count != series.Count)
                {
                    throw new InvalidOperationException("Unable to calculate Antenna Factor H, traces differs in size.");
                }

                double impedanceOhm = Convert.ToDouble(((DecimalMagnitude<ImpedanceUnit>)temCellConfig.Impedance.Magnitude).GetValue(ImpedanceUnit.Ohm));
                double d = Convert.ToDouble(((DecimalMagnitude<DistanceUnit>)temCellConfig.b.Magnitude).GetValue(DistanceUnit.m));

                if (referenceSeries.YUnit == series.YUnit &&
                    (referenceSeries.YUnit == LogUnit.dBm.ToText() ||
                     referenceSeries.YUnit == LogUnit.dBuV.ToText()))
                {
                    deviationSeries = (XYDataSeries)series.Clone();
                    deviationSeries.Clear();
                    deviationSeries.YUnit = "dB/Ωm";
                    deviationSeries.YLabel = "Antenna Factor H";

                    for (int i = 0; i < referenceSeries.Count; i++)
                    {
                        if (comparer.Equal(referenceSeries.GetX(i), referenceSeries.XUnit, series.GetX(i), series.XUnit))
                        {
                            double referenceValue = Convert.ToDouble(referenceSeries.GetY(i));

                            double seriesValue = Convert.ToDouble(series.GetY(i));

                            // Converts the reference level from dB to linear with 10^(ref/10),
                            // scales it by 10^-3 and by the impedance, takes the square root, then
                            // divides by 377 and by half of d. Example: ref 0, impedance 50 and d
                            // 2 give sqrt(0.05) = 0.2236, then 0.2236/377/1 = 5.931e-4.
                            double fieldStrength = Math.Sqrt(Math.Pow(10, -3) * Math.Pow(10, (referenceValue / 10)) * impedanceOhm) / 377 / (d / 2);

                            // Continuing the example, 5.931e-4 times 10^6 is 593.1, and 20·log10
                            // of that is about 55.46.
                            fieldStrength = 20 * Math.Log10(fieldStrength * Math.Pow(10, 6));

                            // With a measured value of -50, the example gives 55.46 + 50 - 107,
                            // which is about -1.54.
                            double delta = fieldStrength - seriesValue - 107;

                            deviationSeries.Add(series.GetX(i), Convert.ToDecimal(delta));
                        }
                        else
                        {
                            throw new InvalidOperationException("Unable to calculate Antenna Factor H, traces contain different domain values.");
                        }
                    }

                    return deviationSeries;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns a TEM-cell H antenna-factor trace into an E trace by adding the fixed 51.52 to
        /// every Y. As in the Helmholtz variant, it returns null unless the Y unit text equals that
        /// of LogUnit.dBuAperm.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateAntennaFactorLoopEForTemCell(XYDataSeries series)
        {
            if (series != null)
            {
                if (series.YUnit == LogUnit.dBuAperm.ToText())
                {
                    XYDataSeries antennaFactorSeries = (XYDataSeries)series.Clone();
                    antennaFactorSeries.Clear();
                    antennaFactorSeries.YUnit = "dB/m";
                    antennaFactorSeries.YLabel = "Antenna Factor E";
                    for (int i = 0; i < series.Count; i++)
                    {
                        double value = Convert.ToDouble(series.GetY(i));

                        double result = value + 51.52;

                        antennaFactorSeries.Add(series.GetX(i), Convert.ToDecimal(result));
                    }
                    return antennaFactorSeries;
                }
            }
            return null;
        }

        /// <summary>
        /// Converts each Y value y into 20·log10((y+1)/(y-1)). Example: y = 3 gives 4/2 = 2, which
        /// is about 6.02 dB. Any y from -1 up to but not including 1 makes the ratio zero or
        /// negative and throws ArgumentException. For y = 1 the double division gives infinity,
        /// which Convert.ToDecimal rejects with an OverflowException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static XYDataSeries CalculateReturnLoss(XYDataSeries series)
        {
            FrequencyLogMagnitudeSeries returnLossSeries = new FrequencyLogMagnitudeSeries("Return Loss");
            returnLossSeries.XUnit = series.XUnit;
            returnLossSeries.XLabel = series.XLabel;
            returnLossSeries.YUnit = "dB";
            returnLossSeries.YLabel = "Return Loss";

            for (int i = 0; i < series.Count; i++)
            {
                double value = (Convert.ToDouble(series.GetY(i) + 1)) / (Convert.ToDouble(series.GetY(i) - 1));

                if (value <= 0)
                {
                    throw new ArgumentException("Unable to calculate return loss. Input data produces \ninvalid input for logarithm function.");
                }

                double decibel = 20 * Math.Log10(value);
                returnLossSeries.Add(series.GetX(i), Convert.ToDecimal(decibel));
            }

            return returnLossSeries;
        }

        /// <summary>
        /// True when the factor set exists and reports itself as not empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsDataAvailable(FactorData factorData)
        {
            return factorData != null && !factorData.IsEmpty();
        }

        /// <summary>
        /// Only the first entry of the list is inspected, and its default series must have more
        /// than one point. A list whose first entry has a single point counts as unavailable even
        /// if later entries hold data.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool IsDataAvailable(List<FactorData> factorData)
        {
            return factorData != null && factorData.Count > 0 && factorData[0].GetDefaultSeries() != null && ((XYDataSeries)(factorData[0].GetDefaultSeries())).Count > 1;
        }

        /// <summary>
        /// Converts a dBm site trace into field strength in dBuV/m by adding 107, the antenna
        /// factor and the sum of all cable losses at each frequency. It returns null when the site
        /// data is already in dBuV/m, when no antenna factor is available, or when the site unit is
        /// anything other than dBm. With cable losses present but no antenna factor, a message box
        /// is also shown before null is returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static FrequencyLogMagnitudeSeries ComputeFieldStrength(FrequencyLogMagnitudeSeries siteData, FactorData antenaFactorData, List<FactorData> cableLossFactorData)
        {
            if (siteData.AmplitudeUnit == LogUnit.dBuVperm)
            {
                return null;
            }

            // Cable-loss availability is judged by IsDataAvailable, which looks only at the first
            // list entry, while the loop below sums every non-empty entry.
            bool isCableLossFactor = IsDataAvailable(cableLossFactorData);

            if (!IsDataAvailable(antenaFactorData))
            {
                if (isCableLossFactor)
                {
                    System.Windows.MessageBox.Show("If cable loss factor is set but no antenna factor is set then the fieldstrength can't be calculated.");
                }
                return null;
            }
            if (siteData.AmplitudeUnit == LogUnit.dBm)
            {
                FrequencyLogMagnitudeSeries result;
                result = new FrequencyLogMagnitudeSeries(siteData.Name, siteData.FrequencyUnit, LogUnit.dBuVperm);
                result.YLabel = "Field Strength";

                for (int i = 0; i < siteData.Count; i++)
                {
                    FrequencyMagnitude frequency;
                    LogMagnitude antennaFactor;

                    frequency = siteData.GetFrequencyMagnitude(i);
                    antennaFactor = antenaFactorData.GetValueForFrequency(frequency);

                    // Frequencies that have no antenna factor are skipped, so the result can have
                    // fewer points than the site data.
                    if (antennaFactor != null)
                    {
                        // Cable losses that are missing at a frequency add nothing to the sum.
                        // Example: site -60 dBm, antenna factor 12 and cable losses 1.5 and 0.5
                        // give -60 + 107 + 12 + 2 = 61.
                        decimal? sumCableLoss = 0;
                        if (cableLossFactorData != null)
                        {
                            foreach (FactorData cableLossFactor in cableLossFactorData)
                            {
                                if (!cableLossFactor.IsEmpty())
                                {
                                    LogMagnitude cableLoss = cableLossFactor.GetValueForFrequency(frequency);
                                    if (cableLoss != null)
                                    {
                                        sumCableLoss += cableLoss.Value;
                                    }
                                }
                            }
                        }

                        decimal siteLevel = siteData.GetY(i) + 107;
                        decimal? antennaFactorInvert = antennaFactor.Value;

                        // If the antenna factor's Value is null, the nullable sum is null and
                        // reading .Value on the next line throws InvalidOperationException.
                        decimal? resultLevel = siteLevel + antennaFactorInvert + sumCableLoss;
                        result.Add(siteData.GetX(i), resultLevel.Value);
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Adds the summed cable losses at each frequency to the site level and keeps the site's
        /// units. It returns null for dBuV/m data or when the first cable-loss entry has fewer than
        /// two points. Unlike ComputeFieldStrength, every site point is kept; frequencies with no
        /// cable loss add 0. Example: level 40 with losses 1.2 and 0.8 gives 42.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static FrequencyLogMagnitudeSeries ComputeLevel(FrequencyLogMagnitudeSeries siteData, List<FactorData> cableLossFactorData)
        {
            if (siteData.AmplitudeUnit == LogUnit.dBuVperm)
            {
                return null;
            }

            if (!IsDataAvailable(cableLossFactorData))
            {
                return null;
            }

            FrequencyLogMagnitudeSeries result;
            result = new FrequencyLogMagnitudeSeries(siteData.Name, siteData.FrequencyUnit, siteData.AmplitudeUnit);
            result.YLabel = "Level";

            for (int i = 0; i < siteData.Count; i++)
            {
                FrequencyMagnitude frequency;
                frequency = siteData.GetFrequencyMagnitude(i);
                decimal? sumCableLoss = 0;
                foreach (FactorData cableLossFactor in cableLossFactorData)
                {
                    if (!cableLossFactor.IsEmpty())
                    {
                        LogMagnitude cableLoss = cableLossFactor.GetValueForFrequency(frequency);
                        if (cableLoss != null)
                        {
                            sumCableLoss += cableLoss.Value;
                        }
                    }
                }
                decimal siteLevel = siteData.GetY(i);
                decimal? resultLevel = siteLevel + sumCableLoss;
                result.Add(siteData.GetX(i), resultLevel.Value);
            }
            return result;
        }

        /// <summary>
        /// Adds a factor set's value at each frequency to a dBuV or dBm trace and keeps the trace's
        /// name and units. The input is returned unchanged when it is null or empty, when
        /// factorData is null, or when its unit is neither of those two.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static FrequencyLogMagnitudeSeries AddFactor(FrequencyLogMagnitudeSeries series, FactorData factorData)
        {
            FrequencyLogMagnitudeSeries addFactorSeries;

            LogUnit resultUnit;

            if (series != null && series.Count != 0 && factorData != null)
            {
                resultUnit = series.AmplitudeUnit;
                if (resultUnit == LogUnit.dBuV)
                {
                    // Both unit branches fetch the same default series. It is used only for the
                    // frequency-range check below, while the values themselves are looked up per
                    // frequency through GetValueForFrequency.
                    addFactorSeries = (FrequencyLogMagnitudeSeries)factorData.GetDefaultSeries();
                }
                else if (resultUnit == LogUnit.dBm)
                {
                    addFactorSeries = (FrequencyLogMagnitudeSeries)factorData.GetDefaultSeries();
                }
                else
                {
                    return series;
                }

                // Compares only the first and last points, in MHz, so the check relies on both
                // series being in ascending frequency order. Example: a trace from 30 to 1000 MHz
                // against factors from 80 to 1000 MHz throws, because 30 is less than 80.
                if ((series.GetFrequency(0, FrequencyUnit.MHz) < addFactorSeries.GetFrequency(0, FrequencyUnit.MHz)) ||
                    (series.GetFrequency(series.Count - 1, FrequencyUnit.MHz) > addFactorSeries.GetFrequency(addFactorSeries.Count - 1, FrequencyUnit.MHz)))
                {

                    FactorDataType factorDataType = factorData.FactorType;

                    throw new ArgumentException(factorDataType.ToString() + ": " + factorData.Name + " doesn’t cover measurement frequency range.");
                }

                FrequencyLogMagnitudeSeries result;
                result = new FrequencyLogMagnitudeSeries(series.Name, series.FrequencyUnit, series.AmplitudeUnit);
                for (int i = 0; i < series.Count; i++)
                {
                    FrequencyMagnitude frequency;
                    LogMagnitude antennaFactor;
                    decimal? antennaFactorInvert;

                    decimal siteLevel;

                    frequency = (FrequencyMagnitude)series.GetFrequencyMagnitude(i);
                    antennaFactor = (LogMagnitude)factorData.GetValueForFrequency(frequency);
                    // Frequencies with no factor value are left out of the result, while a factor
                    // whose Value is null still adds a point with a null level. Example: level 40
                    // plus factor 12 gives 52.
                    if (antennaFactor != null)
                    {
                        siteLevel = series.GetY(i);
                        antennaFactorInvert = antennaFactor.Value;
                        decimal? resultLevel;
                        if (antennaFactorInvert.HasValue)
                        {
                            resultLevel = siteLevel + antennaFactorInvert.GetValueOrDefault();
                        }
                        else
                        {
                            resultLevel = null;
                        }
                        result.Add(new FrequencyLogMagnitudeItem(frequency, new LogMagnitude(resultLevel, resultUnit)));
                    }
                }
                return result;
            }
            return series;
        }

        /// <summary>
        /// Decides whether two X values with their unit texts are the same point. Traces in
        /// different frequency units can then be paired, while identical unit texts need exactly
        /// equal numbers.
        /// </summary>
        private class DomainComparer
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool Equal(decimal x1, string unit1, decimal x2, string unit2)
            {
                if (unit1 == unit2)
                {
                    return x1 == x2;
                }

                // When the unit texts differ, equal raw numbers are treated as different points,
                // since the same number in two different units is not the same frequency.
                if (x1 == x2)
                {
                    return false;
                }

                FrequencyUnit frequencyUnit1;
                FrequencyUnit frequencyUnit2;
                // Returns false when either unit text does not parse as a FrequencyUnit name; this
                // overload of Enum.TryParse is case-sensitive.
                if (!Enum.TryParse<FrequencyUnit>(unit1, out frequencyUnit1) ||
                    !Enum.TryParse<FrequencyUnit>(unit2, out frequencyUnit2))
                {
                    return false;
                }

                // Both values are converted to the default frequency unit and compared there; the
                // comparison is exact, with no tolerance.
                decimal? value1 = new FrequencyMagnitude(x1, unit1).ValueInDefaultUnit;
                decimal? value2 = new FrequencyMagnitude(x2, unit2).ValueInDefaultUnit;
                return value1 == value2;
            }
        }
    }
}
