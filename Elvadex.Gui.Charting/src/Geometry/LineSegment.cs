/*
 * Models a straight line in slope-intercept form, built from a slope and intercept or from two
 * points. It computes x for a given y, y for a given x, and the point where two lines cross.
 */
using System;

namespace Geometry
{
    class LineSegment
    {
        private double m_m;
        private double m_b;
        private double m_x0;
        private double m_y0;
        private double m_x;
        private double m_y;

        public LineSegment(double m, double b)
        {
            m_m = m;
            m_b = b;
        }

        public LineSegment(double x0, double y0, double x, double y)
        {
            m_x0 = x0;
            m_x = x;
            m_y0 = y0;
            m_y = y;
            // Example: points (0,1) and (2,5) give slope 2 and intercept 1. Equal x values give an
            // infinite or NaN slope, because double division does not throw.
            m_m = (y - y0) / (x - x0);
            m_b = y0 - m_m * x0;
        }

        public double Slope
        {
            get { return m_m; }
            set { m_m = value; }
        }

        public double Intercept
        {
            get { return m_b; }
            set { m_b = value; }
        }

        public double CalcX(double y)
        {
            // A zero slope yields infinity or NaN here instead of an exception.
            return (y - m_b) / m_m;
        }

        public double CalcY(double x)
        {
            return m_m * x + m_b;
        }
        public Tuple<double,double> GetIntersection(LineSegment other)
        {
            // Example: y=2x+1 and y=-x+4 give x=(4-1)/(2+1)=1 and y=3. Parallel lines divide by
            // zero and yield infinity or NaN.
            double x = (other.m_b - m_b) / (m_m - other.m_m);
            double y = CalcY(x);
            return new Tuple<double, double>(x,y);
        }
    }
}
