/*
 * Console loop that evaluates a typed expression and prints the result, then evaluates a fixed
 * expression in x, y, z and t against a variable table held on the same parser instance.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Globalization;
using System.Linq;

namespace ParseComplexTester
{
    [StandardModule()]
    sealed class Module1
    {
        [STAThread]
        public static void Main()
        {
            string s = "";
            var m = new ParseComplex();
            Complex c = null;
            do
            {
                try
                {
                    Console.WriteLine("Please, type in the expression to calculate (s to exit):");
                    // At end of input ReadLine returns null, which is replaced by the exit token
                    // "s" that the loop condition tests.
                    s = Console.ReadLine() ?? "s";
                    long T = DateTime.Now.Ticks;
                    c = m.Evaluate(s);
                    TimeSpan t = new TimeSpan(DateTime.Now.Ticks - T);
                    Console.WriteLine(c.ToStringComplex(m.decimals, m.Imaginary, m.CultureInfo));
                    Console.WriteLine("");
                    s = "y/((1-(x+1/4)^30)/(z-(1+1/t)))";
                    T = DateTime.Now.Ticks;
                    // The table lives on the parser across passes, so filling it only when it is
                    // empty keeps the same keys from being added again.
                    if (m.vars.Count == 0)
                    {
                        m.vars.Add("x", Complex.one);
                        m.vars.Add("y", new Complex(1600.0));
                        m.vars.Add("z", Complex.one);
                        m.vars.Add("t", new Complex(4.0));
                        int loopTo = m.vars.Count - 1;
                        for (int w = 0; w <= loopTo; w++)
                            Console.WriteLine(m.vars.Keys.ElementAtOrDefault(w) + " = " + m.vars.Values.ElementAtOrDefault(w).ToString());
                    }
                    // Evaluates the string, then evaluates again with the variable table; with t =
                    // 4 and z = 1, the term z-(1+1/t) is 1-1.25 = -0.25.
                    c = m.Evaluate(s);
                    Console.WriteLine(s);
                    c = m.Evaluate(m.vars);
                    t = new TimeSpan(DateTime.Now.Ticks - T);
                    Console.WriteLine(s);
                    Console.WriteLine(c.ToStringComplex(m.decimals, m.Imaginary, m.CultureInfo));
                    Console.WriteLine("------ * --- * ------");
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Console.WriteLine(ex.Message);
                    ProjectData.ClearProjectError();
                }
            }
            while (Operators.CompareString(s, "s", false) != 0);
        }
    }
}
