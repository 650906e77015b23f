using System;

namespace Elvadex.Common.Algo
{
    /// <summary>
    /// Contains all complex operations
    /// All phases are in radians
    /// </summary>
    public class Complex
    {
        /// <summary>
        /// The default value is 1 + 0i, not zero.
        /// </summary>
        public Complex()
        {
            this.Real = 1.0;
            this.Imaginary = 0.0;
            this.UpdateMagPhase();
        }
        public Complex(double re, double im)
        {
            this.Real = re;
            this.Imaginary = im;
            this.UpdateMagPhase();
        }
        //Real part of Complex number
        public double Real
        {
            get;
            set;
        }
        //Imaginary part of Complex number
        public double Imaginary
        {
            get;
            set;
        }
        //Magnitude of Complex number
        public double Magnitude
        {
            get;
            set;
        }
        //Phase of Complex number -  it is radians
        public double Phase
        {
            get;
            set;
        }
        //Create Complex number using magnitude and phase
        public void ComplexMagPh(double mag, double ph)
        {
            this.Magnitude = mag;
            this.Phase = ph;
            this.UpdateRealImaginary();
        }
        //Addition
        public void Add(Complex c)
        {
            this.Real += c.Real;
            this.Imaginary += c.Imaginary;
            this.UpdateMagPhase();
        }
        //Addition operator overloaded
        public static Complex operator +(Complex one, Complex two)
        {
            Complex temp = new Complex(one.Real, one.Imaginary);
            temp.Add(two);
            return temp;
        }
        //Subtraction
        public void Substract(Complex c)
        {
            this.Real -= c.Real;
            this.Imaginary -= c.Imaginary;
            this.UpdateMagPhase();
        }
        //Subtraction operator overloaded
        public static Complex operator -(Complex one, Complex two)
        {
            Complex temp = new Complex(one.Real, one.Imaginary);
            temp.Substract(two);
            return temp;
        }
        //Conjugate
        public void Conjugate()
        {
            this.Imaginary *= -1;
            this.UpdateMagPhase();
        }
        //Multiplication
        public void Multiply(Complex c)
        {
            // Multiplies and divides in polar form, so the phase is not wrapped and can leave (−π,
            // π]. Cos and Sin still give the right parts.
            this.Magnitude *= c.Magnitude;
            this.Phase += c.Phase;
            this.UpdateRealImaginary();
        }
        //Multiplication operator overloaded
        public static Complex operator *(Complex one, Complex two)
        {
            Complex temp = new Complex(one.Real, one.Imaginary);
            temp.Multiply(two);
            return temp;
        }
        //Division
        public void Divide(Complex c)
        {
            // A zero divisor magnitude gives infinite or NaN parts instead of an exception.
            this.Magnitude /= c.Magnitude;
            this.Phase -= c.Phase;
            this.UpdateRealImaginary();
        }
        //Division operator overloaded
        public static Complex operator /(Complex one, Complex two)
        {
            Complex temp = new Complex(one.Real, one.Imaginary);
            temp.Divide(two);
            return temp;
        }
        //Updating Magnetude and phase from Real and Imaginary parts
        public void UpdateMagPhase()
        {
            this.Magnitude = Math.Sqrt(this.Real * this.Real + this.Imaginary * this.Imaginary);
            // Acos gives 0..π, and the sign of Imaginary picks the half-plane. Imaginary = 0 with
            // negative Real gives −π. Example: (0, −1) gives −π/2.
            if (this.Magnitude == 0)
                this.Phase = 0;
            else if (this.Imaginary > 0)
                this.Phase = Math.Acos(this.Real / this.Magnitude);
            else
                this.Phase = -Math.Acos(this.Real / this.Magnitude);
        }
        //Updating Real and Imag from Mag and phase
        public void UpdateRealImaginary()
        {
            this.Real = this.Magnitude * Math.Cos(this.Phase);
            this.Imaginary = this.Magnitude * Math.Sin(this.Phase);
        }
        //Convert Magnitude to log
        public double MagnitudeLog()
        {
            // A zero magnitude gives negative infinity. For example, a magnitude of 10 gives 20
            // dB.
            return 20.0 * Math.Log10(Magnitude);
        }
        //Phase is returned in degrees
        public double PhaseDegree()
        {
            return Phase / Math.PI * 180;
        }
    }
}
