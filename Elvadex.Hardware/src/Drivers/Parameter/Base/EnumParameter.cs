using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
  /// <summary>
  /// Choice from a fixed set of T values, stored as EnumValue and read and written as text.
  /// </summary>
  [Serializable]
	[DataContract]
	public class EnumParameter<T> : DeviceParameter<EnumValue<T>>
    where T : struct
	{
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public EnumParameter(T value, params string[] predefinedValues)
      : base(predefinedValues)
		{
      Magnitude = new EnumValue<T>(value);
		}

    /// <summary>
    /// The choices are the names of T, and the value is T's default member.
    /// </summary>
    public EnumParameter(string name = null)
      : base(Enum.GetNames(typeof(T)))
    {
      this.name = name;
      Magnitude = new EnumValue<T>();
    }

    public override string ValueInDefaultUnitsAsString
    {
      get { return ValueAsString; }
    }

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
        // Parsing goes straight into the existing Magnitude; SpecialValue is then cleared, so
        // the getter shows the newly chosen option.
        Magnitude.FromString(value);
        SpecialValue = null;
      }
		}
	}
}
