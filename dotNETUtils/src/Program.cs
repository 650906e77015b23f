/*
 * Command-line entry point that understands only an email command. It pulls flag values from the
 * arguments and passes them to EmailTools.GenerateEmail; any other input prints usage and exits
 * with 1.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dotNETUtils
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                PrintUsage();
                return 1;
            }

            string option = args[0];
            // Returns 0 even when sending fails, because Email catches every exception and only
            // shows its message in a dialog.
            if (option == "email")
            {
                Email(args);
                return 0;
            }

            PrintUsage();
            return 1; // error return code
        }

        private static void PrintUsage()
        {
            Console.Out.WriteLine("Usage:");
            Console.Out.WriteLine(
                "email -from [from@address] -to [to@address] <-cc [cc#address]> -s [subject] -b [body] -a [attached files list]");
        }

        private static void Email(string[] args)
        {
            try
            {
                var from = getArgumentValue(args, "-from", "From account not defined.");
                var to = getArgumentValue(args, "-to", "TO address not defined.");
                var cc = getArgumentValue(args, "-cc", "CC address not defined.");
                var subj = getArgumentValue(args, "-s", "To address not defined.");
                var body = getArgumentValue(args, "-b", "Body not defined.");
                // -a names a text file whose lines are the attachment paths; without that flag the
                // attachment list is null.
                var attachedFiles = getAttachements(getArgumentValue(args, "-a", null));

                EmailTools.GenerateEmail(from, to, cc, subj, body, attachedFiles);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static string[] getAttachements(string file)
        {
            if (file == null)
                return null;

            return File.ReadAllLines(file);
        }

        /// <summary>
        /// Returns the token after the first occurrence of the flag, so -to b gives b. A missing
        /// flag, or one that is the last argument, gives null. Flags may appear in any order.
        /// </summary>
        private static string getArgumentValue(string[] args, string argumentName, string errorMessage)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == argumentName)
                {
                    if (args.Length > ++i)
                        return args[i];
                }
            }
            return null;
        }
    }
}
