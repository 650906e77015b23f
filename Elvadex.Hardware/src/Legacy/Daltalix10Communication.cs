/*
 * Adapts an existing DeviceConnection to the ICommunication interface. Reads, writes, status-byte
 * and SRQ calls, the timeout and the termination settings all pass straight through to the wrapped
 * connection. Resource search, opening, closing and session access throw NotSupportedException, so
 * the connection must already be set up and managed outside this class.
 */
using Daltalix.Hardware.Communication;
using Elvadex.Hardware.Visa;
using System;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10Communication : ICommunication
    {
        /// <summary>
        /// Every supported member forwards to this connection; nothing is cached here.
        /// </summary>
        private readonly DeviceConnection connection;

        public Daltalix10Communication(DeviceConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Resource discovery and the connection lifecycle are not handled by this adapter.
        /// </summary>
        public ResourcesPool SearchForResources(string filter)
        {
            throw new NotSupportedException();
        }

        public bool OpenConnection(string address, string type)
        {
            throw new NotSupportedException();
        }

        public bool OpenConnection(DeviceResource resource)
        {
            throw new NotSupportedException();
        }

        public object getSession()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends the command with true as the connection's second argument and returns the command
        /// it was given, not a reply from the device.
        /// </summary>
        public string Write(string command)
        {
            connection.Write(command, true);
            return command;
        }

        public byte[] Read(int length)
        {
            return connection.Read(length);
        }

        public int ReadInt()
        {
            return connection.ReadInt();
        }

        /// <summary>
        /// Both ReadString overloads pass false to the connection, whatever ignoreTimeout holds.
        /// </summary>
        public string ReadString(bool ignoreTimeout = false)
        {
            return connection.ReadString(false);
        }

        public string ReadString()
        {
            return connection.ReadString(false);
        }

        public int ReadSTB()
        {
            return connection.ReadSTB();
        }

        public void EnableSRQ()
        {
            connection.EnableSRQ();
        }

        public void EnableSRQ(int sre, int ese)
        {
            connection.EnableSRQ(sre, ese);
        }

        public void SetSRQTimeout(int sec)
        {
            connection.SetSRQTimeout(sec);
        }

        /// <summary>
        /// Returns at once without calling the connection.
        /// </summary>
        public void WaitForSRQ()
        {
        }

        public bool CloseConnection()
        {
            throw new NotSupportedException();
        }

        public void SetSTBFilter(int val)
        {
            connection.SetSTBFilter(val);
        }

        public int GetSTBFilter()
        {
            return connection.GetSTBFilter();
        }

        /// <summary>
        /// Maps onto the connection's TerminationCharacterEnabledAndAdded property, so getting and
        /// setting act on that one flag.
        /// </summary>
        public bool TerminationCharacterEnabled
        {
            get
            {
                return connection.TerminationCharacterEnabledAndAdded;
            }
            set
            {
                connection.TerminationCharacterEnabledAndAdded = value;
            }
        }

        public int Timeout
        {
            get
            {
                return connection.Timeout;
            }
            set
            {
                connection.Timeout = value;
            }
        }

        public byte TerminationCharacter
        {
            get
            {
                return connection.TerminationCharacter;
            }
            set
            {
                connection.TerminationCharacter = value;
            }
        }
    }
}
