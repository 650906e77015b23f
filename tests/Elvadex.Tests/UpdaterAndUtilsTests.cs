/*
 * Checks the licence reader, the updater config save and load, zip extraction, typed object-file
 * reading, and the utilities program's e-mail command. Each fact works in its own temporary folder
 * from NewDir. The e-mail fact copies the utilities program's folder, points its config at a
 * loopback TcpListener on a free port, runs the program under mono through RunEmailCommand, and
 * captures the message with ReceiveOneMail on a background task acting as a minimal SMTP server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ApplicationUpdater;
using CopyProtectorLib;
using dotNETUtils;
using Xunit;

namespace Elvadex.Tests
{
    public class UpdaterAndUtilsTests
    {
        /// <summary>
        /// A GUID name gives each call a separate empty folder, so facts never share files.
        /// </summary>
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elvadex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void UnsignedLicenceFileIsRefused()
        {
            string file = Path.Combine(NewDir(), "module.lic");
            File.WriteAllText(file, "Product = \"X\"\nValidity = \"2099-01-01\"\nFeatureSet = \"Full\"\nLicenseKey = \"" + new string('A', 80) + "\"\n");
            // A freshly generated DSA key cannot have signed the 80-character key in the file, so
            // validation must return null.
            string publicKey = new DSACryptoServiceProvider().ToXmlString(false);

            Assert.Null(License.ValidateLicenseFile(file, "SERIAL", publicKey));
            // A missing file also reads as null rather than throwing.
            Assert.Null(License.ReadLicenseFromFile(Path.Combine(NewDir(), "missing.lic")));
        }

        [Fact]
        public void UpdaterConfigIsSavedAndLoaded()
        {
            string file = Path.Combine(NewDir(), UpdateConfig.UPDATE_CONFIG_FILE);
            // The loopback address with port 1 is only stored and reloaded here, never contacted.
            var config = new UpdateConfig { Build = 123, DeploymentSourceLocation = "http://127.0.0.1:1/app/" };
            config.save(file);

            UpdateConfig loaded = UpdateConfig.Load(file);
            Assert.Equal(123, loaded.Build);
            Assert.Equal("http://127.0.0.1:1/app/", loaded.DeploymentSourceLocation);
            // DistributionBundle was never set, so "package.zip" comes from the defaults.
            Assert.Equal("package.zip", loaded.DistributionBundle);
        }

        [Fact]
        public void PackageIsUnzipped()
        {
            string dir = NewDir(), zip = Path.Combine(dir, "package.zip");
            ZipStorer storer = ZipStorer.Create(zip, "package");
            // The entry path uses a forward slash, and unzip is expected to recreate the updater
            // folder under out.
            storer.AddStream(ZipStorer.Compression.Deflate, "updater/update-config.xml", new MemoryStream(Encoding.UTF8.GetBytes("<x/>")), DateTime.Now, "");
            storer.Close();

            FileIO.unzip(zip, Path.Combine(dir, "out"));
            Assert.Equal("<x/>", File.ReadAllText(Path.Combine(dir, "out", "updater", "update-config.xml")));
        }

        [Fact]
        public void ObjectFileReadsOnlyNamedTypes()
        {
            string file = Path.Combine(NewDir(), "values.bin");
            FileIO.writeObjectToFile(new System.Collections.Generic.List<int> { 1, 2 }, file);

            Assert.Equal(new[] { 1, 2 }, (System.Collections.Generic.List<int>)FileIO.readObjectFromFile(file, typeof(System.Collections.Generic.List<int>)));
            // Without a type argument, the same file is expected to throw SerializationException.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => FileIO.readObjectFromFile(file));
        }

        static int RunEmailCommand(string programDir, string args, out string output)
        {
            // UseShellExecute must be false for standard output to be redirected.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(programDir, "dotNETUtils.exe") + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(start))
            {
                // Reading all output before WaitForExit avoids a hang when the pipe buffer fills.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>A loopback SMTP listener that takes one mail and returns its DATA.</summary>
        static string ReceiveOneMail(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var data = new StringBuilder();
                // The server greets first with 220, as an SMTP server must.
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        // Lines after DATA are collected up to a lone "."; a closed connection
                        // also ends the loop.
                        while ((line = reader.ReadLine()) != "." && line != null)
                            data.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
                // Only the DATA body is returned, and headers like Subject arrive inside it.
                return data.ToString();
            }
        }

        [Fact]
        public void EmailCommandSendsMailWithAttachment()
        {
            string programDir = NewDir(), source = Path.GetDirectoryName(typeof(FileIO).Assembly.Location);
            // Copies every file next to the utilities assembly, so the copied config can be edited
            // without touching the build output.
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(programDir, Path.GetFileName(file)));
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string config = Path.Combine(programDir, "dotNETUtils.exe.config");
            // Rewrites the config's port="25" text to the listener's port.
            File.WriteAllText(config, File.ReadAllText(config).Replace("port=\"25\"", "port=\"" + port + "\""));
            string attachment = Path.Combine(programDir, "report.txt"), list = Path.Combine(programDir, "attachments.txt");
            File.WriteAllText(attachment, "measured");
            // The -a argument names a file that lists attachment paths, here only report.txt.
            File.WriteAllText(list, attachment);

            // The receiver starts accepting before the program runs, so the blocking
            // AcceptTcpClient never holds up the test thread.
            Task<string> mail = Task.Run(() => ReceiveOneMail(listener));
            int exit = RunEmailCommand(programDir, "email -from a@localhost -to b@localhost -s Results -b Done -a \"" + list + "\"", out _);
            // The listener stops only after the program exits; mail.Result then waits for the
            // receiver to finish.
            listener.Stop();

            Assert.Equal(0, exit);
            Assert.Contains("Subject: Results", mail.Result);
            Assert.Contains("report.txt", mail.Result);

            // An unknown command, "mail", is expected to exit with 1 and print usage text.
            Assert.Equal(1, RunEmailCommand(programDir, "mail", out string usage));
            Assert.Contains("Usage:", usage);
        }
    }
}
