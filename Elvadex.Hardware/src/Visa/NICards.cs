/*
 * Reads the device entries that Windows lists under the ni488k service in the local machine
 * registry and writes them, one per line, to a text file in the shared log directory. LogCardsList
 * calls ReadRegistryEntries and passes the joined result to FileIO.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using Elvadex.Common.IO;

namespace Elvadex.Hardware.Visa
{
	public class NICards
	{
		public const string LOG_FILE_NAME = "NICards.txt";

		public List<string> ReadRegistryEntries()
		{
            // Needs read access to HKEY_LOCAL_MACHINE; a missing key becomes an IOException rather
            // than an empty list.
            RegistryKey registry = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\ni488k\\Enum");
			if (registry == null)
			{
				throw new IOException("NI registry entry SYSTEM\\CurrentControlSet\\Services\\ni488k\\Enum not found in the registry");
			}
			Dictionary<string, string> enum_vals = new Dictionary<string, string>();

			foreach (string value_name in registry.GetValueNames())
			{
				// Every value is turned into text, so the numeric Count value is also stored as a
				// string and parsed below.
				string value_data = registry.GetValue(value_name).ToString();
				enum_vals[value_name] = value_data;
			}

            List<string> results = new List<string>();
            string count_result;
			enum_vals.TryGetValue("Count", out count_result);
			if (count_result != null)
			{
				// Count says how many numbered values follow. For example, Count = 2 reads the
				// values named "0" and "1". Without a Count value the list stays empty, and a
				// Count that is not an integer makes int.Parse throw.
				for (int i = 0, e = int.Parse(count_result); i < e; i++)
				{
					// An index with no value of that name throws KeyNotFoundException from the
					// dictionary.
					results.Add(enum_vals[i.ToString()]);
				}
			}
			return results;
		}

		public void LogCardsList() 
		{
			List<string> enumResults = ReadRegistryEntries();
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string res in enumResults)
			{
				stringBuilder.Append(res).Append("\n");
			}
			FileIO.WriteTextToFile(Path.Combine(Elvadex.Common.IO.Paths.LogDir, LOG_FILE_NAME), stringBuilder.ToString(), false);
		}
	}
}
