/*
 * Holds a theoretical factor data set: three frequency series named X, Y and Z plus a list of text
 * settings, and it checks both whenever they are replaced. InitDefaults sets the series and a
 * default settings list directly through the base properties, so the checks do not run on them.
 * The DataInfo setter requires the RX height, TX height and measurement distance entries. The
 * DataSeriesCollection setter requires all three series in the class's amplitude unit. The getters
 * parse heights and the distance from the stored settings on each call and return null when an
 * entry is absent.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class Theoretical_NSIL : FactorData
    {
        #region Fields

        /// <summary>
        /// Keys shared by CreateDataInfo, the DataInfo check and the getters, so that all of them
        /// look up the same entries.
        /// </summary>
        public const string TX_MeasurementDistance = "Measurement Distance";
        public const string TX_Height = "TX Height";
        public const string RX_Height = "RX Height";

        #endregion

        #region Public Properties

        /// <summary>
        /// Amplitude unit of the default series and the unit the DataSeriesCollection setter
        /// requires of X, Y and Z; overriding it changes both.
        /// </summary>
        protected virtual LogUnit Unit { get { return LogUnit.dBuVperm; } }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Uses the base properties, so the validating setters below are skipped and the empty
        /// default heights and distance are stored unchecked.
        /// </summary>
        protected override void InitDefaults()
        {
            List<FrequencyLogMagnitudeSeries> list = new List<FrequencyLogMagnitudeSeries>();

            list.Add(new FrequencyLogMagnitudeSeries(
                "X", FrequencyUnit.MHz, this.Unit));
            list.Add(new FrequencyLogMagnitudeSeries(
                "Y", FrequencyUnit.MHz, this.Unit));
            list.Add(new FrequencyLogMagnitudeSeries(
                "Z", FrequencyUnit.MHz, this.Unit));

            base.DataSeriesCollection = list;

            base.DataInfo = this.CreateDataInfo();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null when Utils.GetFactorData finds no factor data. It throws when factor data
        /// exists but has no series starting with the coordinate that GetCoordinate returns for
        /// posId.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetFactorDataForPosition(
            string posId, List<FactorData> list)
        {
            FactorData factorData = Utils.GetFactorData(list);

            if (factorData == null)
            {
                return null;
            }

            posId = NSAXYZLoopPositionUtils.GetCoordinate(posId);

            FrequencyLogMagnitudeSeries series =
                factorData.GetSeriesStartingWith(posId);

            if (series == null)
            {
                throw new ArgumentException(
                    "No factor data for position " + posId);
            }

            return series;
        }
        #endregion

        #region Properties
  
        [System.Runtime.Serialization.DataMember]
        public override KeyValuePairList<string, string> DataInfo
        {
            get
            {
                return base.DataInfo;
            }
            set
            {
                try
                {
                    // The checks read the incoming value, so a new value is checked before it is
                    // stored.
                    if (Theoretical_NSIL.GetDistance(value, Theoretical_NSIL.RX_Height) == null)
                    {
                        throw new ArgumentException("Receive antenna height is missing");
                    }
                    if (Theoretical_NSIL.GetDistance(value, Theoretical_NSIL.TX_Height) == null)
                    {
                        throw new ArgumentException("Transmit antenna height is missing");
                    }
                    if (Theoretical_NSIL.GetDistance(value, Theoretical_NSIL.TX_MeasurementDistance) == null)
                    {
                        throw new ArgumentException("Transmit antenna distance is missing");
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any failure, whether a missing entry or an unparsable value, so
                    // callers see a single ArgumentException and the old DataInfo stays in place.
                    throw new ArgumentException(
                        "Invalid " + this.Name + " info data. See help for correct format.", ex);
                }

                base.DataInfo = value;
            }
        }

        [System.Runtime.Serialization.DataMember]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get
            {
                return base.DataSeriesCollection;
            }
            set
            {
                // X, Y and Z must all be present with the expected unit. Only the first series
                // with each name is checked, and extra series are allowed.
                int unitCount = 0;

                string[] names = { "X", "Y", "Z" };
                foreach (string name in names)
                {
                    FrequencyLogMagnitudeSeries series = this.GetSeries(value, name);
                    if (series != null && series.AmplitudeUnit == this.Unit)
                    {
                        unitCount++;
                    }
                }

                if (unitCount != names.Length)
                {
                    throw new ArgumentException(
                        "Invalid " + this.Name + " data. See help for correct format.");
                }

                base.DataSeriesCollection = value;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The three distance entries default to empty. The DataInfo setter parses them, so a
        /// replacement list must carry values that DistanceMagnitude accepts.
        /// </summary>
        protected virtual KeyValuePairList<string, string> CreateDataInfo()
        {
            KeyValuePairList<string, string> list = new KeyValuePairList<string,string>();
            list.Add("Title", "Dual Antenna Factor");
            list.Add("TX Antenna Model", "");
            list.Add("TX Serial Number", "");
            list.Add("RX Antenna Model", "");
            list.Add("RX Serial Number", "");
            list.Add(Theoretical_NSIL.RX_Height, "");
            list.Add(Theoretical_NSIL.TX_Height, "");
            list.Add(Theoretical_NSIL.TX_MeasurementDistance, "");
            list.Add("Calibration Date", "");
            list.Add("Frequency Range", "");
            list.Add("Remark", "");
            return list;
        }

        /// <summary>
        /// Each getter parses the stored text again on every call; null means only that the entry
        /// is absent.
        /// </summary>
        public DistanceMagnitude GetRXHeight()
        {
            WritableKeyValuePair<string, string> pair =
                this.DataInfo.GetPair(Theoretical_NSIL.RX_Height);

            if (pair == null)
            {
                return null;
            }

            return new DistanceMagnitude(pair.Value);
        }

        public DistanceMagnitude GetTXHeight()
        {
            WritableKeyValuePair<string, string> pair =
                this.DataInfo.GetPair(Theoretical_NSIL.TX_Height);

            if (pair == null)
            {
                return null;
            }

            return new DistanceMagnitude(pair.Value);
        }

        public DistanceMagnitude GetTXDistance()
        {
            WritableKeyValuePair<string, string> pair = 
                this.DataInfo.GetPair(Theoretical_NSIL.TX_MeasurementDistance);

            if (pair == null)
            {
                return null;
            }

            return new DistanceMagnitude(pair.Value);
        }

        /// <summary>
        /// Performs the same lookup as the getters but on any list, which lets the DataInfo setter
        /// check a value before it is stored.
        /// </summary>
        private static DistanceMagnitude GetDistance(
            KeyValuePairList<string, string> info, string key)
        {
            WritableKeyValuePair<string, string> pair = info.GetPair(key);

            if (pair == null)
            {
                return null;
            }

            return new DistanceMagnitude(pair.Value);
        }

        /// <summary>
        /// positionName is compared as given against the upper-cased series name, so it must
        /// already be upper case; with X, a series named x matches. Unnamed series are skipped and
        /// the first match wins.
        /// </summary>
        protected FrequencyLogMagnitudeSeries GetSeries(
            List<FrequencyLogMagnitudeSeries> list, string positionName)
        {
            foreach (FrequencyLogMagnitudeSeries series in list)
            {
                if (String.IsNullOrEmpty(series.Name))
                {
                    continue;
                }

                if (series.Name.ToUpper() == positionName)
                {
                    return series;
                }
            }
            return null;
        }
        #endregion
    }
}
