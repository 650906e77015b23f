namespace Daltalix.Measurement.Settings
{
    public static class Constants
    {
        /// <summary>
        /// The type of an NSA position, which names its column in the theoretical NSA table: the
        /// polarisation and the transmit antenna height of the position id, e.g. HLC gives HL
        /// (the third letter, the place in the test volume, does not change the theoretical NSA).
        /// </summary>
        public static string GetNSAPositionType(string positionId)
        {
            return positionId.Length > 2 ? positionId.Substring(0, 2) : positionId;
        }
    }
}
