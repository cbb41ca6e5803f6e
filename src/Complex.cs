/*
 * Each Complex stores its two parts as Rational objects that wrap doubles. Nearly every operator
 * and function converts the value to System.Numerics.Complex, lets that type compute, and builds a
 * new Complex from the result through FromNumerics, so the operands are left unchanged. Power, the
 * reciprocal functions and the inverse hyperbolic functions are built from these basic steps. Of
 * the methods, only opChgSgn changes an existing instance.
 */
using System;
using System.Globalization;
using NComplex = System.Numerics.Complex;

namespace ParseComplexTester
{
    /// <summary>
    /// A complex value with a real part pRe and an imaginary part pIm. The functions give the
    /// principal value and hand on to System.Numerics.Complex.
    /// </summary>
    public class Complex
    {
        public Rational pRe;
        public Rational pIm;

        public Complex(double re) : this(re, 0d)
        {
        }

        public Complex(double re, double im) : this(new Rational(re), new Rational(im))
        {
        }

        public Complex(Rational re, Rational im)
        {
            pRe = re;
            pIm = im;
        }

        /// <summary>
        /// Shares c's two Rational objects instead of copying them; this works because a Rational's
        /// value is readonly, and opChgSgn puts in new objects rather than changing the old ones.
        /// </summary>
        public Complex(Complex c) : this(c.pRe, c.pIm)
        {
        }

        // A new instance on each read: opChgSgn() changes a value in place.
        public static Complex zero => new Complex(0d);
        public static Complex one => new Complex(1d);
        public static Complex i => new Complex(0d, 1d);
        public static Complex oneHalf => new Complex(0.5);

        public bool IsReal => pIm.IsZero();

        public double ToDouble()
        {
            // Drops the imaginary part without checking it, so 3+4i gives 3.
            return pRe.ToDouble;
        }

        private NComplex ToNumerics()
        {
            return new NComplex(pRe.ToDouble, pIm.ToDouble);
        }

        private static Complex FromNumerics(NComplex z)
        {
            // Goes through the double constructor, so a -0 part coming back from System.Numerics
            // is stored as 0.
            return new Complex(z.Real, z.Imaginary);
        }

        public static Complex operator +(Complex a, Complex b) => FromNumerics(a.ToNumerics() + b.ToNumerics());
        public static Complex operator -(Complex a, Complex b) => FromNumerics(a.ToNumerics() - b.ToNumerics());
        public static Complex operator *(Complex a, Complex b) => FromNumerics(a.ToNumerics() * b.ToNumerics());
        public static Complex operator /(Complex a, Complex b) => FromNumerics(a.ToNumerics() / b.ToNumerics());
        public static Complex operator /(Complex a, double b) => FromNumerics(a.ToNumerics() / b);
        public static Complex operator -(Complex a) => new Complex(-a.pRe.ToDouble, -a.pIm.ToDouble);

        /// <summary>
        /// Power. A real base and exponent with a real result go through Math.Pow, so (-2)^3 is
        /// exactly -8; otherwise the principal value exp(b·ln a), with 0^b = 0 where Re b > 0.
        /// </summary>
        public static Complex operator ^(Complex a, Complex b)
        {
            double re = a.pRe.ToDouble, exp = b.pRe.ToDouble;
            // (-2)^3 has both parts real and a whole exponent, so Math.Pow gives exactly -8.
            // (-2)^0.5 has a negative base and a fractional exponent, so it skips this branch and
            // takes the logarithm path, giving about 1.414i.
            if (a.IsReal && b.IsReal && (re >= 0d || exp == Math.Floor(exp)))
                return new Complex(Math.Pow(re, exp));
            // A zero base gets here only with a complex exponent, as in 0^(1+i), because a real
            // positive exponent is caught above; only Re b is tested.
            if (a.pRe.IsZero() && a.pIm.IsZero() && exp > 0d)
                return zero;
            return FromNumerics(NComplex.Exp(b.ToNumerics() * NComplex.Log(a.ToNumerics())));
        }

        public void opChgSgn()
        {
            // Puts in new Rational objects, so a Complex made from this one by the copy
            // constructor keeps its old value.
            pRe = new Rational(-pRe.ToDouble);
            pIm = new Rational(-pIm.ToDouble);
        }

