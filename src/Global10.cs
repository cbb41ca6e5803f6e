/*
 * Holds process-wide mutable settings as public static fields: regex substitution tables for
 * normalizing input text, the current number base, a digit count, the imaginary-unit suffix, an
 * en-US culture and the angle mode.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Globalization;

namespace ParseComplexTester
{
    public class Global10
    {
        /// <summary>
        /// Regex patterns paired by index with vSubstituteBy; the final culture pattern has no
        /// partner there, because this array is one entry longer.
        /// </summary>
        public static string[] vSubstitute = new[] { "\\[", "\\]", "\\{", "\\}", ":", "÷", "–", Conversions.ToString(Strings.ChrW(188)), Conversions.ToString(Strings.ChrW(189)), Conversions.ToString(Strings.ChrW(190)), Conversions.ToString(Strings.ChrW(178)), Conversions.ToString(Strings.ChrW(179)), "−", "π", "〖", "〗", "⅞", "\u0006", "П", "⁹", "⁸", "⁷", "⁶", "⁵", "⁴", "³", "²", "¹", "°", "·", "−", "×", "arcsin", "arccos", "arctan", "\\*\\*", "arccot", "arccsc", "arcsec", "√", "&culture\\s*(?<cult>[\\-a-z0-9]+)" };
        public static string[] vSubstituteBy = new[] { "(", ")", "{", "}", "/", "/", "-", "(1/4)", "(1/2)", "(3/4)", "^2", "^3", "-", "PI", "(", ")", "(7/8)", "-", "(PI)", "^9", "^8", "^7", "^6", "^5", "^4", "^3", "^2", "^1", "^0", "*", "-", "*", "asin", "acos", "atan", "^", "acot", "acsc", "asec", "sqr" };
        /// <summary>
        /// A narrower culture pattern: a two-letter language, a hyphen, then either a four-letter
        /// script plus a two-letter region, a two-letter region, or a three-digit area.
        /// </summary>
        public static string[] vExtendSubstitute = new[] { "&culture\\s*(?<cult>[a-z]{2}\\-([a-z]{4}\\-[a-z]{2}|[a-z]{2}|\\d{3}))" };
        public static Base curBase = Base.Decimal;
        public static int nDec = 15;
        public static string sImg = "i";
        public static CultureInfo us = new CultureInfo("en-US");
        public static AngleModes angleMode = AngleModes.radians;
        public enum Base
        {
            Hexadecimal,
            Decimal,
            Octal,
            Binary
        }
        public enum AngleModes
        {
            radians,
            degree,
            gradian
        }
    }
}
