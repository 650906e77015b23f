/*
 * Holds a dual antenna factor data set: four named frequency series plus a list of text key/value
 * settings, and it checks both whenever they are replaced. InitDefaults fills the series HL, HU,
 * VL and VU and a default settings list directly through the base properties. The overridden
 * setters reject a new value unless the TX heights and the measurement distance parse and each of
 * the four series is present in the expected unit. Position codes are mapped to series by their
 * first two letters and to TX heights by polarization and level. The getters read heights and
 * distances back out of the stored settings.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class DAF_OATS : FactorData
    {
        #region Fields
        /// <summary>
        /// Key of the measurement distance entry, shared by CreateDataInfo, the DataInfo check and
        /// GetTXDistance so that all three agree.
        /// </summary>
        public const string TX_MeasurementDistance = "Measurement Distance";
        #endregion

        #region Properties

        /// <summary>
        /// Amplitude unit of the default series and the unit that each checked series must carry; a
        /// derived class that overrides it changes both.
        /// </summary>
        protected virtual LogUnit Unit { get { return LogUnit.dBV; } }

        [DataMember]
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
                    // Parses the TX height for every position the enum defines. Positions not
                    // listed in the GetTXHeight switch yield null without reading anything, and
                    // any exception from a height that cannot be read or parsed is rewrapped
                    // below.
                    foreach (NSASACPositions nsasacPosition in
                        Enum.GetValues(typeof(NSASACPositions)))
                    {
                        GetTXHeight(value, nsasacPosition);
                    }

                    // Like the heights, the distance is read from the incoming value and must
                    // parse.
                    WritableKeyValuePair<string, string> distance =
                        value.GetPair(DAF_OATS.TX_MeasurementDistance);
                    if (distance == null)
                    {
                        throw new ArgumentException("Transmit antenna distance is missing");
                    }
                    // Constructed only so that a value failing to parse raises an exception here;
                    // the result is discarded.
                    new DistanceMagnitude(distance.Value);
                }
                catch (Exception ex)
                {
                    // Any failure, including the missing-distance exception above, becomes the
                    // inner exception of this one, and the stored DataInfo stays unchanged.
                    throw new ArgumentException(
                        "Invalid " + this.Name + " info data. See help for correct format.", ex);
                }

                // Reached only after every check has passed, so a rejected value is never stored.
                base.DataInfo = value;
            }
        }

        [DataMember]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get
            {
                return base.DataSeriesCollection;
            }
            set
            {
                // Counts the centre positions whose series is found with the right unit; all four
                // must pass, and extra series in the list are allowed.
                int unitCount = 0;

                NSASACPositions[] nsasacPositions =
                {
                    NSASACPositions.HLC, NSASACPositions.HUC, NSASACPositions.VLC, NSASACPositions.VUC
                };
                // Each position is matched by its first two letters, so HLC finds the series named
                // HL. Only the first series with that name is checked.
                foreach (NSASACPositions nsasacPostion in nsasacPositions)
                {
                    FrequencyLogMagnitudeSeries series =
                        this.GetSeries(value, nsasacPostion);
                    if (series != null && series.AmplitudeUnit == this.Unit)
                    {
                        unitCount++;
                    }
                }

                if (unitCount != nsasacPositions.Length)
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
        /// Writes through the base properties, so the validating setters above do not run on the
        /// defaults; the series are set before the settings.
        /// </summary>
        protected override void InitDefaults()
        {
            List<FrequencyLogMagnitudeSeries> list = new List<FrequencyLogMagnitudeSeries>();

            list.Add(new FrequencyLogMagnitudeSeries(
                "HL", FrequencyUnit.MHz, this.Unit));
            list.Add(new FrequencyLogMagnitudeSeries(
                "HU", FrequencyUnit.MHz, this.Unit));
            list.Add(new FrequencyLogMagnitudeSeries(
                "VL", FrequencyUnit.MHz, this.Unit));
            list.Add(new FrequencyLogMagnitudeSeries(
                "VU", FrequencyUnit.MHz, this.Unit));
            
            base.DataSeriesCollection = list;
            base.DataInfo = this.CreateDataInfo();
        }

        /// <summary>
        /// Default settings. The TX height and distance keys must match those read by GetTXHeight
        /// and GetTXDistance, because the DataInfo setter parses them. Entries such as the model
        /// names are never parsed by the checks.
        /// </summary>
        protected virtual KeyValuePairList<string, string> CreateDataInfo()
        {
            KeyValuePairList<string, string> list = new KeyValuePairList<string, string>();
            list.Add("Title", "Dual Antenna Factor");
            list.Add("TX Antenna Model", "");
            list.Add("TX Serial Number", "");
            list.Add("RX Antenna Model", "");
            list.Add("RX Serial Number", "");
            list.Add("TX Height Horizontal Lower", "100cm");
            list.Add("TX Height Horizontal Upper", "200cm");
            list.Add("TX Height Vertical Lower", "100cm");
            list.Add("TX Height Vertical Upper", "150cm");
            list.Add("RX Height Lower", "1m");
            list.Add("RX Height Upper", "4m");
            list.Add("Calibration Date", "");
            list.Add(DAF_OATS.TX_MeasurementDistance, "4m");
            list.Add("Frequency Range", "");
            list.Add("Remark", "");
            return list;
        }

        public DistanceMagnitude GetTXHeight(NSASACPositions nsasacPosition)
        {
            return GetTXHeight(this.DataInfo, nsasacPosition);
        }

        /// <summary>
        /// Maps a position to a TX height entry by its polarization and level letters. The last
        /// letter does not matter, so VUF and VUC both read TX Height Vertical Upper. Positions
        /// that are not listed return null.
        /// </summary>
        protected DistanceMagnitude GetTXHeight(KeyValuePairList<string, string> list, NSASACPositions nsasacPosition)
        {
            switch (nsasacPosition)
            {
                case NSASACPositions.HLC:
                case NSASACPositions.HLF:
                case NSASACPositions.HLR:
                case NSASACPositions.HLL:
                case NSASACPositions.HLB:
                    return new DistanceMagnitude(list.GetPair("TX Height Horizontal Lower").Value);
                case NSASACPositions.HUC:
                case NSASACPositions.HUF:
                case NSASACPositions.HUR:
                case NSASACPositions.HUL:
                case NSASACPositions.HUB:
                    return new DistanceMagnitude(list.GetPair("TX Height Horizontal Upper").Value);
                case NSASACPositions.VLC:
                case NSASACPositions.VLF:
                case NSASACPositions.VLR:
                case NSASACPositions.VLL:
                case NSASACPositions.VLB:
                    return new DistanceMagnitude(list.GetPair("TX Height Vertical Lower").Value);
                case NSASACPositions.VUC:
                case NSASACPositions.VUF:
                case NSASACPositions.VUR:
                case NSASACPositions.VUL:
                case NSASACPositions.VUB:
                    return new DistanceMagnitude(list.GetPair("TX Height Vertical Upper").Value);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null only when the distance entry is absent; otherwise the stored text is parsed
        /// into a new DistanceMagnitude on each call.
        /// </summary>
        public DistanceMagnitude GetTXDistance()
        {
            WritableKeyValuePair<string, string> pair =
                this.DataInfo.GetPair(DAF_OATS.TX_MeasurementDistance);

            if (pair == null)
            {
                return null;
            }

            return new DistanceMagnitude(pair.Value);
        }

        /// <summary>
        /// The DataInfo setter does not parse the RX heights, so these getters may be the first
        /// place a bad RX value is parsed.
        /// </summary>
        public DistanceMagnitude GetRXHeightLower()
        {
            WritableKeyValuePair<string, string> pair =
                this.DataInfo.GetPair("RX Height Lower");

            if (pair == null)
            {
                return null;
            }

            return new DistanceMagnitude(pair.Value);
        }

        public DistanceMagnitude GetRXHeightUpper()
        {
            WritableKeyValuePair<string, string> pair =
                this.DataInfo.GetPair("RX Height Upper");

            if (pair == null)
            {
                return null;
            }

            return new DistanceMagnitude(pair.Value);
        }

        public FrequencyLogMagnitudeSeries GetSeries(NSASACPositions nsasacPosition)
        {
            return this.GetSeries(this.DataSeriesCollection, nsasacPosition);
        }

        /// <summary>
        /// Compares the upper-cased series name with the first two letters of the upper-cased
        /// position name, so HUR matches a series named hu or HU. Unnamed series are skipped, the
        /// first match wins, and the result is null when nothing matches.
        /// </summary>
        protected FrequencyLogMagnitudeSeries GetSeries(
            List<FrequencyLogMagnitudeSeries> list, NSASACPositions nsasacPosition)
        {
            foreach (FrequencyLogMagnitudeSeries series in list)
            {
                if (String.IsNullOrEmpty(series.Name))
                {
                    continue;
                }

                if (series.Name.ToUpper() ==
                    nsasacPosition.ToString().ToUpper().Substring(0, 2))
                {
                    return series;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when Utils.GetFactorData finds nothing in the list. It throws when factor
        /// data exists but has no series starting with the position id returned by GetPolLevelPos.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetFactorDataForPosition(
            string posId, List<FactorData> list)
        {
            FactorData factorData = Utils.GetFactorData(list);

            if (factorData == null)
            {
                return null;
            }

            posId = NSASACPositionUtils.GetPolLevelPos(posId);

            FrequencyLogMagnitudeSeries series =
                factorData.GetSeriesStartingWith(posId);

            if (series == null)
            {
                throw new ArgumentException(
                    "No Site Reference factor data for position " + posId);
            }

            return series;
        }
        #endregion
    }
}
