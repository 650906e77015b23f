/*
 * Holds the text commands of the field probe's remote interface as compile-time string constants,
 * grouped by function. Most groups pair a Set template containing a {0} composite-format
 * placeholder with a Get query, followed by the bare value strings that may fill that placeholder.
 * Fixed queries, such as the device-information ones, carry their argument inline instead. In
 * every set/get pair here the setter's code is even and its query is one higher, for example C138
 * and C139. The band-pass and band-stop templates list no value constants, so their argument comes
 * from the caller.
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EFA200_300
{
	/// <summary>
	/// As internal const fields, the values are copied into the calling code when it compiles, so
	/// changing one means rebuilding its callers.
	/// </summary>
	internal static class Commands
	{
		//Remote Mode Commands
		public const string
			SetRemoteMode = "REMOTE",
			GetRemoteMode = "REMOTE?";
		
		//Device Infomation Commands
		public const string
			GetIdentificationNumber = "C103 0",
			GetFirmwareRevision = "C103 1",
			GetBatteryChargeState = "C103 3",
			GetBasicUnitInstrumentDesignation = "C103 4",
			GetBasicUnitHardwareRevision = "C103 5",
			GetBasicUnitCalibrationDate = "C103 6",
			GetBasicUnitSerialNumber = "C103 7",
            GetActiveProbe = "C103 8",
            ActiveProbe_BField_100cm2 = "0",
            ActiveProbe_BField_3cm = "1",
            ActiveProbe_EFieldUnit = "8",
            ActiveProbe_BField_intern = "9",
			GetBatteryVoltage = "C103 10";

		//Operation Mode Commands
		public const string
			SetOperatingMode = "C142 {0}",
			GetOperatingMode = "C143",
			OpratingMode_FieldStrength = "0",
			OpratingMode_ExposureSTD = "1",
            OpratingMode_SpectrumFFT = "3",
            OpratingMode_HarmonicAnalysis = "4";

		//Measure Range Commands
		public const string
			SetBfieldMeasueRange = "C138 {0}",
			GetBfieldMeasueRange = "C139",
			BfieldMeasueRange_Auto = "0",
			BfieldMeasueRange_100nT = "1",
			BfieldMeasueRange_316nT = "2",
			BfieldMeasueRange_1uT = "3",
			BfieldMeasueRange_3_16uT = "4",
			BfieldMeasueRange_10uT = "5",
			BfieldMeasueRange_31_6uT = "6",
			BfieldMeasueRange_100uT = "7",
			BfieldMeasueRange_316uT = "8",
			BfieldMeasueRange_1mT = "9",
			BfieldMeasueRange_3_16mT = "10",
			BfieldMeasueRange_10mT = "11",
			BfieldMeasueRange_31_6mT = "12";

		/// <summary>
		/// The E-field range choices follow the same layout as the B-field ones above: "0" selects
		/// automatic ranging, and the later digits step up in size. Each value is already a string,
		/// so it drops straight into the template. For example,
		/// string.Format(SetEfieldMeasureRange, EfieldMeasureRange_100Vperm) yields "C140 3", and
		/// GetEfieldMeasureRange sends "C141" to read the setting back.
		/// </summary>
		public const string
			SetEfieldMeasureRange = "C140 {0}",
			GetEfieldMeasureRange = "C141",
			EfieldMeasureRange_Auto = "0",
			EfieldMeasureRange_10Vperm = "1",
			EfieldMeasureRange_31_6Vperm = "2",
			EfieldMeasureRange_100Vperm = "3",
			EfieldMeasureRange_316Vperm = "4",
			EfieldMeasureRange_1kVperm = "5",
			EfieldMeasureRange_3_16kVperm = "6",
			EfieldMeasureRange_10kVperm = "7",
			EfieldMeasureRange_31_6kVperm = "8",
			EfieldMeasureRange_100perm = "9";

		//Display Mode Commands
		public const string
			SetDiplayMode = "C36 {0}",
			GetDiplayMode = "C37",
			DisplayMode_Live = "0",
			DisplayMode_Max = "1";

		//Frequency Range
		public const string
			SetFrequencyRange = "C146 {0}",
			GetFrequencyRange = "C147",
			FrequencyRange_BroadBand = "0",
			FrequencyRange_BandPass = "1",
			FrequencyRange_BandStop = "2";

		//Broad Band Filter
		public const string
			SetBroadBandFilter = "C148 {0}",
			GetBroadBandFilter = "C149",
			BroadBandFilter_5Hz_2kHz = "0",
			BroadBandFilter_30Hz_2kHz = "1",
			BroadBandFilter_5HZ_32kHz = "2",
			BroadBandFilter_30Hz_32kHz = "3";

		// Band Pass Freuqency
		public const string
			SetBandPassFilter = "C150 {0}",
			GetBandPassFilter = "C151";

		//Band Stop Frequency
		public const string
			SetBandStopFilter = "C152 {0}",
			GetBandStopFilter = "C153";

		//Detection Modes
		public const string 
			SetDetectionMode = "C144 {0}",
			GetDetectionMode = "C145",
			DetectionMode_RMS = "0",
			DetectionMode_VectPeak = "1"; //3-axis Root Mean Square of 3-axis simaltaneous VectorPeak

		// Value and Status Commands
		public const string
			GetMeasurementValueUnits = "C177",
			GetResultValidity = "C179";

		//Measurement Value Query
		public const string 
			GetMeasuredValues = "C254 0",
			GetMeasuredValuesWithHeader = "C254 1";

		//Measurement Axis
		public const string
			SetMeasurementAxis = "C118 {0}",
			GetMeasurementAxis = "C119",
			MeasurementAxis_Isotropic = "0",
			MeasurementAxis_X = "1",
			MeasurementAxis_Y = "2",
			MeasurementAxis_Z = "3";

		//Measuring Unit
		public const string
			SetBfieldUnits = "C58 {0}",
			GetBfieldUnits = "C59",
			BfieldUnits_T = "0",
			BfieldUnits_G = "1";
	}
}
