/*
 * Declares P/Invoke bindings to the VISA library visa32.dll together with the numeric status,
 * attribute and option codes those calls take and return. Callers use the public static wrappers,
 * which forward to the nested Dll class and in several places cast uint arguments to the signed or
 * narrower types the native signatures use. Each wrapper returns the VISA status as an int:
 * VI_SUCCESS is zero, the 0x3FFF success codes are positive, and the error codes are negative. The
 * enums at the end restate some of the constants as typed values.
 */
using System.Runtime.InteropServices;

namespace Elvadex.Hardware.Visa
{
	/// <summary>
	/// Contains NI VISA32 and NI488 DLL call definitions
	/// </summary>
	public class Visa32
	{
		#region VISA32 definitions
		/// <summary>
		/// Operation complete
		/// </summary>
		public const int VI_SUCCESS = 0;
		/// <summary>
		/// true flag
		/// </summary>
		public const int VI_TRUE = 1;
		/// <summary>
		/// false flag
		/// </summary>
		public const int VI_FALSE = 0;
		/// <summary>
		/// Event enabled successfully
		/// </summary>
		public const int VI_SUCCESS_EVENT_EN = 0x3FFF0002;
		/// <summary>
		/// Event disabled successfully
		/// </summary>
		public const int VI_SUCCESS_EVENT_DIS = 0x3FFF0003;
		/// <summary>
		/// Insufficient location information or the device or resource is not present in the system.
		/// </summary>
		public const int VI_ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011);
		/// <summary>
		/// Termination character.
		/// </summary>
		public const int VI_ATTR_TERMCHAR = 0x3FFF0018;
		/// <summary>
		/// The specified termchar was read.
		/// </summary>
		public const int VI_SUCCESS_TERM_CHAR = 0x3FFF0005;
		/// <summary>
		/// Enable/Disable termination character for GPIB write
		/// </summary>
		public const int VI_ATTR_TERMCHAR_EN = 0x3FFF0038;
		/// <summary>
		/// Suppress EOI during writes
		/// </summary>
		public const int VI_ATTR_SUPPRESS_END_EN = 0x3FFF0036;
		/// <summary>
		/// MUST = VI_TRUE! otherwise the command is not terminated with EOI, which messes up data length in the writing uint.
		/// </summary>
		public const int VI_ATTR_SEND_END_EN = 0x3FFF0016;
		/// <summary>
		/// Like the other 0x3FFF codes it is positive, so it is a success status rather than an
		/// error. A check for VI_SUCCESS alone would not accept it.
		/// </summary>
		public const int VI_SUCCESS_MAX_CNT = 0x3FFF0006; // The number of bytes specified in the count parameter were actually transferred
		/// <summary>
		/// Timeout in milliseconds
		/// </summary>
		public const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
		/// <summary>
		/// GPIB REN asserted
		/// </summary>
		public const int VI_ATTR_GPIB_REN_STATE = 0x3FFF0181;
		/// <summary>
		/// GPIB REN state Asserted
		/// </summary>
		public const int VI_STATE_ASSERTED = 1;
		/// <summary>
		/// Together with VI_STATE_ASSERTED these are the values read back for
		/// VI_ATTR_GPIB_REN_STATE. Unknown is -1, so it cannot be confused with 0 or 1.
		/// </summary>
		public const int VI_STATE_UNASSERTED = 0;
		public const int VI_STATE_UNKNOWN = -1;
		/// <summary>
		/// Service request event
		/// </summary>
		public const int VI_EVENT_SERVICE_REQ = 0x3FFF200B;
		/// <summary>
		/// Queue
		/// </summary>
		public const int VI_QUEUE = 1;
		/// <summary>
		/// All enabled events.
		/// </summary>
		public const int VI_ALL_ENABLED_EVENTS = 0x3FFF7FFF;
		/// <summary>
		/// All mechanisms.
		/// </summary>
		public const int VI_ALL_MECH = 0xFFFF;
		#endregion

		#region Used in SerialPort.
		/// <summary>
		/// Serial attribute ids, passed as the attribute argument of viSetAttribute or
		/// viGetAttribute; the value groups below are settings for them.
		/// </summary>
		public const int VI_ATTR_ASRL_BAUD = 0x3FFF0021;
		public const int VI_ATTR_ASRL_DATA_BITS = 0x3FFF0022;
		public const int VI_ATTR_ASRL_PARITY = 0x3FFF0023;
		public const int VI_ATTR_ASRL_STOP_BITS = 0x3FFF0024;
		public const int VI_ATTR_ASRL_FLOW_CNTRL = 0x3FFF0025;
		public const int VI_ATTR_ASRL_END_IN = 0x3FFF00B3;
		public const int VI_ATTR_ASRL_END_OUT = 0x3FFF00B4;

