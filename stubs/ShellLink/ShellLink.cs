// Stand-in for vbAccelerator's ShellLink (vbAccelerator.Components.Shell), a wrapper of the Windows COM IShellLink,
// which is not served as a package. Only the members 087 FileIO.appShortcutToDesktop calls. Without COM, Save writes
// the plainest .lnk file of the Shell Link format [MS-SHLLINK] by hand: header, LinkInfo with the target as local
// path, and the working directory. No icon, arguments or item ID list.
using System;
using System.IO;
using System.Text;

namespace vbAccelerator.Components.Shell
{
    public class ShellLink : IDisposable
    {
        public enum LinkDisplayMode : uint
        {
            edmNormal = 1,
            edmMinimized = 7,
            edmMaximized = 3
        }

        public string Target { get; set; }
        public string WorkingDirectory { get; set; }
        public LinkDisplayMode DisplayMode { get; set; } = LinkDisplayMode.edmNormal;

        public void Save(string linkFile)
        {
            byte[] basePath = Encoding.Default.GetBytes(Target + "\0");
            const int volumeIdSize = 17; // size, drive type, serial, label offset, empty label
            int localBasePathOffset = 0x1C + volumeIdSize;
            int suffixOffset = localBasePathOffset + basePath.Length;

            using (BinaryWriter w = new BinaryWriter(File.Create(linkFile)))
            {
                // ShellLinkHeader: HasLinkInfo | HasWorkingDir | IsUnicode
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(0x02 | (WorkingDirectory != null ? 0x10 : 0) | 0x80);
                w.Write(new byte[4 + 24 + 4 + 4]); // attributes, times, file size, icon index
                w.Write((uint)DisplayMode);
                w.Write(new byte[2 + 2 + 4 + 4]); // hot key, reserved

                // LinkInfo: VolumeIDAndLocalBasePath
                w.Write(suffixOffset + 1);
                w.Write(0x1C);
                w.Write(1);
                w.Write(0x1C);
                w.Write(localBasePathOffset);
                w.Write(0);
                w.Write(suffixOffset);
                w.Write(volumeIdSize);
                w.Write(3); // DRIVE_FIXED
                w.Write(0);
                w.Write(0x10);
                w.Write((byte)0);
                w.Write(basePath);
                w.Write((byte)0);

                if (WorkingDirectory != null)
                {
                    w.Write((ushort)WorkingDirectory.Length);
                    w.Write(Encoding.Unicode.GetBytes(WorkingDirectory));
                }
                w.Write(0); // TerminalBlock
            }
        }

        public void Dispose()
        {
        }
    }
}
