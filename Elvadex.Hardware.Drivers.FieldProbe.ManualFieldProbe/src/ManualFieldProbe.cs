/*
 * Field-probe driver with no hardware behind it: each reading is typed in by the user through
 * InputDialog. In XYZ mode ReadData asks once for the total field; otherwise it asks three times,
 * for the X, Y and Z axes. Values not entered in dBm go to Probe.CalculateProbeFieldOutput in V/m,
 * while dBm entries build the output directly. The last accepted value and range text are held in
 * two fields that prefill the next prompt, so each prompt starts from the previous entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Windows;

namespace Elvadex.Hardware.Drivers.FieldProbe.ManualFieldProbe
{
	public class ManualFieldProbe : FieldProbeDriver
	{
		/// <summary>
		/// Last accepted entry, written by the dialog helpers and read by ReadData right after each
		/// prompt.
		/// </summary>
		private FieldStrengthMagnitude _fieldStrength;
		private string _range;

		public ManualFieldProbe()
		{
			_manual = true;
			manufacturer = Globals.CompanyName;
			models = new StringParameter(new string[] { "Manual Field Probe" });
			version = 1.0f;
			// Read-only driver frequency limits, plus a read-only specs parameter built around one
			// ManualSenzor.
			_deviceParameters.Add(new FrequencyRange(null, null, "1Hz", "100GHz") { IsReadonly = true });
			_deviceParameters.Add(new FieldProbeSpecsValueParameter((new ManualSenzor()).ToString(), CreateSensorsList()) { IsReadonly = true });

			FrequencyRange.Min = Probe.FrequencyRange.Min;
			FrequencyRange.Max = Probe.FrequencyRange.Max;
		}

		/// <summary>
		/// Builds a fresh one-entry list on each call rather than reusing one.
		/// </summary>
		public override SensorsList GetSensorsList()
		{
			return this.CreateSensorsList();
		}

		private SensorsList CreateSensorsList()
		{
			List<FieldProbeSpecification> sl = new List<FieldProbeSpecification>();
			ManualSenzor s1 = new ManualSenzor();
			sl.Add(s1);
			return new SensorsList(sl);
		}

		protected override void PreInit1()
		{

		}

		public override void SetFrequency(FrequencyMagnitude magnitude)
		{

		}

		public override FieldProbeOutput ReadData()
		{
			FieldStrengthMagnitude fsmX, fsmY, fsmZ;
			if (this.FieldAxisToMeasure == Parameter.FieldAxis.XYZ)
			{
				// readUserInput returns true on cancel, and a cancel aborts the whole reading with
				// an exception.
				if (readUserInput(Parameter.FieldAxis.XYZ))
				{
					throw new Exception("Value input canceled.");
				}
				FieldStrengthMagnitude fsmVector = _fieldStrength;

				// A non-dBm entry is converted to V/m for the probe calculation; a dBm entry
				// becomes the vector total with all three axes set to 0 dBm.
				if (fsmVector.Unit != FieldStrengthUnit.dBm)
				{
					return Probe.CalculateProbeFieldOutput(Convert.ToDouble(fsmVector.GetValue(FieldStrengthUnit.Vperm)), FieldStrengthUnit.Vperm, Probe.FieldType);
				}
				else
				{
					FieldStrengthMagnitude fsm0 = new FieldStrengthMagnitude(Convert.ToDecimal(0), FieldStrengthUnit.dBm);
					FieldProbeOutput output = new FieldProbeOutput(fsm0, fsm0, fsm0, fsmVector);
					return output;
				}
			}

			if (readUserInput(Parameter.FieldAxis.X))
			{
				throw new Exception("Value input canceled.");
			}

			fsmX = _fieldStrength;

			// The Y prompt is prefilled with the X entry, and the Z prompt with the Y entry,
			// because each prompt shows _fieldStrength.
			if (readUserInput(Parameter.FieldAxis.Y))
			{
				throw new Exception("Value input canceled.");
			}

			fsmY = _fieldStrength;

			if (readUserInput(Parameter.FieldAxis.Z))
			{
				throw new Exception("Value input canceled.");
			}

			fsmZ = _fieldStrength;

			// The unit of the X entry alone picks the path; Y and Z are converted to V/m on the
			// first path and kept exactly as entered on the dBm path.
			if (fsmX.Unit != FieldStrengthUnit.dBm)
			{
				return Probe.CalculateProbeFieldOutput(Convert.ToDouble(fsmX.GetValue(FieldStrengthUnit.Vperm)),
													   Convert.ToDouble(fsmY.GetValue(FieldStrengthUnit.Vperm)),
													   Convert.ToDouble(fsmZ.GetValue(FieldStrengthUnit.Vperm)),
														FieldStrengthUnit.Vperm, Probe.FieldType);
			}
			else
			{
				// In dBm mode the per-axis entries are kept and the total is set to 0 dBm.
				FieldStrengthMagnitude fsm0 = new FieldStrengthMagnitude(Convert.ToDecimal(0), FieldStrengthUnit.dBm);
				FieldProbeOutput output = new FieldProbeOutput(fsmX, fsmY, fsmZ, fsm0);
				return output;
			}
		}

		/// <summary>
		/// Same prompt as readUserInput, but run on a new STA thread because WPF windows need one.
		/// The caller blocks in Join until the dialog closes, and the Closed handler shuts down
		/// that thread's dispatcher. The captured IsCanceled is read only after Join returns.
		/// </summary>
		private bool readUserInputSTA(FieldAxis fieldAxis)
		{
			bool IsCanceled=false;

			Thread thread1 = new Thread(() =>
			{
				InputDialog dialog = new InputDialog();
				if (fieldAxis == FieldAxis.XYZ)
				{
					dialog.lValue.Content = "Enter field strength value/unit.";
				}
				else
				{
					dialog.lValue.Content = string.Format("Enter {0} axis field strength value/unit.", fieldAxis);
				}

				dialog.FieldStrenghtvalue = _fieldStrength;
				dialog.RangeValue = this._range;

				dialog.Closed += (sender2, e2) => dialog.Dispatcher.InvokeShutdown();

				dialog.Owner = _probeTestingWindow;
				dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				dialog.ShowDialog();

				IsCanceled = dialog.IsCanceled;

				if (!IsCanceled)
				{
					_fieldStrength = dialog.FieldStrenghtvalue;
					this._range = dialog.RangeValue;
				}

			});

			thread1.SetApartmentState(ApartmentState.STA);
			thread1.Start();
			thread1.Join();

			return IsCanceled;
		}

		/// <summary>
		/// Shows the prompt modally on the calling thread and returns true when the user canceled.
		/// Only an accepted dialog updates _fieldStrength and _range, so a cancel keeps the
		/// previous values.
		/// </summary>
		private bool readUserInput(FieldAxis fieldAxis)
		{
			InputDialog dialog = new InputDialog();
			if (fieldAxis == FieldAxis.XYZ)
			{
				dialog.lValue.Content = "Enter field strength value/unit.";
			}
			else
			{
				dialog.lValue.Content = string.Format("Enter {0} axis field strength value/unit.", fieldAxis);
			}

			dialog.FieldStrenghtvalue = _fieldStrength;
			dialog.RangeValue = this._range;
			
			// The dialog is owned by the probe testing window and centred on it.
			dialog.Owner = _probeTestingWindow;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			
			dialog.ShowDialog();

			bool IsCanceled = dialog.IsCanceled;

			if (!IsCanceled)
			{
				_fieldStrength = dialog.FieldStrenghtvalue;
				this._range = dialog.RangeValue;
			}

			return IsCanceled;
		}

		public override AngleMagnitude GetAxisAngle(FieldAxis axis)
		{
			// Fixed angles 120 degrees apart: X 0, Y 120, Z 240; any other axis, including XYZ,
			// gets 0.
			AngleMagnitude angle = default(AngleMagnitude);

			switch (axis)
			{
				case FieldAxis.X:
					angle = new AngleMagnitude(0, AngleUnit.Degree);
					break;
				case FieldAxis.Y:
					angle = new AngleMagnitude(120, AngleUnit.Degree);
					break;
				case FieldAxis.Z:
					angle = new AngleMagnitude(240, AngleUnit.Degree);
					break;
				default:
					angle = new AngleMagnitude(0, AngleUnit.Degree);
					break;
			}

			return angle;
		}
	}
}