		/// <summary>
		/// Values for VI_ATTR_ASRL_PARITY.
		/// </summary>
		public const int VI_ASRL_PAR_NONE = 0;
		public const int VI_ASRL_PAR_ODD = 1;
		public const int VI_ASRL_PAR_EVEN = 2;
		public const int VI_ASRL_PAR_MARK = 3;
		public const int VI_ASRL_PAR_SPACE = 4;

		/// <summary>
		/// Values for VI_ATTR_ASRL_STOP_BITS are ten times the number of stop bits, so 15 stands
		/// for one and a half.
		/// </summary>
		public const int VI_ASRL_STOP_ONE = 10;
		public const int VI_ASRL_STOP_ONE5 = 15;
		public const int VI_ASRL_STOP_TWO = 20;

		/// <summary>
		/// Flow control values are distinct single bits (1, 2, 4), so they can be combined with a
		/// bitwise OR; NONE has no bits set.
		/// </summary>
		public const int VI_ASRL_FLOW_NONE = 0;
		public const int VI_ASRL_FLOW_XON_XOFF = 1;
		public const int VI_ASRL_FLOW_RTS_CTS = 2;
		public const int VI_ASRL_FLOW_DTR_DSR = 4;

		/// <summary>
		/// Values for VI_ATTR_ASRL_END_IN and VI_ATTR_ASRL_END_OUT. TERMCHAR ties the end condition
		/// to the character set through VI_ATTR_TERMCHAR.
		/// </summary>
		public const int VI_ASRL_END_NONE = 0;
		public const int VI_ASRL_END_LAST_BIT = 1;
		public const int VI_ASRL_END_TERMCHAR = 2;
		public const int VI_ASRL_END_BREAK = 3;
		#endregion

		#region Locking functions
		/// <summary>
		/// Lock types passed as lockType to viLock, also exposed as AccessMode.
		/// </summary>
		public const int VI_EXCLUSIVE_LOCK = 1;
		public const int VI_SHARED_LOCK = 2;
		/// <summary>
		/// Nested lock results are positive, so viLock still counts as successful when it returns
		/// them.
		/// </summary>
		public const int VI_SUCCESS_NESTED_EXCLUSIVE = 0x3FFF009A;
		public const int VI_SUCCESS_NESTED_SHARED = 0x3FFF0099;
		/// <summary>
		/// Error codes are written as 0xBFFF values and cast unchecked, so the int keeps the same
		/// bits and comes out negative. A plain cast of a constant this large would not compile.
		/// </summary>
		public const int VI_ERROR_RSRC_LOCKED = unchecked((int)0xBFFF000F);
		public const int VI_ERROR_INV_LOCK_TYPE = unchecked((int)0xBFFF0020);
		public const int VI_ERROR_INV_ACCESS_KEY = unchecked((int)0xBFFF0021);
		#endregion

		#region Timeout
		/// <summary>
		/// Negative status returned when a blocking call runs out of time; the session's default
		/// timeout is set through VI_ATTR_TMO_VALUE.
		/// </summary>
		public const int VI_ERROR_TMO = unchecked((int)0xBFFF0015);
		#endregion

		#region More attributes
		/// <summary>
		/// Ids in this region are uint, so they pass straight to viGetAttribute without a cast; the
		/// int constants above need a cast to uint first.
		/// </summary>
		public const uint VI_ATTR_RSRC_MANF_NAME = 0xBFFF0174u;
		public const uint VI_ATTR_RSRC_MANF_ID = 0x3FFF0175;
		public const uint VI_ATTR_RSRC_IMPL_VERSION = 0x3FFF0003;
		public const uint VI_ATTR_RSRC_SPEC_VERSION = 0x3FFF0170;
		/// <summary>
		/// An int like the other settable attributes, which lets it seed
		/// VisaAttribute.ViAttrTcpipKeepalive.
		/// </summary>
		public const int VI_ATTR_TCPIP_KEEPALIVE = 0x3FFF019B;
		#endregion

