namespace Daltalix.Hardware.Communication
{
    /// <summary>
    /// The connection a driver talks to its instrument through (SCPI text, binary blocks and the
    /// IEEE-488.2 status byte / service request).
    /// </summary>
    public interface ICommunication
    {
        ResourcesPool SearchForResources(string filter);

        bool OpenConnection(string address, string type);

        bool OpenConnection(DeviceResource resource);

        object getSession();

        bool CloseConnection();

        /// <summary>
        /// Sends a command and returns the text sent.
        /// </summary>
        string Write(string command);

        byte[] Read(int length);

        int ReadInt();

        string ReadString();

        string ReadString(bool ignoreTimeout);

        int ReadSTB();

        void EnableSRQ();

        void EnableSRQ(int sre, int ese);

        void SetSRQTimeout(int sec);

        /// <summary>
        /// Waits for the service request that ends a command sent with *OPC.
        /// </summary>
        void WaitForSRQ();

        void SetSTBFilter(int val);

        int GetSTBFilter();

        bool TerminationCharacterEnabled { get; set; }

        int Timeout { get; set; }

        byte TerminationCharacter { get; set; }
    }
}
