namespace ParseComplexTester
{
    /// <summary>
    /// One real part of a Complex (its real or its imaginary part), held as a double.
    /// </summary>
    public class Rational
    {
        private readonly double value;

        public Rational(double value)
        {
            // -0 is kept as 0, so that ln and sqrt of a negative real take the argument +pi.
            this.value = value + 0d;
        }

        public double ToDouble => value;

        public bool IsZero()
        {
            return value == 0d;
        }
    }
}
