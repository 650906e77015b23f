/*
 * Drives a serially connected field-probe meter. The constructor builds the read-only parameters
 * shown to the user, including a probe selector filled with the FL probe specifications and a
 * read-count choice wired to a listener. PreInit1 checks that the instrument answers, then parses
 * its identification reply into the device parameters and the selected probe's parameters.
 * ReadData polls the device _readoutCount times and slices each reply into four fixed-width
 * fields. It averages each field into one field-strength value per axis plus a fourth value.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.FI7000;

public class FI7000 : FieldProbeDriver
{
    /// <summary>
    /// Sets both how many "D" queries each ReadData call makes and how long its sample arrays are.
    /// It starts at 5 and only NrReadOutChanged changes it.
    /// </summary>
    private ushort _readoutCount;

    /// <summary>
    /// Read-count choice whose numeric entries, 5 to 50, feed _readoutCount.
    /// </summary>
    private readonly StringParameter _nrReadOut;

    //DEVICE PARAMETERS
    private readonly FieldProbeSpecsValueParameter _probeParameter;
    private readonly StringParameter _deviceName;
    private readonly StringParameter _deviceSerialNumber;
    private readonly StringParameter _deviceType;
    private readonly StringParameter _probeName;
    private readonly StringParameter _deviceFirmware;

    public FI7000() : base()
    {
        _readoutCount = 5;
        manufacturer = "AR";
        models = new StringParameter(new[] { "FI7000" });

        version = 0.2f;
        
        // -----------------
        // DEVICE PARAMETERS
        // -----------------

        _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList())
        {
            IsReadonly = true
        };
        _probeParameter.AddValueChangedListener(SelectedProbeChanged);

        // ASRL is the only interface offered, and the address defaults to "8" out of the choices
        // "1" to "9".
        _interface = new EnumParameter<Interfaces>(Interfaces.ASRL, new[] { Interfaces.ASRL.ToString() });
        _address = new StringParameter("8", new string[]
        {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9"
        });

        _deviceParameters.Add(new FrequencyRange(min: "5kHz", max: "60GHz")
        {
            IsReadonly = true
        });
        _deviceParameters.Add(new PowerRange("PowerLevel", min: "-20dBm", max: "0dBm")
        {
            IsReadonly = true
        });
        _deviceParameters.Add(_probeParameter);
        _nrReadOut = new StringParameter("Nr.Reads", _readoutCount.ToString(), new[]
        {
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "15",
            "20",
            "25",
            "30",
            "35",
            "40",
            "45",
            "50",
            "Infinity"
        });
        // Keeps _readoutCount in step with the chosen entry. The Infinity entry leaves it
        // unchanged.
        _nrReadOut.AddValueChangedListener(NrReadOutChanged);
        _deviceParameters.Add(_nrReadOut);
        _specialParameters.Add(new StringParameter("Nr.Reads", "5", new[]
        {
            "5",
            "6",
            "7",
            "30",
            "35",
            "40",
            "45",
            "Infinity"
        }));
        
        // Manual/service mode parameters
        _deviceName = new StringParameter("Device Name", "")
        {
            IsReadonly = true
        };
        _deviceParameters.Add(_deviceName);
        _deviceSerialNumber = new StringParameter("Device Serial Number", "")
        {
            IsReadonly = true
        };
        _deviceParameters.Add(_deviceSerialNumber);
        _deviceType = new StringParameter("Device Type", "")
        {
            IsReadonly = true
        };
        _deviceParameters.Add(_deviceType);
        _deviceFirmware = new StringParameter("Device Firmware", "")
        {
            IsReadonly = true
        };
        _deviceParameters.Add(_deviceFirmware);
        _probeName = new StringParameter("Probe Name", "")
        {
            IsReadonly = true
        };
        _deviceParameters.Add(_probeName);

        // -------------
        // CALIBRATION DATA
        // -------------
        FrequencySegments = new List<FrequencySegment>
        {
            new FrequencySegment(1, FrequencyRange.Min.GetCopy(), FrequencyRange.Max.GetCopy(), 
                new FrequencyMagnitude(10, FrequencyUnit.MHz)) 
        };
    }

    public void FieldStrengthChanged(IDeviceParameter FieldstrengthParam)
    {
        System.Console.WriteLine("Fieldstrength set to: " + FieldstrengthParam.ValueAsString);
    }
    
    /// <summary>
    /// Only writes the value to the console. The count ReadData uses comes from _nrReadOut through
    /// NrReadOutChanged, not from here.
    /// </summary>
    public override void SetNrReads(IDeviceParameter nrReads)
    {
        System.Console.WriteLine("SetNrReads set to: " + nrReads.ValueAsString);
    }

    void NrReadOutChanged(IDeviceParameter parameter)
    {
        // A non-numeric choice, such as "Infinity", leaves _readoutCount unchanged.
        ushort count;
        // When the parameter's string form parses as a ushort, for example "15", the next ReadData
        // issues 15 queries and fills 15-element arrays.
        if (ushort.TryParse(_nrReadOut.ToString(), out count))
            _readoutCount = count;
    }

    /// <summary>
    /// Builds a new list on each call, so callers get new specification instances, not the ones
    /// held by _probeParameter.
    /// </summary>
    public override SensorsList GetSensorsList()
    {
        return CreateSensorsList();
    }

    private SensorsList CreateSensorsList()
    {
        return new(new List<FieldProbeSpecification>()
        {
            new FL7030(),
            new FL7006(),
            new FL7218(),
            new FL7040(), 
            new FL7060(),
            new PL7004()
        } );
    }

    protected override void PreInit1()
    {
        // Probe responds?
        try
        {
            // The reply is discarded, because this query only tests whether the probe answers. On
            // IOException the connection is closed before a new IOException with a clearer message
            // is thrown.
            QueryCommand("*IDN?");
        }
        catch (System.IO.IOException)
        {
            Disconnect();
            throw new System.IO.IOException("Probe doesn't respond on the given port.");
        }

        // Only values used for the connection dialog
        string serialNumber = QueryCommand("SN?");
        string identificationString = QueryCommand("I");
        // The reply must hold at least six comma-separated fields, since indexes 1, 2, 3 and 5 are
        // read. A shorter reply throws IndexOutOfRangeException.
        string[] identificationStrings = identificationString.Split(new char[] {','});
        string devName = identificationStrings[1];
        string devFirmware = identificationStrings[3];
        string deviceSerialNumber = identificationStrings[2];
        string status = identificationStrings[5];

        // Manual parameters
        _deviceName.ValueAsString = devName;
        _deviceFirmware.ValueAsString = devFirmware;

        // Probe read parameters
        _probeParameter.Magnitude!.Value.DeviceParameters.Get("Serial Number").ValueAsString = deviceSerialNumber;
        _probeParameter.Magnitude!.Value.DeviceParameters.Get("Model").ValueAsString = devName;
        _probeParameter.Magnitude!.Value.DeviceParameters.Get("Firmware").ValueAsString = devFirmware;
        _probeParameter.Magnitude!.Value.DeviceParameters.Get("Status").ValueAsString = status;
    }

    /// <summary>
    /// Only writes the frequency to the console; no command is sent to the probe.
    /// </summary>
    public override void SetFrequency(FrequencyMagnitude magnitude)
    {
        Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
    }

    public override FieldProbeOutput ReadData()
    {
        // With the default _readoutCount of 5, five "D" queries are made and each array holds five
        // samples.
        double[] x = new double[_readoutCount];
        double[] y = new double[_readoutCount];
        double[] z = new double[_readoutCount];
        double[] t = new double[_readoutCount];
        var fieldStrengthUnit = FieldStrengthUnit.Vperm;

        for (int i = 0; i < _readoutCount; i++)
        {
            var load = QueryCommand("D");
            // Each reply is cut at fixed offsets: characters 2–5 give x, 6–9 give y, 10–13 give z
            // and 14–17 give the fourth value. A reply shorter than 18 characters makes Substring
            // throw.
            x[i] = StringToDouble(load.Substring(2, 4));
            y[i] = StringToDouble(load.Substring(6, 4));
            z[i] = StringToDouble(load.Substring(10, 4));
            t[i] = StringToDouble(load.Substring(14, 4));
        }

        // Each field's samples are reduced by Tools.WeightedAverage with an argument of 10, then
        // converted to decimal and tagged as V/m.
        var valx = Tools.WeightedAverage(x, 10);
        var valy = Tools.WeightedAverage(y, 10);
        var valz = Tools.WeightedAverage(z, 10);
        var valt = Tools.WeightedAverage(t, 10);

        var xavg = new FieldStrengthMagnitude(Convert.ToDecimal(valx), fieldStrengthUnit);
        var yavg = new FieldStrengthMagnitude(Convert.ToDecimal(valy), fieldStrengthUnit);
        var zavg = new FieldStrengthMagnitude(Convert.ToDecimal(valz), fieldStrengthUnit);
        var tval = new FieldStrengthMagnitude(Convert.ToDecimal(valt), fieldStrengthUnit);

        FieldProbeOutput output = new FieldProbeOutput(xavg, yavg, zavg, tval, null);
        return output;

    }
    
    public override AngleMagnitude GetAxisAngle(FieldAxis axis)
    {
        // Returns fixed angles of 0, 120 and 240 degrees for X, Y and Z. Any other axis value also
        // yields 0 degrees.
        switch (axis)
        {
            case FieldAxis.X:
                return new AngleMagnitude(0, AngleUnit.Degree);
            case FieldAxis.Y:
                return new AngleMagnitude(120, AngleUnit.Degree);
            case FieldAxis.Z: 
                return new AngleMagnitude(240, AngleUnit.Degree);
            default:
                return new AngleMagnitude(0, AngleUnit.Degree);
        }
    }

    /// <summary>
    /// Passes the parameter name and value to Print and does nothing else.
    /// </summary>
    public override void SetRange(IDeviceParameter param)
    {
        Print(param.Name, param.ValueAsString);
    }

}
