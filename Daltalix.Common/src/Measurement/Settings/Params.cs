using System;
using System.Data;
using System.Globalization;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// A table of values per frequency band, kept in a plug-in file as a DataSet (see
    /// Utility.ReadDataSet): column 0 the row number, 1 the start and 2 the stop frequency in MHz,
    /// then the values of the band. In the frequency steps table column 3 is the step (MHz) and
    /// further columns are device parameters named by the column; in a limits table column 3 is
    /// the correction and column 4 the limit (dB).
    /// </summary>
    public class Params
    {
        public Params(XmlElement element)
        {
            DataSet data = Utility.ReadDataSet(element);
            Data = data != null && data.Tables.Count > 0 ? data.Tables[0] : new DataTable();
        }

        public DataTable Data { get; private set; }

        /// <summary>
        /// The value of a column in the band that holds the frequency (MHz). On a frequency where
        /// one band ends and the next begins, isStop chooses the band that ends there, else the
        /// one that begins there. A frequency outside all bands throws when throwIfNotFound is
        /// set, else gives null; an unknown column throws.
        /// </summary>
        public string GetValueForFrequency(double frequency, string parameterName, bool throwIfNotFound, bool isStop)
        {
            DataRow found = null;
            foreach (DataRow row in Data.Rows)
            {
                double start = Convert.ToDouble(row[1], CultureInfo.InvariantCulture);
                double stop = Convert.ToDouble(row[2], CultureInfo.InvariantCulture);
                if (frequency < start || frequency > stop)
                    continue;
                found = row;
                if (isStop ? frequency > start : frequency < stop)
                    break;
            }
            if (found == null)
            {
                if (throwIfNotFound)
                    throw new ArgumentOutOfRangeException("frequency", frequency, "No band of the parameter table holds the frequency.");
                return null;
            }
            return Convert.ToString(found[parameterName], CultureInfo.InvariantCulture);
        }
    }
}
