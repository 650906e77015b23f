/*
 * Straight line y = k·x + q, built either from two points or from a slope and an intercept, and
 * evaluated at any x; the interpolators use the two-point form.
 */
using System;

namespace Elvadex.Common.Algo
{
    public class Line
    {
        protected double k; //slope
        protected double q; //intercept

        /// <summary>
        /// Points (1, 3) and (3, 7) give k = 2 and q = 1. Equal x values do not throw: double
        /// division makes k infinite or NaN.
        /// </summary>
        public Line(double x1, double x2, double y1, double y2)
        {
            k = (y2-y1) / (x2-x1);
            q = y1 - k*x1;
        }

        public Line(double k, double q)
        {
            this.k = k;
            this.q = q;
        }

        public double K
        {
            get
            {
                return k;
            }
            set
            {
                k = value;
            }
        }

        public double Q
        {
            get
            {
                return q;
            }
            set
            {
                q = value;
            }
        }

        public double ComputeY(double x)
        {
            return k*x + q;
        }

        /// <summary>
        /// Must be called explicitly, as it is separate from Object.Equals. Returns true only for
        /// another Line whose slope and intercept are exactly equal as doubles.
        /// </summary>
        public bool equals(Object o)
        {
            if(o is Line)
            {
                Line l = (Line)o;
                if(k == l.k && q == l.q)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