		#region VISA32 calls
		/// <summary>
		/// The session returned here is the parent handle that viOpen, viFindRsrc and viParseRsrcEx
		/// take.
		/// </summary>
		public static int viOpenDefaultRM(out uint session) { return Dll.viOpenDefaultRM(out session); }
		/// <summary>
		/// Check the returned status before using session.
		/// </summary>
		public static int viOpen(uint sessionParent, string name, uint accessType, uint openTimeout, out uint session) { return Dll.viOpen(sessionParent, name, accessType, openTimeout, out session); }
		public static int viClose(uint session) { return Dll.viClose(session); }
		/// <summary>
		/// Writes the first matching resource name into instrumentDescription and returns a
		/// find-list handle for viFindNext. retCount is the total number of matches, so viFindNext
		/// is needed retCount - 1 times; for example, 3 matches means two more calls. The byte
		/// array is caller-allocated, written in place as a null-terminated string, and must be
		/// large enough.
		/// </summary>
		public static int viFindRsrc(uint session, string findPattern, out uint findList, out int retCount, byte[] instrumentDescription) { return Dll.viFindRsrc(session, findPattern, out findList, out retCount, instrumentDescription); }
		public static int viFindNext(uint findList, byte[] instrumentDescription) { return Dll.viFindNext(findList, instrumentDescription); }
		/// <summary>
		/// Splits a resource name into interface type and board number, and fills three
		/// caller-allocated buffers with the class, the expanded name and the alias.
		/// </summary>
		public static int viParseRsrcEx(uint session, string resourceName, out short interfaceType, out short interfaceBoardNumber, byte[] resourceClass, byte[] unaliasedExpandedResourceName, byte[] aliasIfExists) { return Dll.viParseRsrcEx(session, resourceName, out interfaceType, out interfaceBoardNumber, resourceClass, unaliasedExpandedResourceName, aliasIfExists); }
		/// <summary>
		/// Writes the text for a status code into the caller-allocated description buffer.
		/// </summary>
		public static int viStatusDesc(uint session, int status, byte[] description) { return Dll.viStatusDesc(session, status, description); }
		/// <summary>
		/// The overloads choose the native out type from the caller's variable, so its width must
		/// match the attribute's size: ushort for 16-bit attributes and uint for 32-bit ones.
		/// </summary>
		public static int viGetAttribute(uint session, uint attribute, out ushort attrState) { return Dll.viGetAttribute(session, attribute, out attrState); }
		public static int viGetAttribute(uint session, uint attribute, out uint attrState) { return Dll.viGetAttribute(session, attribute, out attrState); }
		/// <summary>
		/// String attributes are read into a caller-supplied byte array through the byte[] overload
		/// of the native viGetAttribute.
		/// </summary>
		public static int viGetAttributeString(uint session, uint attribute, byte[] attrState) { return Dll.viGetAttribute(session, attribute, attrState); }
		/// <summary>
		/// The uint attribute is reinterpreted as the int the native signature declares, keeping
		/// all 32 bits.
		/// </summary>
		public static int viSetAttribute(uint session, uint attribute, int attrState) { return Dll.viSetAttribute(session, (int) attribute, attrState); }
		/// <summary>
		/// eventType is reinterpreted as int and mechanism is narrowed to ushort. This keeps
		/// VI_ALL_MECH (0xFFFF) and VI_QUEUE (1) intact, but higher bits of mechanism are dropped.
		/// </summary>
		public static int viEnableEvent(uint session, uint eventType, uint mechanism, uint context) { return Dll.viEnableEvent(session, (int) eventType, (ushort) mechanism, context); }
		/// <summary>
		/// Takes the same eventType and mechanism as the matching viEnableEvent call.
		/// </summary>
		public static int viDisableEvent(uint session, uint eventType, uint mechanism) { return Dll.viDisableEvent(session, (int) eventType, (ushort) mechanism); }
		/// <summary>
		/// Waits up to timeout for an event of eventType and returns the event's actual type and
		/// context through the out values.
		/// </summary>
		public static int viWaitOnEvent(uint session, uint eventType, uint timeout, out uint outEventType, out uint outContext) { return Dll.viWaitOnEvent(session, (int) eventType, timeout, out outEventType, out outContext); }
		/// <summary>
		/// lockType takes VI_EXCLUSIVE_LOCK or VI_SHARED_LOCK; accessKey is a caller-allocated
		/// buffer that VISA fills in place.
		/// </summary>
		public static int viLock(uint session, uint lockType, uint timeout, string requestedKey, byte[] accessKey) { return Dll.viLock(session, (int) lockType, timeout, requestedKey, accessKey); }
		public static int viUnlock(uint session) { return Dll.viUnlock(session); }
		/// <summary>
		/// Despite the name, this calls viWrite with no formatting. message is marshalled as an
		/// ANSI string and count bytes of it are sent, so for single-byte text count equals the
		/// length; for example, 5 for "*IDN?".
		/// </summary>
		public static int viPrintf(uint session, string message, uint count, out uint retCount) { return Dll.viWrite(session, message, count, out retCount); }
		/// <summary>
		/// Fills buffer in place with up to count bytes, and retCount reports how many arrived. A
		/// status of VI_SUCCESS_TERM_CHAR or VI_SUCCESS_MAX_CNT tells why the read stopped.
		/// </summary>
		public static int viRead(uint session, byte[] buffer, uint count, out uint retCount) { return Dll.viRead(session, buffer, count, out retCount); }
		public static int viReadSTB(uint session, out uint status) { return Dll.viReadSTB(session, out status); }
		public static int viClear(uint session) { return Dll.viClear(session); }
		public static int viSetBuf(uint session, ushort mask, uint size) { return Dll.viSetBuf(session, mask, size); }
		public static int viFlush(uint session, int mask) { return Dll.viFlush(session, mask); }
		#endregion

