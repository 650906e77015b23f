/*
 * Holds file extensions, without the leading dot, plus description strings, and tests file paths
 * by suffix.
 */
namespace Elvadex.Common
{
  public static class FileTypeExtensions
  {
    /// <summary>
    /// DALTALIX_DATA_FILE and DALTALIX_ORDER_DETAIL_FILE share one extension, so the extension alone
    /// does not tell them apart.
    /// </summary>
    public const string
      DALTALIX10_MESUREMENT = "cmf",
      ELVADEX_MESUREMENT = "c11",
      DALTALIX_MESUREMENT_TEMPLATE = "ctf",

      DALTALIX_FACTOR_FILE = "cff",
      DALTALIX_DATA_FILE = "cdf",
      DALTALIX_SETTINGS_FILE = "csf",

      DALTALIX_DATA_FILE_DESCRIPTION = "Daltalix Data File",

      DALTALIX_SEGMENTS_FILE_DESCRIPTION = "Segments File",
      DALTALIX_SEGMENTS_FILE_EXTENSION = "cfs",

      DALTALIX_LAYOUT = "xml",
      
      DALTALIX_ORDER_FILE = "cof",
      DALTALIX_ORDER_DETAIL_FILE = "cdf";

    public const string
      FACTOR_IMPORT_INFOFILE = "txt",
      TXT_FILE = "txt",
      MSEXCEL97 = "xls",
      MSEXCEL_XLSX = "xlsx"
      ;

    public static bool IsDaltalixFile(string file)
    {
      // True only for the measurement, template and factor extensions; data, settings and order
      // files are not included. The test compares trailing characters with no dot required, and a
      // null path throws.
      return file.EndsWith(DALTALIX10_MESUREMENT) || file.EndsWith(ELVADEX_MESUREMENT) || file.EndsWith(DALTALIX_MESUREMENT_TEMPLATE) || file.EndsWith(DALTALIX_FACTOR_FILE);
    }

    public static bool IsElvadexMeasurementFile(this string file)
    {
      // Extension method that tests only for the single measurement extension suffix.
      return file.EndsWith(ELVADEX_MESUREMENT);
    }
  }
}
