using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Win32;
using System.Xml.Serialization;
using System;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Data
{
    /// <summary>
    /// Type safe factor data for generic type T.
    /// </summary>
    /// <typeparam name="T">Type of stored series.</typeparam>
    [Serializable]
	[DataContract]
    public abstract class FactorDataGeneric<T> where T : XYDataSeries
    {
        private static readonly Color DefaultSeriesColor = Color.Blue;
        private static readonly Color OtherSeriesColor = Color.DarkGreen;

        /// <summary>
        /// Factor data is locked when it comes from current measurement.
        /// </summary>  
        [DataMember]
        public bool IsLocked { get; set; }
        [DataMember]
        public bool IsSeriesSelectionNotAllowed { get; set; }

        [DataMember(Name = "DataInfo")] 
        private KeyValuePairList<string, string> _dataInfo;

        [DataMember(Name = "DataSeriesCollection")] 
        private List<T> _dataSeriesCollection;

        [DataMember] 
        private int _defaultSeriesIndex;

        /// <summary>
        /// Name of the factor data type.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// File with data.
        /// </summary>
        [DataMember]
        public string File { get; set; }

        /// <summary>
        /// Test serie contains measured data.
        /// All other series are masks or correction factors.
        /// </summary>
        public virtual List<T> DataSeriesCollection
        {
            get { return _dataSeriesCollection; }
            set { _dataSeriesCollection = value; }
        }

        /// <summary>
        /// Device which is associated with this factor data (can be null).
        /// </summary>
        [DataMember]
        public DeviceUnderTest Device
        {
            get { return _deviceUnderTest; }
            set { _deviceUnderTest = value; }
        }
        private DeviceUnderTest _deviceUnderTest;


        /// <summary>
        /// Index of the default display serie.
        /// </summary>
        public int DefaultSeriesIndex
        {
            get { return _defaultSeriesIndex; }
            set
            {
                // Setting the index also recolours every series: the one at the index blue, all
                // others dark green. A value out of range is stored as is and leaves all series
                // dark green.
                _defaultSeriesIndex = value;
                for (var i = 0; i < DataSeriesCollection.Count; i++)
                {
                    var s = DataSeriesCollection[i];
                    if (_defaultSeriesIndex == i)
                        s.Color = DefaultSeriesColor;
                    else
                        s.Color = OtherSeriesColor;
                }
            }
        }

        /// <summary>
        /// Information about this data as key/value pairs.
        /// </summary>
        public virtual KeyValuePairList<string, string> DataInfo
        {
            get { return _dataInfo; }
            set { _dataInfo = value; }
        }

        public string HowToImportTextKey
        {
            get { return _howToImportTextKey; }
            set { _howToImportTextKey = value; }
        }

        [DataMember] 
        private string _howToImportTextKey = "How_import_factor_file";

        /// <summary>
        /// Clear data including source file path.
        /// </summary>
        public void Clear()
        {
            // Series are emptied in place but stay in the collection, so names and count survive a
            // Clear.
            foreach (var factorDataSerie in DataSeriesCollection)
                factorDataSerie.Clear();
            File = null;
        }

        /// <summary>
        /// Load a factor from a file chosen by the user.
        /// </summary>
        public FactorDataGeneric<T> LoadFromFile()
        {
            var ofDialog = new OpenFileDialog
                {
                    Filter = "Daltalix Factor File |*.cff",
                    Title = "Open factor data",
                    Multiselect = false
                };
            // A cancelled dialog or empty file name returns null, so callers must handle a null
            // result.
            if (ofDialog.ShowDialog() != true || string.IsNullOrEmpty(ofDialog.FileName)) return null;
            
            return LoadFromFile(ofDialog.FileName);
        }

        /// <summary>
        /// Load a factor from file.
        /// </summary>
        /// <param name="file">File with data.</param>
        public FactorDataGeneric<T> LoadFromFile(string file)
        {
            try
            {
                // The file is read as the runtime type of this instance, so a subclass loads its
                // own contract type.
                var factorData = (FactorDataGeneric<T>) ObjectUtils.LoadDataContract(file, GetType());
                // Name and File are taken from the path, and the result is unlocked, overriding
                // whatever was stored in the file.
                factorData.Name = Path.GetFileNameWithoutExtension(file);
                factorData.File = file;
                factorData.IsLocked = false;
                return factorData;
            }
            catch (SerializationException exception)
            {
                // Only serialization failures are wrapped; other I/O errors from reading the file
                // propagate unchanged.
                throw new IOException("Unable to load " + GetType().FullName + " from " + file, exception);
            }
        }

        /// <summary>
        /// Save factor to file.
        /// </summary>
        /// <param name="file">File with data.</param>
        public void SaveToFile(string file)
        {
            ObjectUtils.SaveDataContract(this, file);
        }

        /// <summary>
        /// Checks if factor data is empty.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // Empty means no series at all, or every series holding zero points.
            if (DataSeriesCollection.Count == 0)
                return true;
            int countOfEmptySeries = 0;
            foreach (var dataSerie in DataSeriesCollection)
                if (dataSerie.Count == 0)
                    countOfEmptySeries++;
            return countOfEmptySeries == DataSeriesCollection.Count;
        }

        /// <summary>
        /// Checks if factor data is empty.
        /// </summary>
        /// <returns></returns>
        public static bool IsEmpty(List<FactorDataGeneric<T>> factorData)
        {
            // Only the first factor data is checked; later entries are not considered.
            return factorData == null || factorData.Count == 0 || factorData[0].IsEmpty();
        }

        /// <summary>
        /// Default series with given name will be used for further calculations.
        /// </summary>
        /// <param name="name"></param>
        public void SetDefaultSeries(string name)
        {
            var series = GetSeries(name);
            if (series == null)
                throw new ArgumentException("Series with name " + name + " not found.");
            // Setting the property, not the field, applies the default/other colours to the whole
            // collection.
            DefaultSeriesIndex = DataSeriesCollection.IndexOf(series);
        }

        /// <summary>
        /// Get default series.
        /// </summary>
        /// <returns>Default series or null if not found.</returns>
        public T GetDefaultSeries()
        {
            // An index left out of range by the setter or by deserialization yields null here
            // instead of an exception.
            if (DefaultSeriesIndex < 0 || DefaultSeriesIndex >= DataSeriesCollection.Count)
                return null;
            return DataSeriesCollection[DefaultSeriesIndex];
        }

        /// <summary>
        /// Get series with given name.
        /// </summary>
        /// <param name="name">Name of the series.</param>
        /// <returns>Series with given name or null if not found.</returns>
        public T GetSeries(string name)
        {
            // A null name never matches and returns null rather than throwing.
            if (name != null)
            foreach (var serie in DataSeriesCollection)
                if (serie.Name != null && serie.Name.ToLower() == name.ToLower())
                    return serie;
            return null;
        }

        /// <summary>
        /// Get series with given name and given collection.
        /// </summary>
        /// <param name="dataSeriesCollection">Collection of the series.</param>
        /// <param name="name">Name of the series.</param>
        /// <returns>Series with given name or null if not found.</returns>
        protected T GetSeries(List<T> dataSeriesCollection, string name)
        {
			if (name != null)
            foreach (var serie in dataSeriesCollection)
                if (serie.Name !=null && serie.Name.ToLower() == name.ToLower())
                    return serie;
            return null;
        }

        /// <summary>
        /// Get series with given prefix.
        /// </summary>
        /// <param name="prefix">Prefix of the series name.</param>
        /// <returns>Series with given prefix or null if not found.</returns>
        public T GetSeriesStartingWith(string prefix)
        {
			if (prefix != null)
            foreach (var serie in DataSeriesCollection)
                if (serie.Name != null && serie.Name.ToLower().StartsWith(prefix.ToLower()))
                    return serie;
            return null;
        }

        /// <summary>
        /// Parse data from a file.
        /// </summary>
        /// <param name="file">Ufc file with data.</param>
        public void ParseDataFromFile(string file)
        {
            var reader = System.IO.File.OpenText(file);
            string text = reader.ReadToEnd();
            reader.Close();
            // The parsed collection replaces the existing one, and DefaultSeriesIndex is not
            // adjusted or recoloured for it.
            DataSeriesCollection = ParseDataFromText0(text);
            File = file;
        }

        /// <summary>
        /// Parse data from a text.
        /// </summary>
        /// <param name="text">String with data.</param>
        public void ParseDataFromText(string text)
        {
            DataSeriesCollection = ParseDataFromText0(text);
            // Text has no source file, so any earlier path is dropped.
            File = null;
        }

        /// <summary>
		/// Implementation of factor data parser from a simple text file.
		/// </summary>
		/// <param name="text">Text file to parse.</param>
		/// <returns>Parsed data series collection.</returns>
		protected abstract List<T> ParseDataFromText0(string text);

        public FactorDataGeneric()
        {
            _dataSeriesCollection = new List<T>();
            _dataInfo = new KeyValuePairList<string, string>();
        }

        public FactorDataGeneric(string name) : this()
        {
            Name = name;
        }

        public FactorDataGeneric(List<T> dataSeriesCollection, KeyValuePairList<string, string> dataInfo)
        {
            _dataSeriesCollection = dataSeriesCollection;
            _dataInfo = dataInfo;
        }

        public FactorDataGeneric(T dataSeries, KeyValuePairList<string, string> dataInfo)
        {
            // The factor data takes its name from the single series it wraps.
            Name = dataSeries.Name;
            _dataSeriesCollection = new List<T>();
            _dataSeriesCollection.Add(dataSeries);
            _dataInfo = dataInfo;
        }
    }

    /// <summary>
    /// Type safe factor data bundle.
    /// </summary>
    [Serializable]
	[DataContract]
    public class FactorDataGenericBundle : List<FactorDataGeneric<XYDataSeries>>
    {
        public FactorDataGenericBundle()
        {
        }

        public FactorDataGenericBundle(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Optional name of this factor data bundle.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Name used for inner Device name.
        /// </summary>
        [DataMember]
        public string DeviceName { get; set; }

        /// <summary>
        /// Return a list of series where each item is a default series from the factor data.
        /// NOTE: the list could contain fewer series than is the count of factor data.
        /// </summary>
        /// <returns>List of default series</returns>
        public List<XYDataSeries> GetDefaultSeries()
        {
            var series = new List<XYDataSeries>();
            // Factor data without a valid default series are skipped, so the result can be shorter
            // than the bundle and positions need not line up.
            foreach (var factorData in this)
            {
                var serie = factorData.GetDefaultSeries();
                if (serie != null)
                    series.Add(serie);
            }

            return series;
        }

        /// <summary>
        /// Returns min and max amplitudes in all the series.
        /// </summary>
        /// <returns></returns>
        public Tuple<decimal, decimal> GetMinMaxAmplitudes()
        {
            // Seeded with the opposite extremes so the first Y value replaces both; if every
            // default series has no points, the result stays (MaxValue, MinValue).
            var min = decimal.MaxValue;
            var max = decimal.MinValue;
            var defaultSeries = GetDefaultSeries();
            // Only the first default series sets the unit; an empty bundle, or one where no factor
            // data has a valid default index, makes this index throw.
            var unit = defaultSeries[0].YUnit;
            foreach (var serie in defaultSeries)
            {
                // Mixed units would make the range meaningless, so the whole call fails rather
                // than returning a partial result.
                if (unit != serie.YUnit)
                    throw new ArgumentException(Name + " contains different amplitude unit series.");
                for (int i = 0; i < serie.Count; i++)
                {
                    min = Math.Min(serie.GetY(i), min);
                    max = Math.Max(serie.GetY(i), max);
                }
            }
            return new Tuple<decimal, decimal>(min, max);
        }

        /// <summary>
        /// Return a list of factor data where each factor data contains just a series with given name.
        /// </summary>
        /// <param name="seriesName">Name of the series.</param>
        /// <returns>Factor data bundle</returns>
        public FactorDataGenericBundle GetBundleWithGivenSeries(string seriesName)
        {
            FactorDataGenericBundle result = new FactorDataGenericBundle();
            foreach (var factorData in this)
            {
                FactorDataGeneric<XYDataSeries> fd;
                var series = factorData.GetSeries(seriesName);
                // Every factor data must hold the series; one miss throws and no partial bundle is
                // returned.
                if (series == null)
                    throw new ArgumentException("Series with name " + seriesName + " doesn't exists.");
                // The copy starts with its own series list; clearing it before adding the match
                // leaves exactly one series per factor data.
                fd = factorData.Copy(false);
                fd.DataSeriesCollection.Clear();
                result.Add(fd);
                // The added series is the object found in the source factor data, so the bundle
                // and the source share it.
                fd.DataSeriesCollection.Add(series);
            }
            return result;
        }
    }

    public class FactorDataMagnetic : FactorData
    {
        /// <summary>
        /// Defaults to dBuV.
        /// </summary>
        protected virtual LogUnit Unit
        {
            get { return LogUnit.dBuV; }
        }

        protected override void InitDefaults()
        {
            var dataSeriesCollection = new List<FrequencyLogMagnitudeSeries>();
            var dataInfo = new KeyValuePairList<string, string> {{"Title", ""}};
            // Defaults hold a single series named by AF, in MHz with the unit supplied by Unit;
            // subclasses change only the amplitude unit by overriding Unit.
            dataSeriesCollection.Add(new FrequencyLogMagnitudeSeries(AF, FrequencyUnit.MHz, Unit));

            DataSeriesCollection = dataSeriesCollection;
            DataInfo = dataInfo;
        }
    }

    public class MeasurementTypeNames
    {
        public const string MeasurementTypeParameterName = "Measurement";
        public const string  AntennaSymmetryMeasurementName = "Antenna Symmetry"; 
        public const string CrossPolarisationMeasurementName = "Cross Polarisation";
    }
}
