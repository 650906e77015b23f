/*
 * Plain mutable holder for a serial port's baud rate, data bits and stop bits.
 */
namespace Elvadex.Hardware.Visa
{
	public class COMPortSettings
	{
		public int Baudrate { get; set; }
		public int Bits { get; set; }
		public int StopBit { get; set; }
	}
}
