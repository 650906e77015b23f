/*
 * Holds one or more frequency-to-log-magnitude series plus key/value info that describe a
 * correction factor, and saves or loads them with data contract serialization. Create maps a
 * FactorDataType to a base or derived instance, and the constructors that call InitDefaults seed
 * the series, device and info according to FactorType. DefaultSeriesIndex selects the series used
 * by GetDefaultSeries, GetValueForFrequency and GetMaxPowerLimit, and recolors the series whenever
 * it is set. Setting Device also overwrites FactorType, so the two stay linked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Win32;
using Elvadex.Common;
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Data
{
	[Serializable]
	[DataContract]
	public class FactorData
	{
		public const string AF = "AF";

		public static bool IsEmpty( List<FactorData> factorData )
		{
			// Only the first element is checked, so a list whose first factor is empty counts as
			// empty even if later ones hold data.
			return factorData == null || factorData.Count == 0 || factorData[0].IsEmpty();
		}

		/// <summary>
		/// InitDefaults replaces the list and info created here, so the values built on these lines
		/// do not survive.
		/// </summary>
		public FactorData()
		{
			_howToImportTextKey = "How_import_factor_file";
			_dataSeriesCollection = new List<FrequencyLogMagnitudeSeries>();
			_dataInfo = new KeyValuePairList<string, string>();
			InitDefaults();
		}


		/// <summary>
		/// FactorType is set before InitDefaults because it chooses the seeded series and device;
		/// any type other than cable loss or protective attenuator is turned into AntennaFactor
		/// there.
		/// </summary>
		public FactorData( FactorDataType factorType )
		{
			FactorType = factorType;
			InitDefaults();
			_howToImportTextKey = "How_import_factor_file";
		}

		/// <summary>
		/// InitDefaults is not called, so Device stays null and no series is recolored; the given
		/// list and info are stored by reference, not copied.
		/// </summary>
		public FactorData( List<FrequencyLogMagnitudeSeries> dataSeriesCollection, KeyValuePairList<string, string> dataInfo )
		{
			_howToImportTextKey = "How_import_factor_file";
			_dataSeriesCollection = dataSeriesCollection;
			_dataInfo = dataInfo;
		}

		public FactorData( FrequencyLogMagnitudeSeries dataSeries ) : this( dataSeries, new KeyValuePairList<string, string>() )
		{
		}

		public FactorData( List<FrequencyLogMagnitudeSeries> dataSeriesCollection ) : this( dataSeriesCollection, new KeyValuePairList<string, string>() )
		{
		}

		/// <summary>
		/// Name is taken from the series, so dataSeries must not be null.
		/// </summary>
		public FactorData( FrequencyLogMagnitudeSeries dataSeries, KeyValuePairList<string, string> dataInfo )
		{
			_howToImportTextKey = "How_import_factor_file";
			Name = dataSeries.Name;
			_dataSeriesCollection = new List<FrequencyLogMagnitudeSeries>();
			_dataSeriesCollection.Add( dataSeries );
			_dataInfo = dataInfo;
		}

		[DataMember]
		public bool IsLocked { get; set; }

		[DataMember]
		public bool IsSeriesSelectionNotAllowed { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string File { get; set; }

		[DataMember]
		public FactorDataType FactorType { get; set; }

		public virtual List<FrequencyLogMagnitudeSeries> DataSeriesCollection
		{
			get { return _dataSeriesCollection; }
			set { _dataSeriesCollection = value; }
		}

		[DataMember]
		public DeviceUnderTest Device
		{
			get { return _deviceUnderTest; }
			// A null device leaves FactorType unchanged; a non-null one replaces it with the
			// device's own type.
			set
			{
				_deviceUnderTest = value;
				if ( _deviceUnderTest != null )
				{
					FactorType = _deviceUnderTest.FactorDataType;
				}
			}
		}

		public int DefaultSeriesIndex
		{
			get { return _defaultSeriesIndex; }
			// Only series already in the collection are recolored; an index outside the range
			// gives every series OtherSeriesColor, and series added later keep their own color.
			set
			{
				_defaultSeriesIndex = value;
				for ( int i = 0; i < DataSeriesCollection.Count; i++ )
				{
					if ( _defaultSeriesIndex == i )
					{
						DataSeriesCollection[i].Color = DefaultSeriesColor;
					}
					else
					{
						DataSeriesCollection[i].Color = OtherSeriesColor;
					}
				}
			}
		}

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

		private static readonly Color DefaultSeriesColor = Color.Blue;
		private static readonly Color OtherSeriesColor = Color.DarkGreen;

		/// <summary>
		/// Types not listed return null, so callers must check the result.
		/// </summary>
		public static FactorData Create( FactorDataType type )
		{
			switch ( type )
			{
				case FactorDataType.AntennaFactor:
					return new FactorData { FactorType = FactorDataType.AntennaFactor };

				case FactorDataType.DCFactor:
					return new DCFactor();

				case FactorDataType.ShuntFactor:
					return new ShuntFactor();

				case FactorDataType.CableLossFactor:
					return new FactorData( FactorDataType.CableLossFactor ) { HowToImportTextKey = "How_import_attenuation_factor_file" };

				case FactorDataType.ProtectiveAttenuator:
					return new FactorData( FactorDataType.ProtectiveAttenuator ) { HowToImportTextKey = "How_import_attenuation_factor_file" };

				case FactorDataType.APR_OATS:
					return new APR_OATS();
				case FactorDataType.DAF_OATS:
					return new DAF_OATS();
				case FactorDataType.APR_FREESPACE:
					return new APR_FreeSpace();
				case FactorDataType.DAF_FREESPACE:
					return new DAF_FreeSpace();
				case FactorDataType.APR_MAGNETIC:
					return new APR_Magnetic();
				case FactorDataType.Antenna_Factor_Sum:
					return new Antenna_Factor_Sum();

				case FactorDataType.GSCF:

					return new GSCFData();

				case FactorDataType.Limits:

					return new LimitsData();

				case FactorDataType.NA:
					return new FactorData { FactorType = FactorDataType.NA };

				default:
					return null;
			}
		}

		/// <summary>
		/// The series objects stay in the collection but are emptied, so IsEmpty returns true
		/// afterwards.
		/// </summary>
		public void Clear()
		{
			foreach ( var series in DataSeriesCollection )
			{
				series.Clear();
			}
			File = null;
		}

		/// <summary>
		/// Example: CableLossFactor gets one "Att" series in MHz/dB, a Cable device, and info
		/// "Title" plus "Max Power" from that cable.
		/// </summary>
		protected virtual void InitDefaults()
		{
			_dataSeriesCollection = new List<FrequencyLogMagnitudeSeries>();

			switch ( FactorType )
			{
				case FactorDataType.CableLossFactor:
				case FactorDataType.ProtectiveAttenuator:
					_dataSeriesCollection.Add( new FrequencyLogMagnitudeSeries( "Att", FrequencyUnit.MHz, LogUnit.dB ) );
					break;

				default:
					// Every type except the two above ends up as AntennaFactor, so the second
					// switch only ever sees CableLossFactor, ProtectiveAttenuator or AntennaFactor
					// here.
					FactorType = FactorDataType.AntennaFactor;
					break;
			}

			// This runs before the antenna branch below swaps in the AF series, so that new series
			// is not colored by this call.
			DefaultSeriesIndex = 0;

			var dataInfo = new KeyValuePairList<string, string>();
			dataInfo.Add( "Title", "" );

			switch ( FactorType )
			{
				case FactorDataType.CableLossFactor:
					// The Device setter copies the device's FactorDataType into FactorType, so the
					// device type decides the final FactorType.
					Device = new Cable( "Attenuation" );
					dataInfo.Add( "Max Power", ( (Cable)Device ).MaxPower.ValueAsString );
					break;

				case FactorDataType.AntennaFactor:
					Device = new Antenna( "Factor" );
					dataInfo.Add( "Max Power", ( (Antenna)Device ).MaxPower.ValueAsString );
					DataSeriesCollection.Clear();
					// The seeded series is built from 0, 1000000 and a magnitude of 1 dBuVperm,
					// the same constructor form that GetDefaultSeries uses for its fallback
					// series.
					DataSeriesCollection.Add( new FrequencyLogMagnitudeSeries( FactorData.AF, 0, 1000000, new LogMagnitude( 1, LogUnit.dBuVperm ) ) );
					break;

				case FactorDataType.ProtectiveAttenuator:
					Device = new Attenuator( "Attenuation" );
					dataInfo.Add( "Max Power", ( (Attenuator)Device ).MaxPower.ValueAsString );
					break;

				case FactorDataType.DCFactor:
					Device = new Coupler( "Attenuation" );
					dataInfo.Add( "Max Power", ( (Coupler)Device ).MaxPower.ValueAsString );
					break;
			}

			DataInfo = dataInfo;
		}

		/// <summary>
		/// Returns null unless the device implements IMaxPowerLimited. Otherwise it copies the
		/// frequencies of series 0 and pairs each with the constant max power in dBm, so at least
		/// one series must exist. Example: points at 30 and 100 with a 10 dBm limit give (30, 10)
		/// and (100, 10).
		/// </summary>
		public FrequencyLogMagnitudeSeries GetMaxPowerLimit()
		{
			if ( _deviceUnderTest is IMaxPowerLimited )
			{
				var maxPower = ( (IMaxPowerLimited)_deviceUnderTest ).MaxPower.TodBm();

				var series = new FrequencyLogMagnitudeSeries( "Max Power", DataSeriesCollection[0].FrequencyUnit, LogUnit.dBm );

				for ( int i = 0; i < DataSeriesCollection[0].Count; i++ )
				{
					var value = DataSeriesCollection[0].GetX( i );

					series.Add( value, (decimal)maxPower );
				}

				return series;
			}

			return null;
		}

		public FactorData LoadFromFile()
		{
			var openFileDlg = new OpenFileDialog();
			openFileDlg.Title = "Open factor data";
			openFileDlg.Filter = "Daltalix Factor File |*.cff";
			openFileDlg.Multiselect = false;
			// This dialog returns a nullable bool, so only an explicit true counts; a cancelled
			// dialog returns null from this method.
			bool? result = openFileDlg.ShowDialog();
			if ( result == true && !String.IsNullOrEmpty( openFileDlg.FileName ) )
			{
				return LoadFromFile( openFileDlg.FileName );
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a new instance and leaves this one unchanged; GetType makes a derived type load
		/// as that same type. Only SerializationException is wrapped as IOException, and other
		/// exceptions pass through.
		/// </summary>
		public FactorData LoadFromFile( string file )
		{
			try
			{
				FactorData factorData = (FactorData)ObjectUtils.LoadDataContract( file, this.GetType() );
				// Name comes from the file name without its extension, replacing any saved name,
				// and the loaded copy is always unlocked.
				factorData.Name = Path.GetFileNameWithoutExtension( file );
				factorData.File = file;
				factorData.IsLocked = false;
				return factorData;
			}
			catch ( SerializationException ex )
			{
				throw new IOException( "Unable to load " + this.FactorType.ToString() + " from " + file, ex );
			}
		}

		public void SaveToFile( string file )
		{
			ObjectUtils.SaveDataContract( this, file );
		}

		/// <summary>
		/// True when there are no series or when every series has zero points; a single non-empty
		/// series makes it false.
		/// </summary>
		public bool IsEmpty()
		{
			if ( this.DataSeriesCollection.Count == 0 )
			{
				return true;
			}
			int count = 0;
			foreach ( var data in DataSeriesCollection )
			{
				if ( data.Count == 0 )
				{
					count++;
				}
			}
			return count == this.DataSeriesCollection.Count;
		}

		/// <summary>
		/// The name match is case-insensitive through GetSeries; with duplicate names, IndexOf
		/// picks the first match.
		/// </summary>
		public void SetDefaultSeries( string name )
		{
			FrequencyLogMagnitudeSeries series = GetSeries( name );
			if ( series == null )
			{
				throw new ArgumentException( "Series with name " + name + " not found." );
			}

			DefaultSeriesIndex = DataSeriesCollection.IndexOf( series );
		}

		public FrequencyLogMagnitudeSeries GetDefaultSeries()
		{
			return this.GetDefaultSeries( null as LogMagnitude );
		}

		public FrequencyLogMagnitudeSeries GetDefaultSeries( bool zerodB )
		{
			if ( zerodB == false )
			{
				return this.GetDefaultSeries( null as LogMagnitude );
			}
			else
			{
				// The default decimal is zero, so true asks for a 0 dB fallback series.
				decimal value = default( decimal );
				return this.GetDefaultSeries( new LogMagnitude( value, LogUnit.dB ) );
			}
		}

		/// <summary>
		/// With a valid index and a non-empty series, the stored series itself is returned. If the
		/// index is out of range, or the series is empty and a fallback is given, a new series is
		/// built from the fallback value. Example: index 2 with two series and a 0 dB fallback
		/// gives a new series named by that value's string. An empty series with no fallback is
		/// returned as is.
		/// </summary>
		public FrequencyLogMagnitudeSeries GetDefaultSeries( LogMagnitude defaultValue = null )
		{
			if ( ( DefaultSeriesIndex < 0 ||
				   DefaultSeriesIndex >= DataSeriesCollection.Count ) &&
				 defaultValue == null )
			{
				return null;
			}

			if ( ( DefaultSeriesIndex < 0 ||
				   DefaultSeriesIndex >= DataSeriesCollection.Count ) &&
				 defaultValue != null )
			{
				return new FrequencyLogMagnitudeSeries( defaultValue.ValueAsString, 0, 1000000, defaultValue );
			}

			if ( DataSeriesCollection[DefaultSeriesIndex].Count == 0 && defaultValue != null )
			{
				return new FrequencyLogMagnitudeSeries( defaultValue.ValueAsString, 0, 1000000, defaultValue );
			}

			return DataSeriesCollection[DefaultSeriesIndex];
		}

		/// <summary>
		/// The comparison lowercases both sides and returns the first match in list order; a null
		/// name or no match gives null.
		/// </summary>
		public FrequencyLogMagnitudeSeries GetSeries( string name )
		{
			if ( name != null )
			{
				foreach ( var dataSeries in this.DataSeriesCollection )
				{
					if ( dataSeries.Name != null && dataSeries.Name.ToLower() == name.ToLower() )
					{
						return dataSeries;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Does the same search as GetSeries(string), but over a caller-supplied list instead of
		/// this object's collection.
		/// </summary>
		protected FrequencyLogMagnitudeSeries GetSeries( List<FrequencyLogMagnitudeSeries> dataSeriesCollection, string name )
		{
			if ( name != null )
			{
				foreach ( var dataSeries in dataSeriesCollection )
				{
					if ( dataSeries.Name != null && dataSeries.Name.ToLower() == name.ToLower() )
					{
						return dataSeries;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first series whose lowercased name starts with the lowercased prefix; an
		/// empty prefix matches the first series that has a name.
		/// </summary>
		public FrequencyLogMagnitudeSeries GetSeriesStartingWith( string prefix )
		{
			if ( prefix != null )
			{
				foreach ( var dataSeries in this.DataSeriesCollection )
				{
					if ( dataSeries.Name != null && dataSeries.Name.ToLower().StartsWith( prefix.ToLower() ) )
					{
						return dataSeries;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// This field carries no DataMember; the device is serialized through the Device property,
		/// whose setter then restores FactorType on load.
		/// </summary>
		private DeviceUnderTest _deviceUnderTest;

		/// <summary>
		/// The field is serialized under the property's name, because the DataInfo property itself
		/// is not a DataMember.
		/// </summary>
		[DataMember( Name = "DataInfo" )]
		private KeyValuePairList<string, string> _dataInfo;

		[DataMember( Name = "DataSeriesCollection" )]
		private List<FrequencyLogMagnitudeSeries> _dataSeriesCollection;

		[DataMember]
		private int _defaultSeriesIndex;

		[DataMember]
		private string _howToImportTextKey;

		/// <summary>
		/// Interpolates over the default series with no fallback, so an out-of-range
		/// DefaultSeriesIndex hands null to the interpolation.
		/// </summary>
		public LogMagnitude GetValueForFrequency( FrequencyMagnitude freq )
		{
			return (LogMagnitude)new FrequencyAmplitudeInterpolation( this.GetDefaultSeries() ).GetValueForFrequency( freq );
		}
	}
}
