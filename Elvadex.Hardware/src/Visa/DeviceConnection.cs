/*
 * Runs one VISA instrument session: it opens the session on demand, takes VISA locks on it, writes
 * text commands, reads replies and checks the instrument's status byte after commands that must
 * complete. Write, Query, ReadString, Read and the ReadAsByteArray methods first call EnsureOpen,
 * which opens only while _connectionId is zero, so after Close or a power resume the next use
 * opens a fresh session. VISA calls in Open, Close, the reads and writes and most attribute
 * setters run under one static LockObject shared by every instance. Because Monitor locks are
 * reentrant, nested calls such as Query into Write into ProcessWriteCommand run on the same thread
 * without blocking. Safe writes append *OPC and then either wait for the VISA service-request
 * event or poll the status byte, and HandleStatusRegisters passes each set bit to a registered
 * IStbHandler or to a built-in reader that throws IOException on a reported error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Elvadex.Hardware.Visa;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using Elvadex.Common;
using Elvadex.Common.IO;



namespace Elvadex.Hardware.Visa
{
    /// <summary>
    /// Builds on VisaSession, whose SessionHandle, Init, FindInstrument, HandleStatus,
    /// ToAsciiString, _connectionString and _debug members this class uses.
    /// </summary>
    public class DeviceConnection : VisaSession
    {
        #region Private variables

        /// <summary>
        /// True while this session holds the exclusive VISA lock; SetExclusiveLock and
        /// ReleaseExclusiveLock check it so neither call is repeated on the same session.
        /// </summary>
        private bool _settingExclusiveLock;
        private IStbHandler _failureHandler;
        /// <summary>
        /// Static, so it turns command logging on or off for every connection at once;
        /// InternalWrite reads it for each message.
        /// </summary>
        public static bool LogCommands;
        private uint _connectionId;
        /// <summary>
        /// Last message that InternalWrite sent with storeLastCommand true, including any appended
        /// termination character. Error messages add it after "Command:". The status readers write
        /// with storeLastCommand false so that it keeps naming the command that caused the error.
        /// </summary>
        private string _failedCommand;
        private bool _useLocks;
        private bool _lockedShared;
        /// <summary>
        /// One monitor for all instances, so two connections never run the locked VISA paths at the
        /// same time. It is entered again by nested calls on the same thread.
        /// </summary>
        private static readonly object LockObject;
        /// <summary>
        /// When true, ProcessWriteCommand logs how many milliseconds each safe write took, for
        /// every connection.
        /// </summary>
        public static bool ProfileWriteSafeCommands;
        private byte _terminationCharacter = DEFAULT_TERMINATION_CHARACTER;
        /// <summary>
        /// Holds the text read from the sharedlock file, not a path; SetSharedLock passes it as the
        /// access key of the shared lock.
        /// </summary>
        private static string _SHARED_LOCK_FILE_PATH;
        /// <summary>
        /// Event status enable mask last sent by EnableSRQ; Open sends it again after a reconnect.
        /// </summary>
        private int _esEnableReg;
        /// <summary>
        /// Only caches the last value given to the Timeout property; it stays 0 until that property
        /// is set.
        /// </summary>
        private int _timeoutInMsec;
        /// <summary>
        /// Seconds allowed for the polling deadline in ReadSRQStatus and for the event wait in
        /// EventDrivenOperation.
        /// </summary>
        private int _srqTimeoutInSec = 5;
        /// <summary>
        /// Mask ANDed onto every status byte before it is tested; 0xff keeps all eight bits.
        /// </summary>
        private int _stbFilter = 0xff;
        private bool _termCharEnabled;
        /// <summary>
        /// When true, InternalWrite appends TerminationCharacter to each outgoing message.
        /// </summary>
        private bool _termCharEnabledAndAdded;
        private bool _suppressEndOnReads;
        private bool _readStbCustom = false;
        protected string Address;
        /// <summary>
        /// Starts as Auto, the enum's zero value.
        /// </summary>
        private SRQMode _srqMode;
        private IStbHandler _questionableStatusHandler;
        private IStbHandler _outputQueueHandler;
        private IStbHandler _eventStatusHandler;
        private IStbHandler _operationStatusHandler;
        /// <summary>
        /// Only EnableSRQ sets it, and only to true; from then on Open re-enables SRQ on each
        /// reconnect.
        /// </summary>
        private bool _isSRQEnabled;
        private bool _isConnected;
        /// <summary>
        /// When true, ReadSTB asks for "*STB?" as a text query and parses the reply, instead of
        /// calling VISA's status byte read.
        /// </summary>
        public bool ReadSTBCustom
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _readStbCustom;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _readStbCustom = value;
            }
        }
        public const byte DEFAULT_TERMINATION_CHARACTER = 13;
        /// <summary>
        /// Open timeout in milliseconds, passed only to viOpen; the I/O timeout is set separately
        /// through Timeout.
        /// </summary>
        private readonly uint _timeout = 2000;
        private bool _sendEndOnWrites;
        protected Comunication.Interfaces Iface;
        protected string ServerAddress;
        private int _srEnableReg;
        public enum SRQMode
        {
            Auto,
            Polling,
            Event
        }

        /// <summary>
        /// Runs once, before the type is first used. It logs the card list and then creates the
        /// sharedlock file holding this process's Globals.Guid, but only when the file is missing.
        /// So the first process to run writes the key, and every later process on the same
        /// ApplicationDataPath reads that same key. For example, two processes started one after
        /// the other both pass the first process's GUID when they take the shared lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DeviceConnection()
        {
            LogCommands = false;
            ProfileWriteSafeCommands = false;
            LockObject = new object();

            try
            {
                // Failures of the card listing are swallowed. An exception escaping a static
                // constructor would surface as TypeInitializationException and leave the class
                // unusable.
                var cl = new NICards();
                cl.LogCardsList();
            }
            catch (Exception) {}

            string path = Path.Combine(Elvadex.Common.IO.Paths.ApplicationDataPath, "sharedlock");

            if (!File.Exists(path))
            {
                FileIO.WriteTextToFile(path, Globals.Guid.ToString(), false);
            }

            _SHARED_LOCK_FILE_PATH = FileIO.ReadTextFromFile(path);
        }

        public Comunication.Interfaces Interface
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.Iface;
            }
        }

        public string ConnectionString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _connectionString;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterPowerModeHandler()
        {
            // Both constructors subscribe each new instance; on resume PowerModeHandler drops that
            // instance's handles.
            SystemEvents.PowerModeChanged += PowerModeHandler;
        }

        #endregion

        #region Public properties

        public SRQMode SrqMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _srqMode; }
            // The event queue changes only when the answer of UsesSRQEvent changes. On GPIB, Auto
            // to Polling disables it and Polling to Event enables it. On TCPIP, Auto to Polling
            // changes nothing, because neither mode waits on the event there.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The VISA event queue is toggled when the switch changes whether safe writes wait
                // on the event; Auto waits on it everywhere but on TCPIP.
                if (UsesSRQEvent(_srqMode) && !UsesSRQEvent(value))
                {
                    HandleStatus(Visa32.viDisableEvent(_connectionId, (uint) ReturnEventType.viAllEnabledEvents,
                        (uint) EventHandlingMechanism.ViQueue));
                }

                if (!UsesSRQEvent(_srqMode) && UsesSRQEvent(value))
                {
                    HandleStatus(Visa32.viEnableEvent(_connectionId, (uint) ReturnEventType.viEventServcReq,
                        (uint) EventHandlingMechanism.ViQueue, 0));
                }
                // Stored only after the VISA calls above have returned.
                _srqMode = value;
            }
        }

        /// <summary>
        /// Each handler, when set, replaces the built-in reader for one status byte bit in
        /// HandleStatusRegisters. FailureHandler takes bit 2 (4), QuestionableStatusHandler bit 3
        /// (8), OutputQueueHandler bit 4 (16), EventStatusHandler bit 5 (32) and
        /// OperationStatusHandler bit 7 (128). Setting null brings back the built-in reader.
        /// </summary>
        public IStbHandler FailureHandler
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _failureHandler; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _failureHandler = value; }
        }

        public IStbHandler QuestionableStatusHandler
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _questionableStatusHandler; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _questionableStatusHandler = value; }
        }

        public IStbHandler OutputQueueHandler
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _outputQueueHandler; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _outputQueueHandler = value; }
        }

        public IStbHandler EventStatusHandler
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _eventStatusHandler; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _eventStatusHandler = value; }
        }

        public IStbHandler OperationStatusHandler
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _operationStatusHandler; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _operationStatusHandler = value; }
        }

        public bool IsSRQEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isSRQEnabled; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _isSRQEnabled = value; }
        }

        /// <summary>
        /// Set to true at the end of Open, and to false by Close and by a power resume.
        /// ReadSRQStatus returns -1 as soon as it sees false.
        /// </summary>
        public bool IsConnected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isConnected; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _isConnected = value; }
        }

        public byte TerminationCharacter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _terminationCharacter;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Taken so that the character does not change while a read or write of any
                // connection is running.
                object syncRoot = DeviceConnection.LockObject;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);

                    // This setter does not call EnsureOpen, so it acts on the current session.
                    // Open writes DEFAULT_TERMINATION_CHARACTER through it on every open, so a
                    // value set before a reconnect is replaced.
                    HandleStatus(Visa32.viSetAttribute(_connectionId,
                        (uint) VisaAttribute.ViAttrTermchar, value));
                    _terminationCharacter = value;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Sets VISA's termination-character enable and also the flag that makes InternalWrite
        /// append the character. Open resets it to false on every open.
        /// </summary>
        public Boolean TerminationCharacterEnabledAndAdded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _termCharEnabledAndAdded; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                object syncRoot = DeviceConnection.LockObject;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);

                    HandleStatus(Visa32.viSetAttribute(_connectionId,
                        (uint) VisaAttribute.ViAttrTermcharEnable, value ? 1 : 0));
                    _termCharEnabledAndAdded = value;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Sets the same VISA attribute as TerminationCharacterEnabledAndAdded, but its flag is not
        /// read by InternalWrite, so nothing is appended to writes.
        /// </summary>
        public Boolean TerminationCharacterEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _termCharEnabled; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                object syncRoot = DeviceConnection.LockObject;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);

                    HandleStatus(Visa32.viSetAttribute(_connectionId,
                        (uint) VisaAttribute.ViAttrTermcharEnable, value ? 1 : 0));
                    _termCharEnabled = value;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(syncRoot);
                }
            }
        }

        public Boolean SuppressEndOnReads
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _suppressEndOnReads; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                object syncRoot = DeviceConnection.LockObject;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);

                    HandleStatus(Visa32.viSetAttribute(_connectionId,
                        (uint) VisaAttribute.ViAttrSuppressEndEn, value ? 1 : 0));
                    _suppressEndOnReads = value;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Unlike the other attribute properties above, this one does not take LockObject.
        /// </summary>
        public Boolean SendEndOnWrites
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sendEndOnWrites; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrSendEndEn,
                    value ? 1 : 0));
                _sendEndOnWrites = value;
            }
        }

        #endregion

        #region Constructors, destructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceConnection(Comunication.Interfaces iface, string address, string server)
        {
            Iface = iface;
            Address = address;
            ServerAddress = server;
            _useLocks = true;
            // EnableSRQ(): *OPC and the error bits that ReadStandardEvent examines reach the
            // status byte through bit 5, which raises the service request.
            _esEnableReg = 61;
            // 61 is 1+4+8+16+32, so bits 0 and 2 through 5 of the event status register are
            // enabled; 32 enables only bit 5 of the service request register.
            _srEnableReg = 32;
            RegisterPowerModeHandler();

            // A socket resource ("TCPIP::host::5025::SOCKET") is not listed by the INSTR search
            // of Open, so it is opened at its address.
            string resource = address == null ? null : CreateConnectionString(iface, address, server);
            // Only socket resources keep a preset connection string; for every other address it
            // stays null, and Open searches with FindInstrument.
            if (resource != null && resource.EndsWith("::SOCKET"))
                _connectionString = resource;
        }

        /// <summary>
        /// Whether this connection was made for this interface, address and VISA server; the
        /// resource that VISA found for them is named in its own way ("GPIB0::20::INSTR").
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsConnectionFor(Comunication.Interfaces iface, string address, string server)
        {
            return Iface == iface && Address == address && ServerAddress == server;
        }

        /// <summary>
        /// Takes a VISA resource name such as "GPIB0::20::INSTR" or "visa://server/TCPIP0::host::INSTR".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceConnection(string connectionString)
            : this(Comunication.Interfaces.None, null, null)
        {
            // The chained constructor ran with a null address, so nothing was searched. The parsed
            // interface, address and server fill the fields that IsConnectionFor compares, and the
            // given string is later opened as it is.
            ParseConnectionString(connectionString, out Iface, out Address, out ServerAddress);
            _connectionString = connectionString;
        }

        /// <summary>
        /// Close runs on the finalizer thread and takes LockObject there. Its exceptions are
        /// swallowed, because an exception escaping a finalizer ends the process.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~DeviceConnection()
        {
            if (_debug)
                Console.WriteLine(string.Format("Connection {0} {1} destructor is executing.", _connectionId,
                    _connectionString));

            try
            {
                Close();
            }
            catch
            {
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This will initiate a connection to the hardware resource.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open()
        {
            object syncRoot = DeviceConnection.LockObject;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                // A nonzero id means the session is already open. This makes Open safe to call
                // again and keeps EnsureOpen cheap.
                if (_connectionId != 0)
                    return;

                // Init runs on every open that gets past the check above, including the first open
                // after PowerModeHandler zeroed SessionHandle.
                Init();

                if (_connectionString == null)
                {
                    // The search result is kept in _connectionString, so a later reopen skips the
                    // search and opens the same resource.
                    _connectionString = FindInstrument(this.Iface, this.Address, this.ServerAddress);

                    if (_connectionString == null)
                        throw new IOException("No instrument found at " + Iface + "  " + Address);
                }

                if (_debug)
                    Console.WriteLine("Opening connection: " + _connectionString);

                // Open a session (initialize)
                HandleStatus(Visa32.viOpen(SessionHandle, _connectionString, 0, _timeout, out _connectionId));

                if (_debug)
                    Console.WriteLine("Connection opened: " + _connectionId);

                // The shared lock is taken before the exclusive one. ReleaseLocks releases them in
                // the reverse order. A session that cannot take them is closed again, so the next
                // Open starts afresh.
                try
                {
                    SetSharedLock();
                    SetExclusiveLock();
                }
                catch (Exception)
                {
                    Close();
                    throw;
                }

                // Every open resets the terminator to its default and turns off appending it, so
                // settings made earlier through these properties do not survive a reconnect.
                this.TerminationCharacter = DEFAULT_TERMINATION_CHARACTER;
                this.TerminationCharacterEnabledAndAdded = false;

                // EnableSRQ writes through Write, which calls EnsureOpen and so Open again. That
                // inner call returns at once, because _connectionId is already set and the lock is
                // reentrant.
                if (IsSRQEnabled)
                    EnableSRQ(_srEnableReg, _esEnableReg);

                // Keepalive is enabled only on TCPIP sessions.
                if (Iface.Equals(Comunication.Interfaces.TCPIP))
                    HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrTcpipKeepalive, 1));

                // Set only after every step above has succeeded, so an exception on the way leaves
                // IsConnected false.
                _isConnected = true;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// This will close the resource, the session and release any locks currently being held.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            object syncRoot = DeviceConnection.LockObject;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                // Disables the event queue only under the same conditions in which EnableSRQ or
                // the SrqMode setter enabled it.
                if (IsSRQEnabled && IsConnected)
                {
                    if (UsesSRQEvent(SrqMode))
                    {
                        HandleStatus(Visa32.viDisableEvent(_connectionId, (uint) ReturnEventType.viAllEnabledEvents,
                            (uint) EventHandlingMechanism.ViQueue));
                    }
                }

                // The locks are released while the session is still open, because viUnlock needs a
                // live session id.
                ReleaseLocks();

                IsConnected = false;

                // With _connectionId already zero this part does nothing, so calling Close twice,
                // for example once directly and once from the finalizer, closes the session only
                // once.
                if (_connectionId != 0)
                {
                    Visa32.viClose(_connectionId);

                    if (_debug)
                        Console.WriteLine("Connection " + _connectionId + " closed");

                    _connectionId = 0;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetSharedLock()
        {
            if (_lockedShared || !_useLocks)
                return;

            if (_debug)
                Console.WriteLine("Setting shared lock on connection: " + _connectionId);

            // Receives the access key that VISA grants for the shared lock; the method does not
            // read it afterwards.
            byte[] buffer = new byte[100];

            // Waits up to 2000 ms for the lock. Sessions that pass the same key can hold the
            // shared lock together, and the key comes from the sharedlock file.
            HandleStatus(Visa32.viLock(_connectionId, (uint) AccessMode.SharedLock, 2000,
                _SHARED_LOCK_FILE_PATH, buffer));
            _lockedShared = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ReleaseSharedLock()
        {
            if (!_lockedShared)
                return;

            if (_debug)
                Console.WriteLine("Releasing shared lock on connection: " + _connectionId);

            HandleStatus(Visa32.viUnlock(_connectionId));
            _lockedShared = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetExclusiveLock()
        {
            if (_settingExclusiveLock || !_useLocks)
                return;

            if (_debug)
                Console.WriteLine("Setting exclusive lock on connection: " + _connectionId);

            // Waits up to 2000 ms; the key passed here is this process's Globals.Guid, and no
            // granted key is requested.
            HandleStatus(Visa32.viLock(_connectionId, (uint) AccessMode.ExclusiveLock, 2000,
                Globals.Guid.ToString(), null));
            _settingExclusiveLock = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseExclusiveLock()
        {
            if (!_settingExclusiveLock)
                return;

            if (_debug)
                Console.WriteLine("Releasing exclusive lock on connection: " + _connectionId);

            HandleStatus(Visa32.viUnlock(_connectionId));
            _settingExclusiveLock = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseLocks()
        {
            ReleaseExclusiveLock();
            ReleaseSharedLock();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(string command, bool storeLastCommand = true)
        {
            EnsureOpen();

            // Commands ending in "*OPC", such as "INIT;*OPC", wait for completion through
            // ProcessWriteCommand; "*OPC?" ends in "?" and is sent as a plain write.
            if (command.EndsWith("*OPC"))
                ProcessWriteCommand(command);
            else
                InternalWrite(command, storeLastCommand);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalWrite(string message, bool storeLastCommand = true)
        {
            try
            {
                // The appended character counts toward the length passed to viPrintf below.
                if (TerminationCharacterEnabledAndAdded)
                    message = message + ((char) TerminationCharacter);

                // Stored after the terminator was appended, so error messages show exactly what
                // was sent.
                if (storeLastCommand)
                    _failedCommand = message;

                if (LogCommands)
                {
                    if (message != null)
                        Log.Info(Iface + ":" + Address + "> " + message);
                }

                lock (LockObject)
                {
                    uint bytesWritten;
                    HandleStatus(Visa32.viPrintf(_connectionId, message, (uint) message.Length, out bytesWritten));
                }
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteSafe(string command)
        {
            // Without SRQ there is no completion wait, although Write still waits when the command
            // itself ends with *OPC.
            if (!IsSRQEnabled)
            {
                Write(command);
                return;
            }

            // If SRQ is enabled we add the OPC command to the main command. This command will set bit 0 in the ESR when all operations has been performed.
            if (!command.EndsWith(";"))
                command = command + ";";

            // Example: "FREQ 1E9" becomes "FREQ 1E9;*OPC", and "FREQ 1E9;" becomes the same
            // string.
            command = command + "*OPC";

            ProcessWriteCommand(message: command);
        }

        #endregion
        #region Internal methods

        /// <summary>
        /// Whether safe writes in this mode wait on the service-request event, which is the choice
        /// ProcessWriteCommand makes: Auto polls on TCPIP and waits on the event elsewhere.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool UsesSRQEvent(SRQMode mode)
        {
            return mode == SRQMode.Event || (mode == SRQMode.Auto && Iface != Comunication.Interfaces.TCPIP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessWriteCommand(string message)
        {
            DateTime start = DateTime.UtcNow;
            // The choice between waiting on the event and polling is made on every call, from the
            // current SrqMode and the interface.
            if (UsesSRQEvent(SrqMode))
            {
                EventDrivenOperation(message);
            }
            else
            {
                PollingOperation(message);
            }

            // Commands starting with "*" are not timed; the elapsed time is measured from just
            // before the event wait or the polling began.
            if (ProfileWriteSafeCommands)
                if (message != null)
                    if (!message.StartsWith("*"))
                    {
                        var diff = DateTime.UtcNow - start;
                        long ms = (long) diff.TotalMilliseconds;
                        Log.Info(Iface + ":" + Address + "> " + message + " : " + ms + "ms");
                    }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EventDrivenOperation(string message)
        {
            object syncRoot = DeviceConnection.LockObject;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                // *CLS goes first so that status bits left over from earlier commands cannot raise
                // the request early. Its own _failedCommand entry is then overwritten by the
                // message.
                InternalWrite("*CLS");
                InternalWrite(message);

                // With a VISA server, a wait longer than 15 s is split into a plain sleep followed
                // by a 15 s event wait. Example: 40 s gives a 25 s sleep and then a 15 s wait; 10
                // s is waited in full.
                int timeoutInSec = _srqTimeoutInSec;
                if (ServerAddress != null && timeoutInSec > 15)
                {
                    Thread.Sleep((timeoutInSec - 15)*1000);
                    timeoutInSec = 15;
                }

                uint eventType;
                uint eventContext;
                HandleStatus(Visa32.viWaitOnEvent(_connectionId, (uint) ReturnEventType.viEventServcReq,
                    (uint) (timeoutInSec*1000), out eventType, out eventContext));

                if (eventType != (uint) ReturnEventType.viEventServcReq)
                    throw new IOException("Service request finished with error " + eventType);

                // The event context returned by viWaitOnEvent is closed here, once the event type
                // has been checked.
                Visa32.viClose(eventContext);

                // The status byte is read after the request arrives, so its bits say why the
                // request was raised.
                HandleStatusRegisters(ReadSTB());
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PollingOperation(string message)
        {
            object syncRoot = DeviceConnection.LockObject;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                // No *CLS is sent here, unlike in EventDrivenOperation; ReadSRQStatus then polls
                // until a filtered status bit appears.
                InternalWrite(message);
                HandleStatusRegisters(ReadSRQStatus());
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleStatusRegisters(int stb)
        {
            // Example: stb 0x24 (36) with the default filter has bits 2 and 5 set, so the failure
            // path runs first and then the event-status path. Bits are handled from low to high,
            // and a reader that throws stops the higher bits from being handled.
            stb = stb & _stbFilter;

            if ((stb & 4) > 0)
            {
                if (FailureHandler != null)
                    FailureHandler.Process(stb, this);
                else
                    ReadSystemErrorQueue();
            }

            if ((stb & 8) > 0)
            {
                if (QuestionableStatusHandler != null)
                    QuestionableStatusHandler.Process(stb, this);
                else
                    ReadQuestionableEvent();
            }

            if ((stb & 16) > 0)
            {
                if (OutputQueueHandler != null)
                    OutputQueueHandler.Process(stb, this);
                else
                    ReadEventRegister();
            }

            if ((stb & 32) > 0)
            {
                if (EventStatusHandler != null)
                    EventStatusHandler.Process(stb, this);
                else
                    ReadStandardEvent();
            }

            if ((stb & 128) > 0)
            {
                if (OperationStatusHandler != null)
                    OperationStatusHandler.Process(stb, this);
                else
                    ReadOperationEvent();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ReadSRQStatus()
        {
            int stb;
            DateTime timeout;

            // The first read comes before the deadline is set. The loop then reads about every 10
            // ms, so the default 5 s allows a few hundred reads.
            stb = ReadSTB();
            timeout = DateTime.Now.AddSeconds(_srqTimeoutInSec);

            // Only bits kept by _stbFilter end the wait; with a filter of 0 every poll runs until
            // the timeout exception.
            while ((stb & _stbFilter) <= 0)
            {
                stb = ReadSTB();
                Thread.Sleep(10);

                // Checked on every pass, so a Close or power resume from another path ends the
                // wait with -1 instead of an exception.
                if (!IsConnected)
                    return -1;

                if (timeout.CompareTo(DateTime.Now) < 0)
                {
                    throw new IOException("Device response timeout");
                }
            }

            return stb;
        }

        #endregion

        #region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReadString(bool ignoreTimeout = false)
        {
            uint bytesRead;
            int status;
            string retVal = null;

            EnsureOpen();
            try
            {
                // Replies are read in chunks of 2048 bytes.
                var bufferSize = (uint) 0x800;
                byte[] buffer = new byte[bufferSize];
                lock (DeviceConnection.LockObject)
                {
                    status = Visa32.viRead(_connectionId, buffer, bufferSize, out bytesRead);

                    // For this one status, ignoreTimeout returns whatever the buffer holds instead
                    // of throwing.
                    if (ignoreTimeout && status == -1073807339)
                    {
                        retVal = ToAsciiString(buffer);
                    }
                    else
                    {
                        HandleStatus(status);
                        // The first chunk is converted through ToAsciiString over the whole
                        // buffer; later chunks use only their bytesRead bytes.
                        StringBuilder sb = new StringBuilder(ToAsciiString(buffer));

                        // A full chunk means more data may follow. Example: a 5000-byte reply
                        // arrives as 2048, 2048 and 904 bytes, and the third read ends the loop.
                        while (bytesRead == bufferSize)
                        {
                            HandleStatus(Visa32.viRead(_connectionId, buffer, bufferSize, out bytesRead));
                            sb.Append(Encoding.ASCII.GetString(buffer, 0, (int) bytesRead));
                        }

                        retVal = sb.ToString();
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Other exceptions are rethrown as IOException with the last stored command
                // appended.
                throw new IOException(ex.Message + "\nCommand: " + _failedCommand);
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReadStringWithLength(uint length, bool ignoreTimeout = false)
        {
            int status;
            uint bytesRead;
            string retVal = null;

            EnsureOpen();

            try
            {
                // Exactly one read of at most length bytes; unlike ReadString, a full buffer is
                // not followed by another read.
                var bufferSize = length;
                byte[] buffer = new byte[bufferSize];
                lock (DeviceConnection.LockObject)
                {
                    status = Visa32.viRead(_connectionId, buffer, bufferSize, out bytesRead);
                    if (ignoreTimeout && status == -1073807339)
                    {
                        retVal = ToAsciiString(buffer);
                    }
                    else
                    {
                        HandleStatus(status);
                        retVal = new StringBuilder(ToAsciiString(buffer)).ToString();
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new IOException(ex.Message + "\nCommand: " + _failedCommand);
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Read(int length)
        {
            byte[] retVal;
            uint bytesRead;

            EnsureOpen();

            try
            {
                // The returned array always has the requested length, however many bytes the read
                // delivered.
                var buffer = new byte[length];
                lock (DeviceConnection.LockObject)
                {
                    // A timeout or device error throws instead of returning the unfilled buffer.
                    HandleStatus(Visa32.viRead(_connectionId, buffer, (uint) length, out bytesRead));
                }
                retVal = buffer;
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ReadInt()
        {
            // Trim removes the whitespace around the reply; a reply that is not an integer makes
            // int.Parse throw FormatException.
            return int.Parse(ReadString().Trim());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReadAsByteArray(bool ignoreTimeout = false)
        {
            uint bytesRead;
            int status;
            byte[] retVal = null;

            EnsureOpen();
            try
            {
                // Same chunking as ReadString, but with 1024-byte chunks, and the result is kept
                // as raw bytes.
                var bufferSize = (uint) 1024;
                byte[] buffer = new byte[bufferSize];
                List<byte> retList = new List<byte>();
                lock (DeviceConnection.LockObject)
                {
                    status = Visa32.viRead(_connectionId, buffer, bufferSize, out bytesRead);

                    if (ignoreTimeout && status == -1073807339)
                    {
                        // On the tolerated status the whole 1024-byte buffer is returned, not
                        // trimmed to the bytes actually read.
                        retVal = buffer;
                    }
                    else
                    {
                        HandleStatus(status);
                        // Only the bytes actually read are kept, so the result has exactly the
                        // length of the reply.
                        retList.AddRange(new ArraySegment<byte>(buffer, 0, (int) bytesRead));

                        while (bytesRead == bufferSize)
                        {
                            HandleStatus(Visa32.viRead(_connectionId, buffer, bufferSize, out bytesRead));
                            retList.AddRange(new ArraySegment<byte>(buffer, 0, (int) bytesRead));
                        }

                        retVal = retList.ToArray();
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new IOException(ex.Message + "\nCommand: " + _failedCommand);
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReadAsByteArrayWithLength(uint length, bool ignoreTimeout = false)
        {
            int status;
            byte[] retVal=null;

            EnsureOpen();

            try
            {
                uint bytesRead;
                byte[] buffer = new byte[(int)length];
                List<byte> retList = new List<byte>();
                lock (DeviceConnection.LockObject)
                {
                    status=Visa32.viRead(_connectionId, buffer, length, out bytesRead);
                    // Here ignoreTimeout also tolerates StatusCode.SuccessMaxCnt, which a read can
                    // return when it fills the requested length.
                    if (ignoreTimeout && (status==-1073807339 || status==(int)StatusCode.SuccessMaxCnt))
                    {
                        retVal = buffer;
                    }
                    else
                    {
                        HandleStatus(status);
                        // The whole buffer is copied, so the result is always length bytes long.
                        retList.AddRange(buffer);
                        retVal = retList.ToArray();
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new IOException(ex.Message + "\nCommand: " + _failedCommand);
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Query(string query)
        {
            // A null query returns null without opening the session.
            if (query == null) return null;
            
            EnsureOpen();
            // Holding the lock across the write and the read keeps another thread's traffic from
            // landing between the question and its answer.
            lock (DeviceConnection.LockObject)
            {
                Write(query);
                return ReadString();
            }
        }
        /// <summary>
        /// Reads the STB register.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ReadSTB()
        {
            int stb = 0;
            lock (DeviceConnection.LockObject)
            {
                // The custom path writes "*STB?" with storeLastCommand left true, so that text
                // becomes the stored command.
                if (ReadSTBCustom)
                {
                    InternalWrite("*STB?");
                    stb = ReadInt();
                }
                else
                {
                    uint stbVal;
                    HandleStatus(Visa32.viReadSTB(_connectionId, out stbVal));
                    stb = (int) stbVal;
                }
            }

            return stb;
        }
/// <summary>
/// This method enables the SRQ.
/// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableSRQ()
        {
            // Uses the masks from the constructor or from the last EnableSRQ call.
            EnableSRQ(_srEnableReg, _esEnableReg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableSRQ(int sre, int ese)
        {
            object syncRoot = DeviceConnection.LockObject;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                // Clears the status registers before the new masks take effect.
                Write("*CLS");

                Write("*SRE " + sre);
                // Each mask is stored right after its write, so Open later re-sends the values
                // that actually reached the instrument.
                _srEnableReg = sre;

                Write("*ESE " + ese);
                _esEnableReg = ese;

                IsSRQEnabled = true;

                // The service-request event is enabled only where safe writes wait on it: in Event
                // mode, and in Auto off TCPIP. Otherwise the status byte is polled.
                if (UsesSRQEvent(SrqMode))
                {
                    HandleStatus(Visa32.viEnableEvent(_connectionId, (uint) ReturnEventType.viEventServcReq,
                        (uint) EventHandlingMechanism.ViQueue, 0));
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
        }

        #endregion

        #region Reply stuff

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadSystemErrorQueue()
        {
            string msg = null;

            // This is a plain write, because the query does not end in *OPC; it runs inside the
            // lock already held by the caller.
            Write("SYSTEM:ERROR?", storeLastCommand: false);
            msg = ReadString();

            // Example: "0,\"No error\"" returns normally; a reply such as "-222,\"Data out of
            // range\"" clears the status and throws with the stored command.
            if (!msg.Contains("No error") && !msg.StartsWith("0,"))
            {
                Write("*CLS", storeLastCommand: false);
                throw new IOException(msg + "\nCommand: " + _failedCommand);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadQuestionableEvent()
        {
            Write("STATus:QUEStionable:EVENt?", storeLastCommand: false);
            int status = ReadInt();

            // Any nonzero register value counts as a failure; the status is cleared before the
            // throw so the next command starts clean.
            if (status != 0)
            {
                Write("*CLS", storeLastCommand: false);
                throw new IOException("Status questionable (register value: " + status + ")");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadEventRegister()
        {
            string msg = null;

            // *CLS is sent before the read, and a read that fails is swallowed. Only text that
            // actually arrives is thrown as the error.
            Write("*CLS", storeLastCommand: false);

            try
            {
                msg = ReadString();
            }
            catch
            {
            }

            if (msg != null)
            {
                throw new IOException(msg + "\nCommand: " + _failedCommand);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadStandardEvent()
        {
            int ecode;

            Write("*ESR?", storeLastCommand: false);
            ecode = ReadInt();

            // Bit 0 alone, operation complete, returns at once. Error bits reported together with
            // it are examined below.
            if (ecode == 1)
            {
                return;
            }

            // Example: ecode 33 (32+1) is not 1, so bit 5 leads to an error queue read. Each of
            // bits 2 to 5 queries the queue again, and the first reply that reports an error
            // throws and ends the checks.
            if ((ecode & 4) > 0)
            {
                ReadSystemErrorQueue();
            }

            if ((ecode & 8) > 0)
            {
                ReadSystemErrorQueue();
            }

            if ((ecode & 16) > 0)
            {
                ReadSystemErrorQueue();
            }

            if ((ecode & 32) > 0)
            {
                ReadSystemErrorQueue();
            }

            // Bits 6 and 7 are only printed and never throw.
            if ((ecode & 64) > 0)
            {
                Console.Out.WriteLine("User request");
            }

            if ((ecode & 128) > 0)
            {
                Console.Out.WriteLine("Power On");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadOperationEvent()
        {
            int ecode;

            Write("STATus:OPERation:EVENt?", storeLastCommand: false);
            ecode = ReadInt();

            // The else-if chain reports only the lowest of bits 0, 1, 3 and 5. Example: ecode 10
            // (2+8) prints only "Settling".
            if ((ecode & 1) > 0)
            {
                Console.Out.WriteLine("Calibrating");
            }
            else if ((ecode & 2) > 0)
            {
                Console.Out.WriteLine("Settling");
            }
            else if ((ecode & 8) > 0)
            {
                Console.Out.WriteLine("Sweeping");
            }
            else if ((ecode & 32) > 0)
            {
                Console.Out.WriteLine("Wait for trigger");
            }
        }

        #endregion

        #region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSTBFilter(int val)
        {
            // The mask acts in HandleStatusRegisters and in ReadSRQStatus. Example: 0x04 handles
            // only bit 2 and makes polling wait for bit 2 alone.
            _stbFilter = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSTBFilter()
        {
            return _stbFilter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSRQTimeout(int sec)
        {
            // Takes effect on the next safe write, in seconds.
            _srqTimeoutInSec = sec;
        }

        #endregion

        #region Public methods
        public int Timeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _timeoutInMsec; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Sets VISA's I/O timeout in milliseconds without locking and without opening, so
                // it needs an open session.
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrTmoValue, value));
                _timeoutInMsec = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnsureOpen()
        {
            // Open returns at once while a session id is set, so this opens only when needed.
            Open();
        }

        #endregion

        #region HMC Visa32

        /// <summary>
        /// Sets Baudrate for the COM Port interface
        /// </summary>
        /// <param name="val">Baud rate</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortBaudrate(int val)
        {
            lock (LockObject)
            {
                // These setters act on the current session without calling EnsureOpen. Open does
                // not send them again, so they have to be set again after each reconnect.
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrAsrlBaud, val));
            }
        }

        /// <summary>
        /// Sets Data Bits for the COM Port interface
        /// </summary>
        /// <param name="val">Data bits</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortDataBits(int val)
        {
            lock (LockObject)
            {
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrAsrlDataBits, val));
            }
        }

        /// <summary>
        /// Sets the Parity for the COM Port interface
        /// </summary>
        /// <param name="val">Parity</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortParity(int val)
        {
            lock (LockObject)
            {
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrAsrlParity, val));
            }
        }

        /// <summary>
        /// Sets the Stop Bits for the COM Port interface.
        /// </summary>
        /// <param name="val">Stop Bit</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortStopBits(int val)
        {
            lock (LockObject)
            {
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrAsrlStopBits, val));
            }
        }

        /// <summary>
        /// Sets the Flow Control for the COM Port interface.
        /// </summary>
        /// <param name="val">Flow control</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortFlowControl(int val)
        {
            lock (LockObject)
            {
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrAsrlFlowControl, val));
            }
        }

        /// <summary>
        /// Sets the Termination Character for the COM Port interface.
        /// </summary>
        /// <param name="val">Termination character</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Same functionality as the TerminationCharacter property.")]
        public void SetComPortTermChar(int val)
        {
            lock (LockObject)
            {
                // Unlike the TerminationCharacter property, this leaves _terminationCharacter
                // unchanged.
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrTermchar, val));
            }
        }

        /// <summary>
        /// Sets if the Termination Character is enabled
        /// </summary>
        /// <param name="enabled"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTerminationCharAttribute(bool enabled)
        {
            lock (LockObject)
            {
                // Changes only the VISA attribute; neither _termCharEnabled nor
                // _termCharEnabledAndAdded is updated.
                HandleStatus(Visa32.viSetAttribute(_connectionId,
                    (uint) VisaAttribute.ViAttrTermcharEnable, enabled ? 1 : 0));
            }
        }

        /// <summary>
        /// Sets the End Out for the COM Port interface.
        /// </summary>
        /// <param name="val">End out mode</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortEndOut(int val)
        {
            lock (LockObject)
            {
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrAsrlEndOut, val));
            }
        }

        /// <summary>
        /// Sets the End In for the COM Port interface
        /// </summary>
        /// <param name="val">End in mode</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortEndIn(int val)
        {
            lock (LockObject)
            {
                HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrAsrlEndIn, val));
            }
        }

        /// <summary>
        /// Clears the interface buffer
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearBuffer()
        {
            // Runs without LockObject and without opening the session.
            HandleStatus(Visa32.viClear(_connectionId));
        }

        /// <summary>
        /// Sets Timeout for the COM Port interface.
        /// </summary>
        /// <param name="val">Timeout</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetComPortTimeout(int val)
        {
            // Sets the same VISA attribute as the Timeout property but leaves its cached value
            // unchanged.
            HandleStatus(Visa32.viSetAttribute(_connectionId, (uint) VisaAttribute.ViAttrTmoValue, val));
        }

        #endregion

        #region Exposed Visa32 functions

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBuffer(uint val)
        {
            lock (LockObject)
            {
                // val is the new buffer size passed to viSetBuf.
                HandleStatus(Visa32.viSetBuf(_connectionId, 16, val));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
            HandleStatus(Visa32.viFlush(_connectionId, 1));
        }

        #endregion

        #region Event Handlers

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PowerModeHandler(object sender, PowerModeChangedEventArgs e)
        {
            // On resume the handles are dropped rather than closed, so the next EnsureOpen runs a
            // full Open with a new session.
            if (e.Mode == PowerModes.Resume)
            {
                SessionHandle = 0;
                _connectionId = 0;
                IsConnected = false;
            }
        }

        #endregion
    }
}
