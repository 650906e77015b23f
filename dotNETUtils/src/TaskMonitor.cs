namespace dotNETUtils
{
    /// <summary>
    /// A long task polls IsCanceled and reports its progress (ProgressDialog, FileIO.transferFile).
    /// </summary>
    public interface TaskMonitor
    {
        bool IsCanceled();
        void UpdateProgress(long done, long total);
    }
}
