/*
 * Checks a complex-number expression calculator by evaluating strings through ParseComplex and
 * comparing the printed result, or the exception message, with the expected text. Each test gets
 * its own parser, but settings that mode prefixes such as &deg, &h, &j, &dec and &culture change
 * live in static Global10 fields. Dispose sets them back after every test, and parallel runs are
 * turned off so tests cannot see each other's modes. One test runs the program's entry point with
 * redirected console input and output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using ParseComplexTester;
using Xunit;

// Global10's settings are static and shared by every ParseComplex.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ParseComplexTester.Tests
{
    public class CalculatorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so variables and the last parsed expression
        /// never carry over between tests.
        /// </summary>
        private readonly ParseComplex m = new ParseComplex();

        // Evaluates and prints as Module1 does.
        private string Calc(string s)
        {
            // Formats with the parser's current decimals, imaginary symbol and culture, so a
            // prefix such as &dec 3 or &j inside the expression changes the printed text too.
            return m.Evaluate(s).ToStringComplex(m.decimals, m.Imaginary, m.CultureInfo);
        }

        private string Error(string s)
        {
            // ThrowsAny accepts any exception subtype and fails the test if evaluation succeeds;
            // the message is returned so callers can compare it exactly.
            return Assert.ThrowsAny<Exception>(() => m.Evaluate(s)).Message;
        }

        public void Dispose()
        {
            // Runs after each test and puts back the angle mode, base, imaginary symbol, decimal
            // count and culture that the other tests expect.
            Global10.angleMode = Global10.AngleModes.radians;
            Global10.curBase = Global10.Base.Decimal;
            Global10.sImg = "i";
            Global10.nDec = 15;
            Global10.us = new CultureInfo("en-US");
        }

        [Fact]
        public void MainPrintsTheValueAndTheVariablesDemoAndEndsOnSOrEndOfInput()
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                // The first run evaluates 2+3 and then reads s, which ends the loop.
                Console.SetIn(new StringReader("2+3\ns\n"));
                Console.SetOut(output);
                typeof(ParseComplex).Assembly.EntryPoint.Invoke(null, null);
                // The second run gets no input at all, so the loop must also stop at end of input;
                // the 10-second wait turns a hang into a failed assertion.
                Console.SetIn(new StringReader(""));
                Assert.True(Task.Run(() => typeof(ParseComplex).Assembly.EntryPoint.Invoke(null, null)).Wait(10000));
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            string[] lines = output.ToString().Split(Environment.NewLine);
            Assert.Equal("5", lines[1]);
            // The range 3..7 covers indices 3 to 6, the four variable lines of the demo.
            Assert.Equal(new[] { "x = 1", "y = 1600", "z = 1", "t = 4" }, lines[3..7]);
            Assert.Contains("0.495789773726116", lines);
        }

        [Theory]
        [InlineData("2+3*4-6/2", "11")]
        [InlineData("-2^2", "-4")]
        [InlineData("2^3^2", "64")]
        [InlineData("2(4)", "8")]
        [InlineData("(2)(3)", "6")]
        [InlineData("(2)3", "8")]
        [InlineData("--3", "3")]
        [InlineData("2sin(pi/2)", "2")]
        public void Arithmetic(string s, string expected)
        {
            Assert.Equal(expected, Calc(s));
        }

        [Theory]
        [InlineData("(1+2i)*(3-i)", "5+5i")]
        [InlineData("sqrt(-4)", "2i")]
        [InlineData("-sqrt(-4)", "-2i")]
        [InlineData("(1+2i)/(1-i)", "-0.5+1.5i")]
        [InlineData("(-2)^3", "-8")]
        [InlineData("i^2", "-1")]
        public void ComplexNumbers(string s, string expected)
        {
            Assert.Equal(expected, Calc(s));
        }

        [Fact]
        public void ImaginaryUnitIsNotChangedByANegatedExponent()
        {
            // A negated exponent must leave the shared imaginary unit unchanged, so a later 2i
            // still prints as 2i.
            Assert.Equal("0.769238901363972-0.638961276313635i", Calc("2^-i"));
            Assert.Equal("2i", Calc("2i"));
        }

        [Theory]
        [InlineData("sin(pi/2)", "1")]
        [InlineData("logten(1000)", "3")]
        [InlineData("abs(3+4i)", "5")]
        [InlineData("norm(3+4i)", "25")]
        [InlineData("conj(3+4i)", "3-4i")]
        [InlineData("re(3+4i)", "3")]
        [InlineData("im(3+4i)", "4i")]
        [InlineData("atanh(0.5)", "0.549306144334055")]
        [InlineData("acosh(1)", "0")]
        [InlineData("asinh(1)", "0.881373587019543")]
        [InlineData("floor(2.7)", "2")]
        [InlineData("ln(-1)", "3.141592653589793i")]
        public void Functions(string s, string expected)
        {
            Assert.Equal(expected, Calc(s));
        }

        [Fact]
        public void FunctionOfARealPartOnlyRejectsAComplexArgument()
        {
            Error("floor(1+i)");
        }

        [Theory]
        [InlineData("e", "2.718281828459045")]
        [InlineData("PI", "3.141592653589793")]
        [InlineData("π", "3.141592653589793")]
        public void Constants(string s, string expected)
        {
            Assert.Equal(expected, Calc(s));
        }

        [Fact]
        public void Factorial()
        {
            Assert.Equal("120", Calc("5!"));
            Assert.Equal("1", Calc("0!"));
            // Factorial rejects non-integers and negatives, and the message brackets the token
            // where parsing stopped.
            Assert.Equal("Found an unknown or illegal token: 2.5 [ ! ] ", Error("2.5!"));
            Assert.Equal("Found an unknown or illegal token: (-3) [ ! ] ", Error("(-3)!"));
        }

        [Theory]
        [InlineData("6 and 3", "2")]
        [InlineData("not 5", "-6")]
        [InlineData("1 << 4", "16")]
        [InlineData("7 mod 3", "1")]
        [InlineData("6 AND 3", "2")]
        [InlineData("NOT 5", "-6")]
        public void BitwiseAndModulo(string s, string expected)
        {
            Assert.Equal(expected, Calc(s));
        }

        [Theory]
        [InlineData("&dec 3 pi", "3.142")]
        [InlineData("&dec 20 pi", "3.141592653589793")]
        [InlineData("&deg sin(90)", "1")]
        [InlineData("&deg sqrt(4)", "2")]
        [InlineData("&deg asin(1)", "90")]
        [InlineData("&grad cos(200)", "-1")]
        [InlineData("&grad atan(1)", "50")]
        [InlineData("&h 1f", "31")]
        [InlineData("&o 17", "15")]
        [InlineData("&b 101", "5")]
        [InlineData("&j 2j+1", "1+2j")]
        public void Modes(string s, string expected)
        {
            Assert.Equal(expected, Calc(s));
        }

        [Fact]
        public void DigitOutsideTheBaseIsAnError()
        {
            Error("&b 12");
        }

        [Theory]
        [InlineData("3×4", "12")]
        [InlineData("½+¼", "0.75")]
        [InlineData("2²", "4")]
        [InlineData("√(16)", "4")]
        [InlineData("2**3", "8")]
        [InlineData("[1+2]*3", "9")]
        [InlineData("ARCSIN(1)", "1.570796326794896")]
        [InlineData("Π", "3.141592653589793")]
        public void Substitutions(string s, string expected)
        {
            Assert.Equal(expected, Calc(s));
        }

        [Fact]
        public void CultureSwitch()
        {
            // Under fr-FR the comma is the decimal separator, both when reading 1,5 and when
            // printing 2,5.
            Assert.Equal("2,5", Calc("&culture fr-FR 1,5+1"));
        }

        [Fact]
        public void Variables()
        {
            // Evaluate(dictionary) reuses the expression parsed last (x+1) with new values, so x =
            // 5 gives 6 without parsing again.
            m.vars.Add("x", Complex.one);
            Assert.Equal("2", Calc("x+1"));
            var other = new Dictionary<string, Complex> { { "x", new Complex(5.0) } };
            Assert.Equal("6", m.Evaluate(other).ToString());
        }

        [Fact]
        public void Errors()
        {
            Assert.Equal("Expression is empty.", Error(""));
            Assert.Equal("Missing a matching ')'.", Error("(2"));
            // Error messages place brackets around the token where parsing failed, with the text
            // before it on the left, as in 2* [ x ] +foo.
            Assert.Equal("n/a: missing an operator  3 [ 4 ] ", Error("3 4"));
            Assert.EndsWith(" [ foo ] ", Error("foo"));
            Assert.EndsWith("2* [ x ] +foo", Error("2x+foo"));
            Assert.Equal("n/a: missing an operator  2+3 [ $ ] ", Error("2+3$"));
        }
    }
}
