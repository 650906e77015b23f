/*
 * Groups several XY data series with string info pairs and a default-series index, and reads or
 * writes the whole group as a data-contract file through ObjectUtils. Setting DefaultSeriesIndex
 * recolours every series, blue for the default and dark green for the rest, and every constructor
 * and Clear does this through InitDefaults once the series list is in place. LoadFromDir lets the
 * user pick a .cdf file in a dialog and sets Name, File and IsLocked from that choice.
 */
namespace Elvadex.Common.Data {
    using Elvadex.Common.IO;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Runtime;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    /// <summary>
    /// Class that contains XY data series.
    /// </summary>
    public class XYDataCollection {

        public static readonly string IMPORT_DATA_FILE = "Import data";

        [DataMember]
        public bool IsLocked { get; set; }

        /// <summary>
        /// Returns null when the dialog is cancelled or yields no file name. The starting folder is
        /// applied only if it exists.
        /// </summary>
        public static XYDataCollection LoadFromDir(string directory = null) {

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Daltalix data File |*.cdf";
            fileDialog.Title = "Open data";
            fileDialog.Multiselect = false;
            if (directory != null && Directory.Exists(directory)) {
                fileDialog.InitialDirectory = directory;
            }

            // ShowDialog returns a nullable bool here, so comparing with true treats both false
            // and null as cancel.
            if (fileDialog.ShowDialog() == true && !string.IsNullOrEmpty(fileDialog.FileName)) {
                XYDataCollection dados = XYDataCollection.LoadFromFile(fileDialog.FileName);
                // Name, File and IsLocked are overwritten after loading, replacing whatever the
                // file stored for them.
                dados.Name = Path.GetFileNameWithoutExtension(fileDialog.FileName);
                dados.File = fileDialog.FileName;
                dados.IsLocked = false;
                return dados;
            }
            return null;
        }

        public static XYDataCollection LoadFromFile(string file) {
            return (XYDataCollection)ObjectUtils.LoadDataContract(file, typeof(XYDataCollection));
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string File { get; set; }

        [DataMember]
        public List<XYDataSeries> DataSeriesCollection { get; set; }

        private static readonly Color DefaultSeriesColor = Color.Blue;

        private static readonly Color OtherSeriesColor = Color.DarkGreen;

        [DataMember]
        public KeyValuePairList<string, string> DataInfo { get; set; }
        
        [DataMember]
        private int _defaultSeriesIndex;

        /// <summary>
        /// The setter requires DataSeriesCollection to be set; an index past the end colours every
        /// series dark green.
        /// </summary>
        public int DefaultSeriesIndex {
            get {
                return this._defaultSeriesIndex;
            }
            set {
                this._defaultSeriesIndex = value;
                for (int i = 0; i < this.DataSeriesCollection.Count; i++) {
                    if (this._defaultSeriesIndex == i) {
                        this.DataSeriesCollection[i].Color = DefaultSeriesColor;
                    } else {
                        this.DataSeriesCollection[i].Color = OtherSeriesColor;
                    }
                }
            }
        }

        /// <summary>
        /// The list must be assigned before InitDefaults, because the index setter walks it.
        /// </summary>
        public XYDataCollection() {
            this.DataSeriesCollection = new List<XYDataSeries>();
            this.DataInfo = new KeyValuePairList<string, string>();
            InitDefaults();
        }

        public XYDataCollection(List<XYDataSeries> dataSeriesCollection)
            : this(dataSeriesCollection, new KeyValuePairList<string, string>()) {
        }

        public XYDataCollection(List<XYDataSeries> dataSeriesCollection, KeyValuePairList<string, string> dataInfo) {
            this.DataSeriesCollection = dataSeriesCollection;
            this.DataInfo = dataInfo;
            InitDefaults();
        }

        public XYDataCollection(XYDataSeries dataSeries)
            : this(dataSeries, new KeyValuePairList<string, string>()) {
        }

        /// <summary>
        /// The collection name is taken from the single series.
        /// </summary>
        public XYDataCollection(XYDataSeries dataSeries, KeyValuePairList<string, string> dataInfo) {
            this.Name = dataSeries.Name;
            this.DataSeriesCollection = new List<XYDataSeries>();
            this.DataSeriesCollection.Add(dataSeries);
            this.DataInfo = dataInfo;
            InitDefaults();
        }

        /// <summary>
        /// Replaces the lists rather than clearing them, so references held elsewhere to the old
        /// lists keep their contents.
        /// </summary>
        public void Clear() {
            this.DataSeriesCollection = new List<XYDataSeries>();
            this.DataInfo = new KeyValuePairList<string, string>();
            InitDefaults();
            this.Name = null;
            this.File = null;
        }

        public void SaveToFile(string file) {
            ObjectUtils.SaveDataContract(this, file);
        }

        public bool IsEmpty() {
            return this.DataSeriesCollection.Count == 0;
        }

        private void InitDefaults() {
            this.DefaultSeriesIndex = 0;
        }

        public XYDataSeries GetDefaultSeries() {
            // On an empty collection the list indexer throws ArgumentOutOfRangeException.
            return this.DataSeriesCollection[this.DefaultSeriesIndex];
        }

        public XYDataSeries GetSeries(string name) {
            foreach (XYDataSeries ser in this.DataSeriesCollection) {
                if (ser.Name == name) {
                    return ser;
                }
            }
            return null;
        }

        public XYDataSeries GetSeries(int index) {
            // Returns null for an index at or beyond the end instead of throwing.
            if (this.DataSeriesCollection.Count > index) {
                return this.DataSeriesCollection[index];
            }
            return null;
        }
    }
}
