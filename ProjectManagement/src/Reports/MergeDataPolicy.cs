/*
 * Holds two boolean switches for merging report data; both start off and are read and written
 * through plain properties with no checks or side effects.
 */
namespace Elvadex.ProjectManagement.Reports
{
    public class MergeDataPolicy
    {
        private bool allowDifferentMeasurements;
        private bool mergePositionsByOrder;

        /// <summary>
        /// Sets both options through their properties, so a new policy starts with every switch
        /// disabled.
        /// </summary>
        public MergeDataPolicy()
        {
            AllowDifferentMeasurements = false;
            MergePositionsByOrder = false;
        }

        public bool AllowDifferentMeasurements
        {
            get
            {
                return allowDifferentMeasurements;
            }
            set
            {
                allowDifferentMeasurements = value;
            }
        }

        public bool MergePositionsByOrder
        {
            get
            {
                return this.mergePositionsByOrder;
            }
            set
            {
                this.mergePositionsByOrder = value;
            }
        }
    }
}
