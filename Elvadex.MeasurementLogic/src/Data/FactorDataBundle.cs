/*
 * Groups FactorData items into a named bundle and combines their default frequency/amplitude
 * series. GetIntersectingFactorData intersects and sums those series into one FactorData.
 * GetMinMaxAmplitudes finds the overall amplitude range. The GetMaxPowerLimit overloads walk the
 * shared frequency grid and pass each item's power rating and its value at every frequency to
 * AttenuatorsCalculation.GetPowerLimit, producing a MHz/dBm limit curve. GetBundleWithGivenSeries
 * builds a new bundle whose copies each hold one named series.
 */
using Elvadex.Common;
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Algo;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract] 
    public class FactorDataBundle : List<FactorData>
    {
        /// <summary>
        /// Also appears in the mixed-unit error message thrown by GetMinMaxAmplitudes.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        public FactorDataBundle()
        {

        }

        public FactorDataBundle(string name)
        {
            this.Name = name;         
        }

        public FactorData GetIntersectingFactorData()
        {
            // An empty bundle yields null, which GetMaxPowerLimit passes on to its caller as null.
            if (Count == 0)
                return null;

           FrequencyLogMagnitudeSeries intersectionSum = FrequencyLogMagnitudeSeries.GetIntersectionSum(GetDefaultSeries());
           // The result carries an empty property list; only the summed series is meaningful.
           KeyValuePairList<string, string> propertyList = new KeyValuePairList<string, string>();

            return new FactorData(intersectionSum, propertyList);
        }

        public List<FrequencyLogMagnitudeSeries> GetDefaultSeries()
        {
            List<FrequencyLogMagnitudeSeries> series = new List<FrequencyLogMagnitudeSeries>();
            // Items whose default series is null are left out, so the returned list can be shorter
            // than Count.
            foreach (var factorData in this.ToList())
            {
                var defaultSeries = factorData.GetDefaultSeries();
                if (defaultSeries != null)
                {
                    series.Add(defaultSeries);
                }
            }
            return series;
        }

        public Tuple<LogMagnitude, LogMagnitude> GetMinMaxAmplitudes()
        {
            // Starting at the extremes lets the first point replace both bounds.
            decimal min = decimal.MaxValue;
            decimal max = decimal.MinValue;

            var seriestList = GetDefaultSeries();

            // The first series fixes the unit; indexing throws if no item has a default series.
            LogUnit unit = seriestList[0].AmplitudeUnit;

            foreach (var series in seriestList)
            {
                // Every series must share that unit, since a min or max taken across different log
                // units would be meaningless.
                if (unit != series.AmplitudeUnit)
                {
                    throw new ArgumentException($"{this.Name} contains different amplitude unit series.");
                }

                for (int index = 0; index < series.Count; index++)
                {
                    min = Math.Min(series.GetY(index), min);
                    max = Math.Max(series.GetY(index), max);
                }
            }

            return new Tuple<LogMagnitude, LogMagnitude>(new LogMagnitude(min, unit), new LogMagnitude(max, unit));
        }

        /// <summary>
        /// startLimit is the same starting limit at every frequency, and reverse is forwarded
        /// unchanged to GetPowerLimit.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetMaxPowerLimit(double startLimit = double.MaxValue, bool reverse = true)
        {
            List<PowerMagnitude> attenuators = new List<PowerMagnitude>();
            foreach (var element in this)
            {
                // Uses the same filter as the gain loop below, so attenuators and gainValues stay
                // aligned by position.
                if (element.GetDefaultSeries() == null || element.GetDefaultSeries().Count == 0)
                    continue;

                // Devices that don't implement IMaxPowerLimited get a 10,000,000 uW (10 W) rating.
                IMaxPowerLimited maxPowerLimited = element.Device as IMaxPowerLimited;
                if (maxPowerLimited != null)
                    attenuators.Add(maxPowerLimited.MaxPower);
                else
                    attenuators.Add(new PowerMagnitude((decimal)10000000, PowerUnit.uW));
            }

            FactorData intersectingFactorData = GetIntersectingFactorData();

            if (intersectingFactorData == null)
                return null;

            FrequencyLogMagnitudeSeries intersection = intersectingFactorData.GetDefaultSeries();
            // The output is always in MHz and dBm, whatever units the inputs use.
            FrequencyLogMagnitudeSeries powerLimitSeries = new FrequencyLogMagnitudeSeries("Power limit") { FrequencyUnit = FrequencyUnit.MHz, AmplitudeUnit = LogUnit.dBm };

            for (int index = 0; index < intersection.Count; index++)
            {
                FrequencyMagnitude frequencyMagnitude = new FrequencyMagnitude(intersection.GetX(index), intersection.FrequencyUnit);
                // The x value is normalised to MHz; for example, a point at 1.5 GHz is stored as
                // 1500.
                decimal value = frequencyMagnitude.GetValue(FrequencyUnit.MHz).Value;

                List<LogMagnitude> gainValues = new List<LogMagnitude>();                
                foreach(FactorData factorData in this)
                {
                    if (factorData.GetDefaultSeries() == null || factorData.GetDefaultSeries().Count == 0)
                        continue;
                    gainValues.Add(factorData.GetValueForFrequency(frequencyMagnitude));                    
                }

                // Each point's limit combines the start limit with every item's rating and its
                // value at this frequency.
                var powerLimit = AttenuatorsCalculation.GetPowerLimit(startLimit, attenuators, gainValues, reverse);

                powerLimitSeries.Add(value, (decimal)powerLimit.TodBm());
            }

            return powerLimitSeries;
        }

        /// <summary>
        /// The start limit varies by frequency and is read from powerLimitSeries. That series also
        /// joins the intersection, so the output covers only frequencies shared by it and every
        /// item.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetMaxPowerLimit(FrequencyLogMagnitudeSeries powerLimitSeries, bool reverse = true)
        {
            List<PowerMagnitude> attenuators = new List<PowerMagnitude>();
            var series = new List<FrequencyLogMagnitudeSeries>();
            series.Add(powerLimitSeries);
            var intArray = new List<FrequencyAmplitudeInterpolation>();
            foreach (FactorData factorData in this.ToList())
            {
                // Unlike the other overload, no item is skipped here, and each item's series is
                // wrapped in an interpolator for the lookups below.
                FrequencyLogMagnitudeSeries frequencyLog = (FrequencyLogMagnitudeSeries)factorData.GetDefaultSeries(true);
                intArray.Add(new FrequencyAmplitudeInterpolation(frequencyLog));
                series.Add(frequencyLog);

                // Only Attenuator devices contribute their own MaxPower; any other device gets the
                // 10 W default.
                if(factorData.Device is Attenuator)
                    attenuators.Add(((Attenuator)factorData.Device).MaxPower);
                else
                    attenuators.Add(new PowerMagnitude((decimal)10000000, PowerUnit.uW));
            }
            // Null means no common frequency range was found, and null is returned.
            FrequencyLogMagnitudeSeries intersection = FrequencyLogMagnitudeSeries.GetIntersectionSum(series);

            if (intersection == null)
            {
                return null;
            }

            FrequencyAmplitudeInterpolation powerLimitInterpolation = new FrequencyAmplitudeInterpolation(powerLimitSeries);

            FrequencyLogMagnitudeSeries powerLimitSeries2 = new FrequencyLogMagnitudeSeries("Power limit") { FrequencyUnit = FrequencyUnit.MHz, AmplitudeUnit = LogUnit.dBm };

            for (int index = 0; index < intersection.Count; index++)
            {
                FrequencyMagnitude frequencyMagnitude = new FrequencyMagnitude(intersection.GetX(index), intersection.FrequencyUnit);
                decimal value = frequencyMagnitude.GetValue(FrequencyUnit.MHz).Value;
                // Reading .Value at the GetPowerLimit call throws InvalidOperationException if
                // this lookup has no value.
                decimal? startLimit = powerLimitInterpolation.GetValueForFrequency(frequencyMagnitude).ValueInDefaultUnit;

                List<LogMagnitude> gainValues = new List<LogMagnitude>();
                foreach (FrequencyAmplitudeInterpolation factorData in intArray)
                {                    
                    // The gains keep the item order, matching the attenuators list by position.
                    gainValues.Add(factorData.GetValueForFrequency(frequencyMagnitude));
                }

                var powerLimit = AttenuatorsCalculation.GetPowerLimit((double)startLimit.Value, attenuators, gainValues, reverse);
                powerLimitSeries2.Add(value, (decimal)powerLimit.TodBm());
            }

            return powerLimitSeries2;
        }

        /// <summary>
        /// Throws on the first item lacking the named series, so no partial bundle is returned. The
        /// new bundle's Name and DeviceName are left unset.
        /// </summary>
        public FactorDataBundle GetBundleWithGivenSeries(string seriesName)
        {
            FactorDataBundle factorDataBundle = new FactorDataBundle();
            foreach( FactorData factorData in this.ToList())
            {               
                FrequencyLogMagnitudeSeries series = (FrequencyLogMagnitudeSeries)factorData.GetSeries(seriesName);
                if (series == null)
                {
                    throw new ArgumentException("Series with name " + seriesName + " doesn't exists.");
                }

                FactorData copy = factorData.Copy<FactorData>(false);
                // The copy's series collection is emptied and then given only the requested
                // series.
                copy.DataSeriesCollection.Clear();
                copy.DataSeriesCollection.Add(series);
                factorDataBundle.Add(copy);
            }
            return factorDataBundle;
        }
    }
}
