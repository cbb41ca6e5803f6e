/*
 * Maps numeric message codes to English error text; codes 5 and 100 to 103 have their own text,
 * and any other value gets a generic message.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ParseComplexTester
{
    public class Msg10
    {
        public static string Num(long i)
        {
            string result;
            switch (i)
            {
                case 5:
                    {
                        // The {0} is a composite-format placeholder for the offending token or
                        // symbol.
                        result = "Found an unknown or illegal token: {0}";
                        break;
                    }

                case 100:
                    {
                        result = "Expression is empty.";
                        break;
                    }

                case 101:
                    {
                        result = "Missing a matching {0}.";
                        break;
                    }

                case 103:
                    {
                        result = "n/a: not all rows have the same number of columns.";
                        break;
                    }

                case 102:
                    {
                        result = "n/a: missing an operator ";
                        break;
                    }

                // Any code not listed, including negatives, ends here, so the method never returns
                // null.
                default:
                    {
                        result = "Unknown error.";
                        break;
                    }
            }
            return result;
        }
    }
}
