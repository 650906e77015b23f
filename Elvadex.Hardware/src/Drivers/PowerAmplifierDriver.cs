/*
 * Maps frequencies to numbered device bands and joins per-band measured series into one series
 * over the requested bands. Device bands are read from device parameters whose key starts with
 * BAND, and GetBandNumber picks the band that contains a frequency. PerformBandSelection sends
 * SetBand only when the resolved band differs from _currentBand, which Start resets to -1 along
 * with storing the requested bands. CompileSeries walks the requested bands, taking samples from
 * the start and end band series and interpolated edge points, and carries the series list, output
 * unit and growing result through its static helpers in a CompileState.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

#endregion

namespace Elvadex.Hardware.Drivers
{
    /// <summary>
    /// Defines base methods for sweep operations for power amplifier.
    /// </summary>
    public abstract class PowerAmplifierDriver : PowerDriver
    {
        public const string Displayname = "Power Amplifier";

public override string DeviceTypeName { get { return Displayname; } }

        #region Private Members

        private List<FrequencyBand> _FrequencyBandsToMeasure;
        /// <summary>
        /// Band last sent through SetBand; -1 after Start, so the next PerformBandSelection sends
        /// any resolved band other than -1.
        /// </summary>
        private int _currentBand;

        #endregion

        public abstract void Init();

        public abstract void SetFrequency(FrequencyMagnitude frequency);

        protected abstract void SetBand(IDeviceParameter parameter);

        #region Public Member

protected List<FrequencyBand> FrequencyBandsToMeasure { get { return _FrequencyBandsToMeasure; } private set { _FrequencyBandsToMeasure = value; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
public virtual void Start(FrequencyRange frequencyRange, List<FrequencyBand> frequencyBands = null)
        {
            FrequencyBandsToMeasure = frequencyBands;
            _currentBand = -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
protected virtual List<FrequencyBand> GetDeviceBands()
        {
            List<FrequencyBand> ret = new List<FrequencyBand>();

            // A key such as BAND + " 3" whose value is a FrequencyRange yields band 3 spanning its
            // Min..Max. Keys whose suffix does not parse as an integer, or whose value is not a
            // FrequencyRange, are skipped, and the list keeps the parameters' enumeration order.
            foreach (KeyValuePair<string, IDeviceParameter> kvp in DeviceParameters.Parameters)
            {
                if (kvp.Key.StartsWith(BAND))
                {
                    var freqRange = kvp.Value as FrequencyRange;

                    int bandNumber;
                    if (freqRange != null && Int32.TryParse(kvp.Key.Substring(BAND.Length).Trim(), out bandNumber))
                    {
                        ret.Add(new FrequencyBand(new FrequencyMagnitude(freqRange.Min), new FrequencyMagnitude(freqRange.Max), bandNumber));
                    }
                }
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
private int GetBandNumber(FrequencyMagnitude frequency, List<FrequencyBand> frequencyBandsToMeasure)
        {           
            double freq = frequency.DoubleValueInDefaultUnit;
            List<FrequencyBand> deviceBandsRange = GetDeviceBands();
            // Sorts ascending by start frequency so the index searches below and the first-match
            // lookup at the end see bands from low to high. A null start compares false both ways
            // and so counts as equal.
            deviceBandsRange.Sort(delegate(FrequencyBand band1, FrequencyBand band2)
            {
                decimal? a, b;
                a = band1.StartFrequency.ValueInDefaultUnit;
                b = band2.StartFrequency.ValueInDefaultUnit;
                if (a > b)
                {
                    return 1;
                }
                if (a < b)
                {
                    return -1;
                }
                return 0;
            });
            if (frequencyBandsToMeasure != null && frequencyBandsToMeasure.Count > 0)
            {                
                // An entry with an explicit band number that contains the frequency wins outright;
                // Band == -1 means no band is given, so the search continues below.
                foreach (var band in frequencyBandsToMeasure)
                {
                    if (band.StartFrequency.DoubleValueInDefaultUnit <= freq && freq <= band.StopFrequency.DoubleValueInDefaultUnit)
                    {
                        if (band.Band != -1)
                        {
                            return band.Band;
                        }
                    }
                }

                // The first entry's start and the last entry's stop are taken as the whole
                // measured span, so the requested list is expected to be in ascending order.
                double freqStart = frequencyBandsToMeasure[0].StartFrequency.DoubleValueInDefaultUnit;
                double freqEnd = frequencyBandsToMeasure[frequencyBandsToMeasure.Count - 1].StopFrequency.DoubleValueInDefaultUnit;
                int startBand = -1, endBand = -1;
                // Leaves startBand at the last sorted index whose start is at or below the span
                // start. With device bands 1: 10–100, 2: 90–500 and 3: 450–1000 MHz and a span of
                // 95–600, startBand becomes index 1.
                for (int i = 0; i < deviceBandsRange.Count; i++)
                {
                    if (freqStart >= deviceBandsRange[i].StartFrequency.DoubleValueInDefaultUnit)
                    {
                        startBand = i;
                    }
                }
                if (startBand > -1)
                {
                    // From startBand upward, endBand ends at the last index whose stop reaches the
                    // span end. In the example, only index 2 (stop 1000) covers 600.
                    for (int i = startBand; i < deviceBandsRange.Count; i++)
                    {
                        if (freqEnd <= deviceBandsRange[i].StopFrequency.DoubleValueInDefaultUnit)
                        {
                            endBand = i;
                        }
                    }
                }

                if (startBand == -1 || endBand == -1)
                {
                    throw new ArgumentException("Device bands doesn't cover the measured frequency range.");
                }

                // Keeps only sorted indexes startBand..endBand. In the example this is bands 2 and
                // 3, so 95 MHz resolves to band 2 even though band 1 also covers it.
                deviceBandsRange = deviceBandsRange.GetRange(startBand, endBand - startBand + 1);
            }

            // Where bands overlap, the first one in ascending start order is returned.
            foreach (var band in deviceBandsRange)
            {
                if (band.StartFrequency.DoubleValueInDefaultUnit <= freq 
                    && freq <= band.StopFrequency.DoubleValueInDefaultUnit)
                {
                    return band.Band;
                }
            }
            throw new System.ArgumentException("Frequency " + frequency.ValueAsString + " is not in the device bands range.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
protected void PerformBandSelection(FrequencyMagnitude frequency)
        {
            int band=0;
            band = GetBandNumber(frequency, FrequencyBandsToMeasure);
            // Skips SetBand when the device is already on this band, so stepping through
            // frequencies in one band switches hardware once.
            if (_currentBand != band)
            {
                SetBand(new IntegerParameter(BAND, band));
                _currentBand = band;
            }
        }

        /// <summary>
        /// Bundles the inputs and output of one CompileSeries call and is passed by ref to the
        /// static helpers, so every helper adds to the same result series.
        /// </summary>
        private struct CompileState
        {
            public List<FrequencyLogMagnitudeSeries> seriesList;
            public FrequencyUnit freqUnit;
            public FrequencyLogMagnitudeSeries ret;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            var ret = base.GetPowerSeries();
            // Drops the first series returned by the base class. The base list must not be empty,
            // or RemoveAt throws.
            ret.RemoveAt(0);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
public override List<FrequencyLogMagnitudeSeries> GetGainSeries()
        {
            var ret = base.GetGainSeries();
            ret.RemoveAt(0);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
public FrequencyLogMagnitudeSeries CompileSeries(List<FrequencyLogMagnitudeSeries> seriesList, List<FrequencyBand> frequencyBandsToMeasure)
        {
            var state = default(CompileState);
            state.seriesList = seriesList;
            // The result uses MHz and dBm. CheckAndAddValue converts edge frequencies to this unit
            // before adding them.
            state.freqUnit = FrequencyUnit.MHz;
            state.ret = new FrequencyLogMagnitudeSeries(state.freqUnit, LogUnit.dBm);
            // The list must not be null. Each band gets an interpolated point at its start and
            // stop with measured samples strictly between them. A band that crosses device bands
            // uses only the bands resolved at its two edges.
            foreach (var band in frequencyBandsToMeasure)
            {
                int startBand = GetBandNumber(band.StartFrequency, frequencyBandsToMeasure);
                int endBand = GetBandNumber(band.StopFrequency, frequencyBandsToMeasure);
                // Both edges fall in one device band, so one series supplies every point.
                if (startBand == endBand)
                {
                    CheckAndAddValue(band.StartFrequency, startBand, ref state);
                    FrequencyLogMagnitudeSeries serie = GetBandSeries(startBand, ref state);
                    decimal startValue = band.StartFrequency.GetValue(serie.FrequencyUnit).Value;
                    decimal endValue = band.StopFrequency.GetValue(serie.FrequencyUnit).Value;
                    for (int i = 0; i < serie.Count; i++)
                    {
                        decimal x = serie.GetX(i);
                        if (x > startValue && x < endValue)
                        {
                            state.ret.Add(x, serie.GetY(i));
                        }
                    }
                    CheckAndAddValue(band.StopFrequency, startBand, ref state);
                }
                else
                {
                    FrequencyLogMagnitudeSeries startBandSerie = GetBandSeries(startBand, ref state);
                    CheckAndAddValue(band.StartFrequency, startBand, ref state);
                    decimal startValue = band.StartFrequency.GetValue(startBandSerie.FrequencyUnit).Value;
                    decimal endValue = band.StopFrequency.GetValue(startBandSerie.FrequencyUnit).Value;
                    for (int i = 0; i < startBandSerie.Count; i++)
                    {
                        decimal x = startBandSerie.GetX(i);
                        if (x > startValue && x < endValue)
                        {
                            state.ret.Add(x, startBandSerie.GetY(i));
                        }
                    }

                    FrequencyLogMagnitudeSeries endBandSerie = GetBandSeries(endBand, ref state);
                    // Starts the end band's samples after the start band series' highest frequency
                    // so x keeps rising. If the start band series ends at 500 and the end band has
                    // samples at 480 and 520, only 520 is added.
                    startValue = startBandSerie.MaxFrequencyValue;
                    endValue = band.StopFrequency.GetValue(endBandSerie.FrequencyUnit).Value;
                    for (int i = 0; i < endBandSerie.Count; i++)
                    {
                        decimal x = endBandSerie.GetX(i);
                        if (x > startValue && x < endValue)
                        {
                            state.ret.Add(x, endBandSerie.GetY(i));
                        }
                    }
                    // The stop point is interpolated from the end band, because the stop frequency
                    // lies there.
                    CheckAndAddValue(band.StopFrequency, endBand, ref state);
                }
            }
            return state.ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static FrequencyLogMagnitudeSeries GetBandSeries(int bandNumber, ref CompileState state)
        {
            // Band numbers are 1-based: band 1 maps to seriesList[0]. A number above the list
            // count gets a descriptive ArgumentException.
            if (bandNumber > state.seriesList.Count)
            {
                throw new System.ArgumentException(String.Format("No series can be found for band {0}", bandNumber));
            }
            return state.seriesList[bandNumber - 1];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckAndAddValue(object frequency, int bandNumber, ref CompileState state)
        {
            decimal yValue;
            FrequencyLogMagnitudeSeries bandSerie;
            decimal? temp, temp2;
            // The argument must be a DecimalMagnitude<FrequencyUnit>, or the cast throws
            // InvalidCastException. yValue holds the frequency in the result unit and becomes the
            // new point's x.
            temp2 = ((DecimalMagnitude<FrequencyUnit>)frequency).GetValue(state.freqUnit);
            yValue = temp2.Value;
            // Prevents a duplicate point where one band's stop equals the next band's start. For
            // example, bands 100–200 and 200–300 yield a single point at 200.
            if (state.ret.Count > 0 && state.ret.GetX(state.ret.Count - 1) == yValue)
            {
                return;
            }
            bandSerie = GetBandSeries(bandNumber, ref state);
            temp2 = ((DecimalMagnitude<FrequencyUnit>)frequency).GetValue(bandSerie.FrequencyUnit);
            // Interpolates the level in the band series' own frequency unit. A null result means
            // the frequency lies outside that series, which is reported as an
            // ArgumentOutOfRangeException.
            temp = bandSerie.GetYInterpolated(temp2.Value);
            if (!temp.HasValue)
            {
                throw new System.ArgumentOutOfRangeException(String.Format("Series for band {0}, doen't contains frequency {1}, check band settings.", bandNumber, frequency));
            }
            state.ret.Add(yValue, temp.Value);
        }

        #endregion




    }
}
