/*
 * Static helpers that treat each subfolder of a plugins directory as one plugin, and that find
 * which names of one list are absent from another.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ApplicationUpdater
{
    public class PluginsChecker
    {
        /// <summary>
        /// A directory that does not exist gives an empty list rather than an error.
        /// </summary>
        public static List<String> GetPluginNames(String pluginDirectoryPath)
        {
            List<String> result = new List<String>();
            if (Directory.Exists(pluginDirectoryPath))
            {
                String[] dirs = Directory.GetDirectories(pluginDirectoryPath);
                foreach (String dir in dirs)
                {
                    result.Add(Path.GetFileName(dir));
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps list1's order and its duplicates, and matching is case-sensitive: {A,B,b} against
        /// {b} gives {A,B}.
        /// </summary>
        public static List<String> Compare(List<String> list1, List<String> list2)
        {
            List<String> result = new List<String>();
            foreach (String aux in list1)
            {
                if (!list2.Contains(aux))
                {
                    result.Add(aux);
                }
            }
            return result;
        }
    }
}
