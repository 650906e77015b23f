/*
 * Places a GDI+ Metafile on the Windows clipboard as an enhanced metafile through user32 and gdi32
 * calls. The metafile's native handle is copied, the copy is handed to the clipboard, and the
 * source handle is deleted. The returned flag reports whether the clipboard accepted the copy.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Elvadex.Gui.Charting
{
    public class ClipboardMetafileHelper
    {
        public static bool PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile mf)
        {
            bool returnValue;

            IntPtr hEMF, hEMF2;
            hEMF = mf.GetHenhmetafile(); // invalidates mf
            if (!hEMF.Equals(new IntPtr(0)))
            {
                // A null file name makes CopyEnhMetaFile build a memory-based copy, and the
                // clipboard receives this copy rather than hEMF.
                hEMF2 = CopyEnhMetaFile(hEMF, new IntPtr(0));
                if (!hEMF2.Equals(new IntPtr(0)))
                {
                    if (OpenClipboard(hWnd))
                    {
                        // Emptying after opening makes hWnd the clipboard owner, which
                        // SetClipboardData needs before it accepts data.
                        if (EmptyClipboard())
                        {
                            IntPtr hRes = SetClipboardData(14 /*CF_ENHMETAFILE*/, hEMF2);
                            // SetClipboardData returns the handle it was given on success and null
                            // on failure, so equality means success.
                            returnValue = hRes.Equals(hEMF2);
                            CloseClipboard();
                        }
                        else { returnValue = false; CloseClipboard(); }

                    }
                    else { returnValue = false; }
                }
                else { returnValue = false; }
                // The source handle is deleted in every branch once it is valid, because only the
                // copy goes to the clipboard.
                DeleteEnhMetaFile(hEMF);
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }


        [DllImport("user32.dll")]
        static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll")]
        static extern bool EmptyClipboard();

        [DllImport("user32.dll")]
        static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport("user32.dll")]
        static extern bool CloseClipboard();

        [DllImport("gdi32.dll")]
        static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr hNULL);

        [DllImport("gdi32.dll")]
        static extern bool DeleteEnhMetaFile(IntPtr hemf);

    }
}
