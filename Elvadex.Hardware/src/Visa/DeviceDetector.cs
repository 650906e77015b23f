/*
 * Detects measurement instruments through VISA resource searches and checks a set of configured
 * drivers against what was found. FindInstruments opens the session and runs one pattern search
 * per requested interface family. It also tries a separate serial-port device finder during the
 * USB stage. SearchDevices sends an identification query to each matched resource and turns the
 * reply into a DeviceInfo through ParseIDNString, or through per-slot queries for a multi-slot
 * chassis. VerifyDevice runs that search for its drivers' interfaces, matches results to pool
 * driver instances by normalised device name, and pre-initialises each required driver or throws.
 */
using Elvadex.Hardware.Comunication;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elvadex.Hardware.Drivers;
using Elvadex.Common;
using Elvadex.Common.Gui;
using Elvadex.Hardware.Microchip;

namespace Elvadex.Hardware.Visa
{
  /// <summary>
  /// Inherits the VISA session plumbing used here: SessionHandle, Init, Deinit, HandleStatus and
  /// ToAsciiString. SearchDevices and ParseRsrcEx read SessionHandle, so they are only meaningful
  /// between the Init and Deinit calls that FindInstruments makes.
  /// </summary>
  public class DeviceDetector : VisaSession
  {
    /// <summary>
    /// Manufacturer and model given to a resource that answered an identification query whose reply
    /// ParseIDNString could not interpret.
    /// </summary>
    public const String UNKNOWN_VALUE = "";

    /// <summary>
    /// VISA status that the search code treats as "no matching resource" rather than as an error to
    /// pass to HandleStatus.
    /// </summary>
    private const int VI_ERROR_RSRC_NFOUND = -1073807343;

    /// <summary>
    /// Verifies if all provided drivers are connected else it throws the exception
    /// </summary>
    /// <param name="driversToCheck"></param>
    public void VerifyDevice(DeviceDriver[] driversToCheck, DeviceDriverPool deviceDriverPool)
    {
      int index;
      List<Interfaces> uniqueInterfaces = new List<Interfaces>();
      Elvadex.Hardware.Drivers.DeviceDriver[] tmpDevices = driversToCheck;

      foreach (Elvadex.Hardware.Drivers.DeviceDriver ddi in driversToCheck)
      {
        if (ddi.Interface != null)
        {
          if (!uniqueInterfaces.Contains(ddi.Interface.Magnitude.Value))
          {
            uniqueInterfaces.Add(ddi.Interface.Magnitude.Value);
          }
        }
      }

      // The search may replace GPIB-prefixed entries in this list with the plain GPIB value, since
      // FindInstruments edits the list in place.
      List<DeviceInfo> deviceInfoChecked = FindInstruments(uniqueInterfaces);
      Dictionary<String, DeviceInfo> deviceInfoDictChecked = new Dictionary<String, DeviceInfo>();

      foreach (DeviceInfo di in deviceInfoChecked)
      {
        // Every pool driver instance whose manufacturer, model and interface match a found device
        // gets that DeviceInfo, which links found hardware to driver names.
        tmpDevices = deviceDriverPool.GetDriverInstances(di.Manufacturer, di.Model, di.Interface.ToString());

        for (index = 0; index < tmpDevices.Length; index++)
        {
          DeviceDriver ddi = tmpDevices[index];

          ddi.DeviceInfo = di;

          // Keys are upper-cased and trimmed, so " scope1 " and "SCOPE1" match. A driver without a
          // name maps to the empty key, and the first device stored under any key wins.
          String key = ddi.DeviceName == null ? "" : ddi.DeviceName.ToUpper().Trim();

          if (!deviceInfoDictChecked.ContainsKey(key))
          {
            deviceInfoDictChecked.Add(key, di);
          }
        }
      }

      // Second pass over the requested drivers. Each one with a searchable interface must find its
      // name key in the map built above.
      for (index = 0; index < driversToCheck.Length; index++)
      {
        DeviceDriver ddi = driversToCheck[index];

        if (ddi.Interface == null)
          continue;

        if (ddi.Interface.ValueAsString == Interfaces.RS232.ToString() || ddi.Interface.ValueAsString == Interfaces.ASRL.ToString())
          continue; // RS232 and ASRL are ignored because they dont respond to the FindInstruments queries.

        var key = ddi.DeviceName == null ? "" : ddi.DeviceName.ToUpper().Trim();

        if (!deviceInfoDictChecked.ContainsKey(key))
        {
          // Stops at the first missing device, so later drivers in the array are neither checked
          // nor pre-initialised.
          throw new Exception(ddi.Manufacturer + "  " + ddi.Models.ValueAsString + " not connected.");
        }
        else
        {
          ddi.DeviceInfo = deviceInfoDictChecked[key];

          try
          {
            // PreInit runs only after DeviceInfo is assigned, so it can use the found device's
            // address and identity. Its failure is wrapped with the driver's manufacturer and
            // model.
            ddi.PreInit();
          }
          catch (Exception ex)
          {
            throw new Exception(ddi.Manufacturer + "  " + ddi.Models.ValueAsString + " pre-initialization failed.", ex);
          }
        }
      }
    }

