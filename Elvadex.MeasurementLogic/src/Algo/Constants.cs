namespace Elvadex.MeasurementLogic.Algo
{
    public class Constants
    {
        /// <summary>
        /// speed of light (m/s)
        /// </summary>
        public const double c0 = 2.99792458E8;
        /// <summary>
        /// This equals 1 / c0.
        /// </summary>
        public const double waveLength = 3.33564095198152038413551151150959e-9;
        /// <summary>
        /// Impedance in free space
        /// </summary>
        public const double FreeSpaceImpedance = 376.730313667;
        /// <summary>
        /// Z0 characteristic impedance
        /// </summary>
        public const double Z0 = 50.0;
    }
}