        public Complex opAbs() => new Complex(opModulo());
        public double opModulo() => ToNumerics().Magnitude;
        /// <summary>
        /// For 3+4i, opModulo gives 5 and opNorm gives 25, with no square root taken.
        /// </summary>
        public double opNorm() => pRe.ToDouble * pRe.ToDouble + pIm.ToDouble * pIm.ToDouble;

        public static Complex opSin(Complex z) => FromNumerics(NComplex.Sin(z.ToNumerics()));
        public static Complex opCos(Complex z) => FromNumerics(NComplex.Cos(z.ToNumerics()));
        public static Complex optan(Complex z) => FromNumerics(NComplex.Tan(z.ToNumerics()));
        public static Complex opCot(Complex z) => one / optan(z);
        public static Complex opSec(Complex z) => one / opCos(z);
        public static Complex opCsc(Complex z) => one / opSin(z);
        public static Complex opASin(Complex z) => FromNumerics(NComplex.Asin(z.ToNumerics()));
        public static Complex opACos(Complex z) => FromNumerics(NComplex.Acos(z.ToNumerics()));
        public static Complex opAtan(Complex z) => FromNumerics(NComplex.Atan(z.ToNumerics()));
        public static Complex opASec(Complex z) => opACos(one / z);
        public static Complex opSinH(Complex z) => FromNumerics(NComplex.Sinh(z.ToNumerics()));
        public static Complex opCosH(Complex z) => FromNumerics(NComplex.Cosh(z.ToNumerics()));
        public static Complex optanh(Complex z) => FromNumerics(NComplex.Tanh(z.ToNumerics()));
        public static Complex opCotH(Complex z) => one / optanh(z);
        public static Complex opSecH(Complex z) => one / opCosH(z);
        public static Complex opCscH(Complex z) => one / opSinH(z);
        // asinh z = ln(z + sqrt(z² + 1)), acosh z = ln(z + sqrt(z + 1)·sqrt(z - 1)),
        // atanh z = ln((1 + z) / (1 - z)) / 2; the others take the reciprocal.
        public static Complex opASinH(Complex z) => opLn(z + ((z * z + one) ^ oneHalf));
        /// <summary>
        /// The two separate principal roots choose the principal branch. For z = -2 they give i·1
        /// and i·1.732, whose product is -1.732, so the result is ln(-3.732), about 1.317 + πi. A
        /// single sqrt(z² - 1) would give ln(-0.268), about -1.317 + πi.
        /// </summary>
        public static Complex opACosH(Complex z) => opLn(z + ((z + one) ^ oneHalf) * ((z - one) ^ oneHalf));
        public static Complex opAtanH(Complex z) => opLn((one + z) / (one - z)) / 2d;
        public static Complex opACotH(Complex z) => opAtanH(one / z);
        public static Complex opASecH(Complex z) => opACosH(one / z);
        public static Complex opACscH(Complex z) => opASinH(one / z);
        public static Complex opExp(Complex z) => FromNumerics(NComplex.Exp(z.ToNumerics()));
        public static Complex opLn(Complex z) => FromNumerics(NComplex.Log(z.ToNumerics()));
        public static Complex opConjugate(Complex z) => new Complex(z.pRe.ToDouble, -z.pIm.ToDouble);
        /// <summary>
        /// Phase lies between -π and π. Because Rational stores -0 as 0, a negative real such as -1
        /// gives π, not -π.
        /// </summary>
        public static Complex opArg(Complex z) => new Complex(z.ToNumerics().Phase);

        /// <summary>
        /// Each part rounded to <paramref name="decimals"/> places and written in the culture;
        /// a zero part is left out, and the imaginary part is followed by its letter.
        /// </summary>
        public string ToStringComplex(int decimals, string imaginary, CultureInfo culture)
        {
            double re = Math.Round(pRe.ToDouble, decimals), im = Math.Round(pIm.ToDouble, decimals);
            if (im == 0d)
                return (re == 0d ? 0d : re).ToString(culture);
            string sIm = im.ToString(culture) + imaginary;
            if (re == 0d)
                return sIm;
            // A plus sign is added only when im is positive, since a negative im brings its own
            // minus; re 1.5 and im -2 with letter i give 1.5-2i.
            return re.ToString(culture) + (im > 0d ? "+" : "") + sIm;
        }

        public override string ToString()
        {
            // Takes the number of places, the imaginary letter and the culture from the shared
            // Global10 settings.
            return ToStringComplex(Global10.nDec, Global10.sImg, Global10.us);
        }
    }
}