    /// <summary> 
    /// Logic for search devices
    /// </summary>
    /// <param name="interfacesToCheck">if null then all interfaces are searched</param>
    /// <param name="progressMonitor">can be null</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<DeviceInfo> FindInstruments(List<Interfaces> interfacesToCheck = null, IProgressMonitor progressMonitor = null)
    {
      // Abort is checked between search stages. SearchDevices is called with no monitor, so one
      // pattern search runs to its end once started.
      if (progressMonitor != null)
        progressMonitor.ProgressIntermediate = true;

      Init();
      List<DeviceInfo> responseList = new List<DeviceInfo>();
      uint hFindList;
      int retCnt;
      byte[] sb = new byte[100];

      // Interfaces are compared as whole enum values below, so every GPIB variant must be folded
      // into the one value that triggers the GPIB stage.
      if (interfacesToCheck != null)
      {
        for (int i = 0; i < interfacesToCheck.Count; i++)
        {
          if (interfacesToCheck[i].ToString().StartsWith(Interfaces.GPIB.ToString()))// In case of classic GPIB is search equal GPIB*::INSTR
          {
            interfacesToCheck[i] = Interfaces.GPIB;
          }
        }
      }
      //GPIB 
      if (interfacesToCheck == null || interfacesToCheck.Contains(Interfaces.GPIB))
      { 
        if (progressMonitor == null || !progressMonitor.IsAborted)
        {
          if(progressMonitor!=null)progressMonitor.Message = "Searching for GPIB devices...";

          int status;
          // Searches for a GPIB interface board first. Instruments are searched only when that
          // query does not report "not found", and any other error goes through HandleStatus.
          status = Visa32.viFindRsrc(SessionHandle, "GPIB?::INTFC", out hFindList, out retCnt, sb);

          if (status != VI_ERROR_RSRC_NFOUND)
          {
            HandleStatus(status);
            responseList.AddRange(SearchDevices("GPIB?::?*INSTR", null));
          }
        }
      }
      //TCP INSTR
      if (interfacesToCheck == null || interfacesToCheck.Contains(Interfaces.TCPIP))
      { 
        if (progressMonitor != null)
        {
          if (!progressMonitor.IsAborted)
            progressMonitor.Message = "Searching for TCP/IP devices...";
        }
        
        // Instrument resources and raw socket resources are searched as two separate patterns, and
        // each result is added to the same list.
        if(progressMonitor ==null || !progressMonitor.IsAborted)
          responseList.AddRange(SearchDevices("TCPIP?::?*INSTR", null));

        if (progressMonitor == null || !progressMonitor.IsAborted)
          responseList.AddRange(SearchDevices("TCPIP?*SOCKET", null));
      }
      //USB
      if (interfacesToCheck == null || interfacesToCheck.Contains(Interfaces.USB))
      {
        if (progressMonitor != null)
        {
          if(!progressMonitor.IsAborted)
            progressMonitor.Message = "Searching for USB devices...";
        }


        if(progressMonitor==null || !progressMonitor.IsAborted)
          responseList.AddRange(SearchDevices("USB?*", null));

        if (progressMonitor == null || !progressMonitor.IsAborted)
        {
          try
          {
            // Runs inside the USB stage. A device it finds is reported on the RS232 interface with
            // its COM port as the address. Any exception from the finder is shown to the user and
            // does not stop the search.
            Microchip.Microchip mc = new Microchip.Microchip();
            Microchip.Microchip.MicrochipDeviceInfo di = mc.findDevice();

            if (di != null)
            {
              DeviceInfo deviceInfo = new DeviceInfo(Interfaces.RS232,di.ComPort, di.Manufacturer,di.Model);
              deviceInfo.Version = di.Version;
              responseList.Add(deviceInfo);
            }
          }
          catch (Exception ex)
          {
            ApplicationMessageHandler.ShowError("Microchip USB device detection error.", ex);
          }
        }
      }

      // Closes the session opened by Init. It is reached only when no exception escaped the stages
      // above.
      Deinit();
      return responseList;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private List<DeviceInfo> SearchDevices(String searchString, IProgressMonitor progressMonitor = null)
    {
      List<DeviceInfo> responseList = new List<DeviceInfo>();
      uint hFindList;
      int retCnt;
      byte[] sb = new byte[100];

      // The reply is trimmed of nothing here. An empty or null reply leads to a second try with
      // the alternative query below.
      const string IDN = "*IDN?\n";

      int status;
      
      status = Visa32.viFindRsrc(SessionHandle, searchString, out hFindList, out retCnt, sb);

      if (status != VI_ERROR_RSRC_NFOUND)
      {
        HandleStatus(status);
      }

      for (int i = 0; i < retCnt; i++)
      {
        if (progressMonitor != null && progressMonitor.IsAborted) break;
        try
        {
          var resourceConnectionString = ToAsciiString(sb);
          // A ConnectionOpenException from this call skips the resource. Control still reaches the
          // viFindNext step, so the remaining matches are visited.
          var responseIdn = QueryDevice(resourceConnectionString, IDN);

          ParseRsrcExResult parseRsrcExResult = ParseRsrcEx(resourceConnectionString);

          if (String.IsNullOrEmpty(responseIdn))
          {
            responseIdn = QueryDevice(resourceConnectionString, "ID?"); //Try to query device with alternative request when IDN not match
          }
          if (responseIdn != null)
          {
            // The chassis prefix is compared case-insensitively after leading whitespace. Such a
            // resource yields one DeviceInfo per responding slot instead of one for the whole
            // resource.
            if (responseIdn.TrimStart().ToUpper().StartsWith(("ETS Lindgren EMCenter").ToUpper()))
            {
              responseList.AddRange(GetDeviceInfosFromMultiEMC(resourceConnectionString));
            }
            else
            {
              DeviceInfo deviceInfo = ParseIDNString(responseIdn);
              if (deviceInfo == null)
              {
                deviceInfo = new DeviceInfo();
                deviceInfo.Manufacturer = UNKNOWN_VALUE;
                deviceInfo.Model = UNKNOWN_VALUE;
              }

              //Setup connection values from rsrsEx string
              ParseConnectionInfo(deviceInfo, resourceConnectionString);

              // AliasShort is the alias text after its last slash, or null when VISA reported no
              // alias.
              deviceInfo.Alias = parseRsrcExResult.AliasShort;

              responseList.Add(deviceInfo);
            }

          }

        }
        catch (ConnectionOpenException)//do not do anything if not opened successfuly
        {
        }

        //IF there is available device, move to next device
        if (i + 1 < retCnt)
        {
          sb = new byte[100];
          HandleStatus(Visa32.viFindNext(hFindList, sb));
        }
      }

      return responseList;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ParseConnectionInfo(DeviceInfo deviceInfo, string resourceConnectionString)
    {
      Interfaces intf;
      string address, serverAddress;

      Elvadex.Hardware.Visa.VisaSession.ParseConnectionString(resourceConnectionString, out intf, out address, out serverAddress);

      deviceInfo.Address = address;
      deviceInfo.Interface = intf;
      deviceInfo.ServerAddress = serverAddress;
    }

    /// <summary>
    /// Response is like: ET1000A_4_VER1.24p4ET1000A_5_VER1.24p4ET1000A_6_VER1.24p4ET1000A_7_VER1.24p4ET1000A_8_VER1.24p4ET1000A_9_VER1.24p4ET1000A_10_VER1.24p4
    /// </summary>
    /// <param name="resourceConnectionString"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<DeviceInfo> GetDeviceInfosFromMultiEMC(string resourceConnectionString)
    {
      List<DeviceInfo> responseList = new List<DeviceInfo>();

      int maxNumberOfSlotsToCheck = 7; // maximum number of EMC slots to cehck

      try
      {
        DeviceConnection deviceConnection = new DeviceConnection(resourceConnectionString);

        deviceConnection.Open();

        for (int index = 1; index <= maxNumberOfSlotsToCheck; index++)
        {
          deviceConnection.Write(index.ToString() + ":*IDN?" + "\n", true);
          string responseIdn = deviceConnection.ReadString(false);

          if (responseIdn != null)
          {
            // Replies starting with ERROR (case-insensitive) mark empty slots. Replies that
            // ParseIDNString cannot read are skipped too.
            if (!responseIdn.TrimStart().ToUpper().StartsWith(("ERROR").ToUpper()))
            {
              DeviceInfo deviceInfo = ParseIDNString(responseIdn);
              if (deviceInfo == null)
                continue;

              deviceInfo.Slot = (index).ToString();

              ParseConnectionInfo(deviceInfo, resourceConnectionString);

              responseList.Add(deviceInfo);
            }
          }
        }

        deviceConnection.Close();
      }
      catch (Exception ex)
      {
        Log("Device detection: *IDN?"+ "\n" + " query error", ex);
      }

      return responseList;
    }

    /// <summary>
    /// Identification Query
    /// </summary>
    /// <param name="address">address of device to query</param>
    /// <param name="command">IEEE 488.2 “*IDN?” command</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private string QueryDevice(string address, string command, bool serialPort = false, byte terminationChar = 0x0D)
    {
      bool opened = false;

      try
      {
        DeviceConnection connection = new DeviceConnection(address);
        connection.Open();
        
        // Termination character handling is off by default (serialPort false). The default
        // character 0x0D is a carriage return.
        connection.TerminationCharacterEnabledAndAdded = serialPort;
        connection.TerminationCharacter = terminationChar;
        
        opened = true;
        connection.Write(command, true);
        var result = connection.ReadString(true);
        connection.Close();
        return result;
      }
      catch (Exception e)
      {
        Log("Device detection: " + command + " query error", e);
      }

      if (!opened)
        throw new ConnectionOpenException();

      return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Log(string message, Exception ex)
    {
      
    }

    /// <summary>
    /// Extracted data from VI_ATTR_RSRC_NAME
    /// </summary>
    protected class ParseRsrcExResult
    {
      public readonly String ConnectionString;

      public readonly Int16 IntfType;
      public readonly Int16 IntfNum;
      public readonly String RsrsClass;
      public readonly String ExpandedUnaliasedName;
      public readonly String Alias;

      /// <summary>
      /// Short version of alias
      /// </summary>
      public readonly String AliasShort;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public ParseRsrcExResult(String connectionString, Int16 intfType, Int16 intfNum, String rsrsClass, String expandedUnaliasedName, String alias)
      {
        ConnectionString = connectionString;
        IntfType = intfType;
        IntfNum = intfNum;
        RsrsClass = rsrsClass;
        ExpandedUnaliasedName = expandedUnaliasedName;
        Alias = alias;

        if (alias != null)
        {
          // For example, alias "lab/dmm1" gives AliasShort "dmm1", and an alias with no slash is
          // kept whole.
          int lastIndexOfSlash = alias.LastIndexOf("/");
          if (lastIndexOfSlash != -1)
          {
            AliasShort = alias.Substring(lastIndexOfSlash + 1);
          }
          else
          {
            AliasShort = alias;
          }
        }
      }
    }


    /// <summary>
    /// Parse 488.2 mandatory data format
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected ParseRsrcExResult ParseRsrcEx(string connectionString)
    {
      short intfType, intfNum;
      byte[] rsrsClass = new byte[100];
      byte[] exUnaliasedName = new byte[100];
      byte[] alias = new byte[100];

      Visa32.viParseRsrcEx(SessionHandle, connectionString, out intfType, out intfNum, rsrsClass, exUnaliasedName, alias);

      return new ParseRsrcExResult(connectionString, intfType, intfNum, ToAsciiString(rsrsClass), ToAsciiString(exUnaliasedName), ToAsciiString(alias));
    }

    /// <summary>
    /// Parse 488.2 mandatory Identification Format
    /// </summary>
    /// <param name="idn"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DeviceInfo ParseIDNString(String idn)
    {
      if (string.IsNullOrEmpty(idn))
      {
        return null;
      }

      if (idn.StartsWith("D.A.R.E!! RadiTower"))
      {
        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = "DARE!!";
        response.Model = "RadiTower";
        response.SerialNo = "";
        // The version is whatever remains once the fixed leading text is removed, with trailing
        // whitespace trimmed.
        response.Version = idn.Replace("D.A.R.E!! RadiTower version ", "").TrimEnd();
        return response;
      }

      if (idn.StartsWith("AP32"))
      {
        // Needs at least three space-separated words. The model is the first two words, and the
        // serial is the third word without its line ending and first four characters: "AP32 B
        // SER=123\n" gives serial "123".
        String[] parts = idn.Split(new char[] { ' ' });

        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = "PRANA";
        response.Model = parts[0] + " " + parts[1];

        if (parts[2].EndsWith("\n"))
        {
          parts[2] = parts[2].Replace("\n", null);
        }

        if (parts[2].EndsWith("\r"))
        {
          parts[2] = parts[2].Replace("\r", null);
        }

        response.SerialNo = parts[2].Remove(0, 4).Trim();
        response.Version = "";
        return response;
      }

      if (idn.TrimStart().StartsWith("E - S"))
      {
        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = "HD-GmbH";
        response.Model = "HD100";
        response.SerialNo = "";
        response.Version = "";
        return response;
      }

      var parsed = idn.Split(',');

      // For these prefixes the comma fields are manufacturer, model and version. The model and
      // version are set only when present, and the serial is always empty.
      if (idn.StartsWith("BONN") || idn.StartsWith("ETS-Lindgren") || idn.StartsWith("EM Electronics") || idn.ToLower().StartsWith("maturo"))
      {
        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = parsed[0].Trim();

        if (parsed.Length > 1)
        {
          response.Model = parsed[1].Trim();
        }

        response.SerialNo = "";

        if (parsed.Length > 2)
        {
          response.Version = parsed[2].Trim();
        }

        return response;
      }

      // Here field 1 is skipped: fields 0, 2 and 3 become manufacturer, model and version.
      if (idn.StartsWith("TA Engineering"))
      {
        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = parsed[0].Trim();

        if (parsed.Length > 2)
        {
          response.Model = parsed[2].Trim();
        }

        response.SerialNo = "";

        if (parsed.Length > 3)
        {
          response.Version = parsed[3].Trim();
        }

        return response;
      }

      // Standard four-field form: manufacturer, model, serial, version. A leading quote is removed
      // from the first field. Newlines and quotes are removed from the fourth field:
      // "X,M1,SN1,2.0\"\n" gives version "2.0".
      if (parsed.Length > 3)
      {
        string quote = '"'.ToString();

        if (parsed[0][0] == '"')
        {
          parsed[0] = parsed[0].Remove(0, 1);
        }

        if (parsed[3].EndsWith("\n"))
        {
          parsed[3] = parsed[3].Replace("\n", null);
        }

        if (parsed[3].EndsWith(quote))
        {
          parsed[3] = parsed[3].Replace(quote, null);
        }

        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = parsed[0].Trim();
        response.Model = parsed[1].Trim();
        response.SerialNo = parsed[2].Trim();
        response.Version = parsed[3].Trim();

        return response;
      }

      if (parsed.Length == 3)
      {
        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;

        // With exactly three fields, a specific first field (case-insensitive) is read as
        // manufacturer, model and serial. Any other reply takes a fixed manufacturer and uses
        // field 0 as the model.
        if (parsed[0].Trim().ToLower() == "Frankonia".ToLower())
        {
          response.Manufacturer = "Frankonia";
          response.Model = parsed[1].Trim();
          response.SerialNo = parsed[2].Trim();
          response.Version = "";
        }
        else
        {
          response.Manufacturer = "Hewlett Packard";
          response.Model = parsed[0].Trim();
          response.SerialNo = "";
          response.Version = "";
        }

        return response;
      }

      if (parsed.Length == 2)
      {
        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = parsed[0].Trim();
        response.Model = parsed[1].Trim();
        response.SerialNo = String.Empty;
        response.Version = String.Empty;
        return response;
      }

      // A single field is accepted only when it is exactly this model token after trimming.
      // Anything else falls through to null.
      if (parsed.Length == 1 && parsed[0].Trim().Equals("HP3458A")) {

        DeviceInfo response = new DeviceInfo();
        response.IDNResponse = idn;
        response.Manufacturer = "Hewlett Packard";
        response.Model = "3458A";
        response.SerialNo = String.Empty;
        response.Version = String.Empty;
        return response;
      }

      return null;
    }

    /// <summary>
    /// Splits the option string by "," and trims each value
    /// </summary>
    /// <param name="opt"></param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<String> ParseOPTString(String opt)
    {
      if (opt != null)
      {
        String[] parsedA = opt.Split(new char[] { ',' });

        List<String> parsed = new List<string>();

        foreach (String value in parsedA)
        {
          parsed.Add(value.Trim());
        }

        return parsed;
      }

      return null;
    }
  }
}
