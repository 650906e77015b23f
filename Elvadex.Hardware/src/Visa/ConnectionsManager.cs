/*
 * Keeps a process-wide list of VISA session handles and mirrors it to a file in the application
 * data folder, so that sessions left open by an earlier run can be closed later. A single lazily
 * created ConnectionsManager owns a Connections object holding the list. CloseConnections loads
 * that list from the file, or starts empty, and must run before AddConnectionHandle or
 * RemoveConnectionHandle, which use the loaded list. Each change to the list rewrites the whole
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elvadex.Common.IO;
using Elvadex.Common;
using Elvadex.Hardware.Drivers;

namespace Elvadex.Hardware.Visa
{
    /// <summary>
    /// Used to store multiple insances of same device instrument handles
    /// </summary>
    public class ConnectionsManager : VisaSession
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ConnectionsManager GetInstance()
        {
            // The lock makes concurrent first callers share one instance instead of each creating
            // its own.
            lock (padlock)
            {
                if (instance == null)
                {
                    instance = new ConnectionsManager();
                }
                return instance;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ConnectionsManager()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        ~ConnectionsManager()
        {
            // The static instance field keeps the object reachable, so this finaliser normally
            // runs only at process shutdown.
            Deinit();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CloseConnections()
        {
            string fileName = ApplicationDataPath;
            if (!File.Exists(fileName))
            {
                connections = new Connections();
            }
            else
            {
                connections = ObjectUtils.Load<Connections>(fileName);
            }

            // The loop iterates a copy because it removes entries from connections.Handles;
            // removing from the list being enumerated would throw.
            List<uint> infiniteConnections = new List<uint>(connections.Handles);

            if (infiniteConnections.Count > 0)
            {
                // The VISA session is initialised only when there is at least one handle to close,
                // so an empty or missing file starts no session.
                Init();
            }

            foreach (uint h in infiniteConnections)
            {
                if (DEBUG)
                {
                    Console.WriteLine("ConnectionsManager: Closing connection " + h);
                }
                // If closing throws, the exception is printed and the handle stays in the list, so
                // it is saved again and retried on the next call.
                try
                {
                    HandleStatus(Visa32.viClose(h));
                    connections.Handles.Remove(h);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            // Saving runs even when nothing was closed, so a missing file gets written with an
            // empty list.
            SaveConnections();
        }

        private string ApplicationDataPath => Path.Combine(Paths.ApplicationDataPath, "connections");

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddConnectionHandle(uint handle)
        {
            // A handle already in the list is ignored and the file is not rewritten.
            if (!connections.Handles.Contains(handle))
            {
                if (DEBUG)
                {
                    Console.WriteLine("ConnectionsManager: Adding connection " + handle);
                }
                connections.Handles.Add(handle);
                SaveConnections();
            }
        }

        /// <summary>
        /// Removes a handle from the list
        /// </summary>
        /// <param name="handle"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveConnectionHandle(uint handle)
        {
            // An unknown handle is ignored and the file is left untouched.
            if (connections.Handles.Contains(handle))
            {
                if (DEBUG)
                {
                    Console.WriteLine("ConnectionsManager: Removing connection " + handle);
                }
                connections.Handles.Remove(handle);
                SaveConnections();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveConnections()
        {
            // A failed save is only printed, so the in-memory list and the file can differ until
            // the next successful save.
            try
            {
                ObjectUtils.Save(connections, ApplicationDataPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private Connections connections;
        private static readonly object padlock = new object();
        private static ConnectionsManager instance = null;
        private static bool DEBUG = true;
    }

    /// <summary>
    /// Wrapper class for all connections (handles) in the list.
    /// This will be kept in a file, so when a program crashes it can be 
    /// used to close any open sessions.
    /// </summary>
    [Serializable]
    public class Connections
    {
        public Connections()
        {
            _handles = new List<uint>();
        }

        /// <summary>
        /// Callers get the list itself and change it in place; there is no setter.
        /// </summary>
        public List<uint> Handles
        {
            get { return _handles; }
        }
        private readonly List<uint> _handles;
    }
}
