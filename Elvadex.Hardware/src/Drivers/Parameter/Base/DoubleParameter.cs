/*
 * Holds a double-valued parameter as a DoubleValue, optionally with bounds and a list of
 * predefined choices. The constructors turn the predefined doubles into strings and pass that
 * array to FixPredefinedValues, the same step the PredefinedValues setter performs. Text written
 * to ValueAsString is parsed into a new DoubleValue with no range check and no special-value
 * handling. Both getters report a set SpecialValue before the number.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
  [Serializable]
  [DataContract]
  public class DoubleParameter : DeviceParameter<DoubleValue>
  {
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public DoubleParameter(string name, double val) : this(name, val, null) { }

    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public DoubleParameter(string name, double val, double[] predefinedValues)
    {
      this.name = name;
      Magnitude = new DoubleValue(val);
      if (predefinedValues != null)
      {
        _predefinedValues = new string[predefinedValues.Length];
        // double.ToString() formats with the current culture, so 0.5 may become "0,5", whereas
        // ValueInDefaultUnitsAsString formats with the invariant culture.
        for (int i = 0; i < predefinedValues.Length; i++)
          _predefinedValues[i] = predefinedValues[i].ToString();
        FixPredefinedValues(_predefinedValues);
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public DoubleParameter(string name, double val, double min, double max, double[] predefinedValues)
    {
      this.name = name;
      Magnitude = new DoubleValue(val);
      // Only this constructor sets Min and Max, and the ValueAsString setter does not compare new
      // values against them.
      Min = new DoubleValue(min);
      Max = new DoubleValue(max);
      if (predefinedValues != null)
      {
        _predefinedValues = new string[predefinedValues.Length];
        for (int i = 0; i < predefinedValues.Length; i++)
          _predefinedValues[i] = predefinedValues[i].ToString();
        FixPredefinedValues(_predefinedValues);
      }
    }

    public override string[] PredefinedValues
    {
      get
      {
        return _predefinedValues;
      }
      set
      {
        _predefinedValues = value;
        FixPredefinedValues(_predefinedValues);
      }
    }

    ///<returns>Full value of this Parameter in string format with default units</returns>
    
    public override string ValueInDefaultUnitsAsString
    {
      get 
      {
        if (SpecialValue != null)
          return SpecialValue.ToString();
        // Invariant formatting keeps the decimal point fixed, so 2.5 reads "2.5" under any
        // culture.
        return Magnitude.Value.ToString(CultureInfo.InvariantCulture.NumberFormat);
      }
    }

    ///<returns>Full value of this Parameter in string format</returns>
    public override string ValueAsString
    {
      get
      {
        if (SpecialValue != null) 
          return SpecialValue.ToString(); 
        if (Magnitude != null)
          return Magnitude.ToString();
        return "";
      }

      set
      {
        // Parses into a new value that goes through the Magnitude setter, which notifies the listeners,
        // and clears SpecialValue, so the getters report the new number.
        DoubleValue magnitude = new DoubleValue();
        magnitude.FromString(value);
        Magnitude = magnitude;
        SpecialValue = null;
      }
    }
  }
}
