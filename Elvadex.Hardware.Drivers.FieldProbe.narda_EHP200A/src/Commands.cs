/*
 * Holds the command text for the EHP-200A probe. Every string starts with "#00" and ends with "*".
 * Those containing {0} are composite format templates that need string.Format with one argument
 * before use, and the RBW_ strings are the values meant for SetRBW's slot.
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EHP200A {

    internal static class Commands {
        private const char char_0 = (char)0x00;
        private const char char_1 = (char)0x01;
        private const char char_2 = (char)0x02;
        private const char char_3 = (char)0x03;
        private const char char_4 = (char)0x04;
        private const char char_5 = (char)0x05;
        private const char char_6 = (char)0x06;
        private const char char_7 = (char)0x07;

        public const string SetToSlaveMode = "#00v*";

        public const string SetPreAmplifierOn = "#00~A\u0003*";
        public const string SetPreAmplifierOff = "#00~A\u0002*";

        /// <summary>
        /// {0} takes one of the RBW_ codes below, e.g. string.Format(SetRBW, RBW_10kHz) gives
        /// "#00(b3*".
        /// </summary>
        public const string SetRBW = "#00(b{0}*";

        public const string RBW_300kHz = "0";
        public const string RBW_100kHz = "1";
        public const string RBW_30kHz = "2";
        public const string RBW_10kHz = "3";
        public const string RBW_3kHz = "4";
        public const string RBW_1kHz = "5";

        /// <summary>
        /// The space before {0} is part of the template, so formatting with 1000 gives "#00(t
        /// 1000*".
        /// </summary>
        public const string SetTuneFreq = "#00(t {0}*";

        public const string GetField = "#00(v*";

        public const string GetSerialNumber = "#00?SO*";
        public const string GetDateCal = "#00?S1*";

        /// <summary>
        /// Start, stop and step each take their value through {0}, while SetDoSweep takes no
        /// argument.
        /// </summary>
        public const string SetSweepStartFreq = "#00(i{0}*";
        public const string SetSweepStopFreq = "#00(f{0}*";
        public const string SetSweepStep = "#00(s{0}*";
        public const string SetDoSweep = "#00(g*";

        /// <summary>
        /// The channel-select commands share "~C" and differ only in the control character after it
        /// and the final byte before "*".
        /// </summary>
        public const string SetAuxInput = "#00~C\u0007\0*";

        public const string SetExInput = "#00~C\u0001\0*";
        public const string SetEyInput = "#00~C\u0002\0*";
        public const string SetEzInput = "#00~C\u0003\0*";

        /// <summary>
        /// These H variants end in "P" before "*", whereas SetHxInput to SetHzInput end in a NUL
        /// character there.
        /// </summary>
        public const string SetHxhInput = "#00~C\u0004P*";
        public const string SetHyhInput = "#00~C\u0005P*";
        public const string SetHzhInput = "#00~C\u0006P*";

        public const string SetHxInput = "#00~C\u0004\0*";
        public const string SetHyInput = "#00~C\u0005\0*";
        public const string SetHzInput = "#00~C\u0006\0*";
    }

}