		#region package VISA32 DLL definitions...
		/// <summary>
		/// Contains DLL definitions
		/// </summary>
		internal static class Dll
		{
			#region VISA32 definitions
			/// <summary>
			/// byte[] parameters marshalled as LPArray are pinned for the call, so text VISA writes
			/// into them is visible to the caller afterwards.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viFindRsrc")]
			public static extern int viFindRsrc(uint session, string findPattern,
			out uint findListPtr, out int retCount,
			[MarshalAs(UnmanagedType.LPArray)] byte[] instrumentDescriptionOut);

			[DllImport("visa32.dll", EntryPoint = "viFindNext")]
			public static extern int viFindNext(uint session,
			[MarshalAs(UnmanagedType.LPArray)] byte[] instrumentDescriptionOut);

			[DllImport("visa32.dll", EntryPoint = "viSetBuf")]
			public static extern int viSetBuf(uint session, ushort mask, uint size);

			/// <summary>
			/// opens a default resource manager session
			/// </summary>
			/// <param name="session">Unique logical identifier to a session</param>
			[DllImport("visa32.dll", EntryPoint = "viOpenDefaultRM")]
			public static extern int viOpenDefaultRM(out uint session);
			/// <summary>
			/// Opens a session to a device whose unique logical identifier has been supplied by name.
			/// </summary>
			/// <param name="sessionParent">Logical identifier</param>
			/// <param name="name">Unique symbolic name of a resource</param>
			/// <param name="accessType">Specifies the mode by which the resource is to be accessed.</param>
			/// <param name="openTimeout">specifies the maximum time the VISA will wait to gain access to the resource before returning viOpen.</param>
			/// <param name="session">returned reference for the new session</param>
			[DllImport("visa32.dll", EntryPoint = "viOpen")]
			public static extern int viOpen(uint sessionParent, string name, uint accessType, uint openTimeout, out uint session);

			[DllImport("visa32.dll", EntryPoint = "viClose")]
			public static extern int viClose(uint session);

			/// <summary>
			/// With the default DllImport character set, buf is marshalled as a null-terminated
			/// ANSI copy of the string, and count limits how many bytes of it are written.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viWrite")]
			public static extern int viWrite(uint session, string buf, uint count, out uint retCount);

			[DllImport("visa32.dll", EntryPoint = "viRead")]
			public static extern int viRead(uint session, 
				[MarshalAs(UnmanagedType.LPArray)] byte[] buf, uint count, out uint retCount);

			[DllImport("visa32.dll", EntryPoint = "viStatusDesc")]
			public static extern int viStatusDesc(uint session, int status, 
				[MarshalAs(UnmanagedType.LPArray)] byte[] buf);

			[DllImport("visa32.dll", EntryPoint = "viReadSTB")]
			public static extern int viReadSTB(uint session, out uint status);

			/// <summary>
			/// attribute is int here while viGetAttribute takes uint; both carry the same 32 bits.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viSetAttribute")]
			public static extern int viSetAttribute(uint session, int attribute, int attrState);

			[DllImport("visa32.dll", EntryPoint = "viClear")]
			public static extern int viClear(uint session);

			/// <summary>
			/// Three declarations share the viGetAttribute entry point and differ only in how
			/// attrState is marshalled: as a byte buffer, a 32-bit out value or a 16-bit out value.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viGetAttribute")]
			public static extern int viGetAttribute(uint session, uint attribute, [MarshalAs(UnmanagedType.LPArray)] byte[] attrState);

			[DllImport("visa32.dll", EntryPoint = "viGetAttribute")]
			public static extern int viGetAttribute(uint session, uint attribute, out uint attrState);
			[DllImport("visa32.dll", EntryPoint = "viGetAttribute")]
			public static extern int viGetAttribute(uint session, uint attribute, out ushort attrState);

