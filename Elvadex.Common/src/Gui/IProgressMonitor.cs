/*
 * Progress display for long work: a message, a progress value, an intermediate flag, Show and
 * Close, plus a settable thread and a read-only aborted flag.
 */
using System.Threading;

namespace Elvadex.Common.Gui
{
    public interface IProgressMonitor
    {
        string Message { get; set; }

        int Progress { get; set; }

        bool ProgressIntermediate { get; set; }

        void Show();

        void Close();

        Thread AbortThread { get; set; }

        bool IsAborted { get; }
    }
}
