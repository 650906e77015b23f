/*
 * Defines result type names as string constants that callers can share; several values contain
 * spaces, so those values differ in spelling from their field names.
 */
namespace Elvadex.MeasurementLogic.Data
{
    public class ResultType
    {
      public const string DSA = "DSA";
      public const string NSA = "NSA";
      public const string Theory = "Theory";
      public const string FieldStrength = "Field Strength";
      public const string Deviation = "Deviation";
      public const string Isotropy = "Isotropy";
      public const string TransferImpedance = "Transfer Impedance";
      public const string AntennaFactor = "Antenna Factor";
      /// <summary>
      /// The H and E variants are distinct strings that share the Antenna Factor prefix.
      /// </summary>
      public const string AntennaFactorH = "Antenna Factor H";
      public const string AntennaFactorE = "Antenna Factor E";
      public const string ReturnLoss = "Return Loss";
      public const string Level = "Level";
  }
}