			[DllImport("visa32.dll", EntryPoint = "viParseRsrcEx")]
			public static extern int viParseRsrcEx(
				uint session,
				string resourceName,
				out short interfaceType,
				out short interfaceBoardNumber,
				[MarshalAs(UnmanagedType.LPArray)] byte[] resourceClass,
				[MarshalAs(UnmanagedType.LPArray)] byte[] unaliasedExpandedResourceName,
				[MarshalAs(UnmanagedType.LPArray)] byte[] aliasIfExists);

			[DllImport("visa32.dll", EntryPoint = "viEnableEvent")]
			public static extern int viEnableEvent(uint session, int eventType, ushort mechanism, uint context);

			[DllImport("visa32.dll", EntryPoint = "viWaitOnEvent")]
			public static extern int viWaitOnEvent(uint session, int inEventType, uint timeout,
				out uint outEvent, out uint outContext);

			[DllImport("visa32.dll", EntryPoint = "viDisableEvent")]
			public static extern int viDisableEvent(uint session, int eventType, ushort mechanism);

			[DllImport("visa32.dll", EntryPoint = "viLock")]
			public static extern int viLock(uint session, int lockType, uint timeout,
				string requestedKey,
				[MarshalAs(UnmanagedType.LPArray)] byte[] accessKey);

			[DllImport("visa32.dll", EntryPoint = "viUnlock")]
			public static extern int viUnlock(uint session);

			[DllImport("visa32.dll", EntryPoint = "viTerminate")]
			public static extern int viTerminate(uint session, uint degree, uint jobId);

			[DllImport("visa32.dll", EntryPoint = "viFlush")]
			public static extern int viFlush(uint session, int mask);
			#endregion
		}
		#endregion
	}

	/// <summary>
	/// Typed attribute ids whose values are the Visa32 constants, so a member cast to uint can be
	/// passed directly to viSetAttribute or viGetAttribute.
	/// </summary>
	public enum VisaAttribute
	{
		ViAttrAsrlBaud = Visa32.VI_ATTR_ASRL_BAUD,
		ViAttrAsrlDataBits = Visa32.VI_ATTR_ASRL_DATA_BITS,
		ViAttrAsrlParity = Visa32.VI_ATTR_ASRL_PARITY,
		ViAttrAsrlStopBits = Visa32.VI_ATTR_ASRL_STOP_BITS,
		ViAttrAsrlFlowControl = Visa32.VI_ATTR_ASRL_FLOW_CNTRL,
		ViAttrAsrlEndIn = Visa32.VI_ATTR_ASRL_END_IN,
		ViAttrAsrlEndOut = Visa32.VI_ATTR_ASRL_END_OUT,
		ViAttrSendEndEn = Visa32.VI_ATTR_SEND_END_EN,
		ViAttrSuppressEndEn = Visa32.VI_ATTR_SUPPRESS_END_EN,
		ViAttrTcpipKeepalive = Visa32.VI_ATTR_TCPIP_KEEPALIVE,
		ViAttrTermchar = Visa32.VI_ATTR_TERMCHAR,
		ViAttrTermcharEnable = Visa32.VI_ATTR_TERMCHAR_EN,
		ViAttrTmoValue = Visa32.VI_ATTR_TMO_VALUE
	}

	/// <summary>
	/// Event types for viEnableEvent and viWaitOnEvent; cast to uint for the wrappers.
	/// </summary>
	public enum ReturnEventType
	{
		viEventServcReq = Visa32.VI_EVENT_SERVICE_REQ,
		viAllEnabledEvents = Visa32.VI_ALL_ENABLED_EVENTS
	}

	/// <summary>
	/// Queueing is the only mechanism listed, so enabled events are collected and picked up with
	/// viWaitOnEvent.
	/// </summary>
	public enum EventHandlingMechanism
	{
		ViQueue = Visa32.VI_QUEUE
	}

	/// <summary>
	/// Lock types for viLock, with the same values as VI_EXCLUSIVE_LOCK and VI_SHARED_LOCK.
	/// </summary>
	public enum AccessMode
	{
		ExclusiveLock = Visa32.VI_EXCLUSIVE_LOCK,
		SharedLock = Visa32.VI_SHARED_LOCK
	}

	/// <summary>
	/// Holds one positive success status that a read result can be compared with.
	/// </summary>
	public enum StatusCode
	{
		SuccessMaxCnt = Visa32.VI_SUCCESS_MAX_CNT
	}
}
