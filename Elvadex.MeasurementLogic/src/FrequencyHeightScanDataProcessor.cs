/*
 * Collects the sweeps of one scan and keeps a running per-point maximum of their Y values. Each
 * AddSweep call stores the sweep itself in Sweeps and folds it into MaxHoldData. MaxHoldData
 * starts from the first non-null sweep, and every later sweep must have the same point count.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using System;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic
{
    public class FrequencyHeightScanDataProcessor
    {
        public XYDataSeries MaxHoldData { get; private set; }

        public List<XYDataSeries> Sweeps { get; private set; }

        public FrequencyHeightScanDataProcessor()
        {
            Sweeps = new List<XYDataSeries>();
        }

        public void AddSweep(XYDataSeries sweep)
        {
            if (sweep == null) return; // Be ready for JIS files without heading values.

            if (MaxHoldData == null)
            {
                // MaxHoldData is built from sweep.Copy(false) rather than the sweep itself, and
                // its Distance is cleared because the maximum is not tied to one sweep.
                MaxHoldData = sweep.Copy(false);
                MaxHoldData.Distance = null;
            }
            else
            {
                // A size mismatch throws before the sweep is added, so Sweeps and MaxHoldData are
                // left unchanged.
                if (sweep.Count != MaxHoldData.Count)
                {
                    throw new ArgumentException("Maxhold and sweep maxHoldData are not of the same size " + MaxHoldData.Count + " vs. " + sweep.Count);
                }

                for (int i = 0; i < sweep.Count; i++)
                {
                    if (MaxHoldData.GetY(i) < sweep.GetY(i))
                    {
                        MaxHoldData.SetY(i, sweep.GetY(i));
                    }
                }
            }

            // Sweeps that carry a distance are renamed to its text on the caller's object.
            if (sweep.Distance != null)
            {
                sweep.Name = sweep.Distance.ValueAsString;
            }

            Sweeps.Add(sweep);
        }
    }
}
