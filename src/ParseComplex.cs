/*
 * Evaluates text expressions over complex numbers with a recursive-descent parser.
 * Evaluate(string) rewrites the text through ReSubstitute and splits it with the single regex
 * ReTot into the token array mc, which ends with an escape-character sentinel. It then walks that
 * array: AddSubsMultDiv handles + - * /, Pow handles ^, and Token reads numbers, variables,
 * constants, parenthesized groups, function calls (through EvalFn), factorials and bitwise
 * operators. The cursor iC, the current match m and mc are instance state shared by all these
 * methods, and Token may insert implicit operators into mc or re-tokenize the rest of it while
 * parsing. Culture, imaginary letter, decimals, angle unit and number base are kept in Global10,
 * and changing the culture, the imaginary letter or the base rebuilds the regexes through
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ParseComplexTester
{
    /// <summary>
    /// Each evaluation keeps its cursor, token array and variable table in fields, so one instance
    /// parses one expression at a time, while the settings written to Global10 are not held per
    /// instance.
    /// </summary>
    public class ParseComplex
    {
        /// <summary>
        /// Function names for the fn group of ReTot, where each name is followed by a filter
        /// against letters. Longer names stand before their prefixes (acosh, acos, cos). A name
        /// added here also needs a case in EvalFn, since EvalFn returns null for names it has no
        /// case for.
        /// </summary>
        public readonly string sImFn = "logtwo|logten|acosh|acoth|acsch|asech|asinh|atanh|floor|round|norm|conj|coth|csch|sech|acos|acot|acsc|asec|asin|atan|cosh|sign|sinh|sqrt|tanh|abs|cos|cot|csc|exp|log|sec|sin|sqr|tan|ln|re|im"; // ¡¡¡ The order IS important !!!
        /// <summary>
        /// Regex text of one number for the current culture and base; Initialize builds it and
        /// embeds it in ReTot.
        /// </summary>
        private string sNum;
        private Regex ReNum;
        /// <summary>
        /// Tokenizer: one alternation whose named groups (mode, num/op, fn, lop, cnt, vars, end,
        /// any) tell Token what kind each match is; text that no group matches, such as whitespace,
        /// produces no token.
        /// </summary>
        private Regex ReTot;
        /// <summary>
        /// Case-insensitive regex for the text that Substitute rewrites before tokenizing.
        /// </summary>
        private Regex ReSubstitute;
        /// <summary>
        /// Current token; Advance and InsertOptor keep it equal to mc[iC].
        /// </summary>
        private Match m;
        /// <summary>
        /// Tokens of the expression being parsed, ending with the sentinel; InsertOptor and
        /// ChangePattern change it in place from iC on.
        /// </summary>
        private Match[] mc;
        private MatchCollection mc1;
        /// <summary>
        /// Index of m in mc; Evaluate resets it to 0 and only Advance moves it forward.
        /// </summary>
        private int iC;
        /// <summary>
        /// Counts of '(' and ')' consumed by Token during one evaluation.
        /// </summary>
        private int LP;
        private int RP;
        /// <summary>
        /// Variable table that Evaluate(string) passes on; a name missing from it makes Token fail
        /// with the lookup's message and the error position.
        /// </summary>
        public Dictionary<string, Complex> vars = new Dictionary<string, Complex>();
        /// <summary>
        /// Table of the evaluation in progress, set by Evaluate(Dictionary) and read by Token.
        /// </summary>
        private Dictionary<string, Complex> curVars;
        private string _signoDecimal;

        /// <summary>
        /// Degrees times this give radians: 90 * pi/180 = pi/2.
        /// </summary>
        public const double degree2Radians = Math.PI / 180d;
        /// <summary>
        /// Gradians times this give radians: 100 * pi/200 = pi/2.
        /// </summary>
        public const double centesimal2Rad = Math.PI / 200d;

        /// <summary>
        /// Assigning through the property setter also runs Initialize, so the regexes exist before
        /// the first Evaluate.
        /// </summary>
        public ParseComplex()
        {
            CultureInfo = new CultureInfo("en-US");
        }

        /// <summary>
        /// The given culture's decimal and group separators shape the number pattern and
        /// double.TryParse.
        /// </summary>
        public ParseComplex(CultureInfo cultInfo)
        {
            CultureInfo = cultInfo;
            Initialize();
        }

        /// <summary>
        /// Stored in Global10 rather than in the instance; setting it rebuilds every regex, because
        /// the separators are written into their patterns.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get => Global10.us;
            set
            {
                Global10.us = value;

                Initialize();
            }
        }

        /// <summary>
        /// Letter read as the imaginary unit; only "i" or "j" are kept and any other value becomes
        /// "i". Token compares variable tokens with it and also uses it to decide on implicit
        /// multiplication.
        /// </summary>
        public string Imaginary
        {

            get => Global10.sImg;
            set
            {
                if (value != "i" & value != "j")
                    value = "i";
                Global10.sImg = value;

                Initialize();
            }
        }

        /// <summary>
        /// Stored in Global10; values outside 0..15 become 15, so both 20 and -1 store 15.
        /// '&amp;dec' tokens in an expression set it too.
        /// </summary>
        public int decimals
        {
            get => Global10.nDec;
            set
            {
                if (value > 15 | value < 0)
                    value = 15;
                Global10.nDec = value;
            }
        }

        /// <summary>
        /// Rebuilds sNum, ReNum, ReTot and ReSubstitute from the current culture, base and Global10
        /// tables. The regexes do not read those settings later, so this must run again whenever
        /// any of them changes.
        /// </summary>
        private void Initialize()
        {
            _signoDecimal = CultureInfo.NumberFormat.NumberDecimalSeparator;
            string sep1 = CultureInfo.NumberFormat.NumberGroupSeparator;
            // With a no-break space (code 160) as group separator, a plain space is accepted as
            // well; any other separator is escaped with a backslash, so en-US ',' becomes an
            // escaped comma.
            if (Strings.AscW(sep1) == 160) // ¡¡ Espacio de no separación !!
                sep1 = @"( |" + sep1 + ")";
            else
                sep1 = @"\" + sep1;
            // Set up the regular expressions (Number or Function or Operator)
            if (Global10.curBase != Global10.Base.Hexadecimal)
                sNum = @"(?<num>((\d{1,3}((" + sep1 + @"\d{3})*(?!\d))(\" + _signoDecimal + @"[0-9]+)?)|[\d]{1}[\" + _signoDecimal + @"\d]*)([eE](\s*)[-+]?[0-9]+)?)";
            else
                sNum = @"(?i)(?<num>\d[.0-9a-fA-F]*(?!nd))(?-i)";
            // In decimal mode a number is either digits grouped by threes with an optional
            // fraction ("1,234.5", "12.5"), or, when that fails, a digit followed by any digits
            // and separators ("1234.5"), with an optional exponent such as "e-3". In hex mode it
            // is a decimal digit followed by hex digits and dots, so "ff" is a variable and "0ff"
            // a number; the (?!nd) lookahead makes "5and3" give 5, and, 3.
            ReNum = new Regex(sNum);
            // Appended to names: a function, operator word or constant counts only when no letter
            // or underscore follows it, so "sine" and "pix" fall through to the vars group.
            string sFilter = "(?![a-zA-Z_]+)";

            // Mode switches start with '&': &dec followed by 1 or 2 digits sets the decimal count;
            // &rad, &deg and &grad set the angle unit; &h, &o, &b and &d set the number base; &i
            // and &j set the imaginary letter.
            string sMode = @"(?i)(?<mode>(&dec\s*(?<dec>\d{1,2})|&(rad|deg|grad|[hobdij])))(?-i)";
            // A number or one of - + * / ^ inside the numop group, or a bare parenthesis with no
            // named group; Token recognizes parentheses by their value.
            string sNumOp = @"(?i)(?<numop>" + sNum + @"|(?<op>[-+*/\^]))(?-i)|\(|\)";
            string sFunction = @"(?i)(?<fn>" + sImFn + ")" + sFilter + "(?-i)";
            // '<<' and '>>' shift, '%' and "mod" take the remainder, '!' is the postfix factorial,
            // and the words are bitwise operations.
            string sLogOp = @"(?i)(?<lop>\<\<|\>\>|nand|mod|and|nor|xor|not|or|%|!)" + sFilter + @"(?-i)";
            // "e" must be lower case while "pi" may be any case; numbers are tried earlier, so the
            // e in "2e3" stays part of the exponent.
            var sCnt = @"(?<cnt>e|(?i)pi)" + sFilter;
            // Alternatives are tried in the order joined below, so at one position a mode beats a
            // number, a function name beats an operator word, and constants and operator words
            // beat variable names: "sin" is fn, "pi" is cnt, "and" is lop.
            var sVars =  @"(?<vars>[_a-zA-Z]\w*)+";
            // Catch-all for text no earlier group takes, such as "#"; Token reports it as error 5
            // at that position. Commas and periods form their own runs and do not merge with the
            // text around them.
            var sAny =  @"(?<any>[^\s←\,\.\e])+|(?<any>\,|\.)+";
            // Matches the escape character that Evaluate(string) appends, which becomes the
            // sentinel token.
            var sEnd =  @"(?<end>\e)+";
            // Total Regular expression
            // Parse (Match) all the string to evaluate: (Mode or Cnt or Num or Function or Operator or Any)
            ReTot = new Regex(Strings.Join(new[] { sMode, sNumOp, sFunction, sLogOp, sCnt, sVars, sEnd, sAny }, "|"));
            // Regular expression for Substitute
            ReSubstitute = new Regex(Strings.Join(Global10.vExtendSubstitute, "|") + "|(" + Strings.Join(Global10.vSubstitute, "|") + sFilter + ")", RegexOptions.IgnoreCase);
        }

        /// <summary> 
        /// Recursive Descent Parser (top - down Parser)
        /// Parser que evalúa una expresión matemática ("sencilla")
        /// </summary>
        /// <returns>El valor de la expresión matemática</returns>
        public Complex Evaluate(Dictionary<string,Complex> vars)
        {
            // Parses mc again from its first token with the given variable table; mc must already
            // hold tokens from Evaluate(string), and without them mc[0] throws.
            try
            {
                iC = 0;
                LP = 0;
                RP = 0;
                curVars = vars;
                m = mc[0];
                // Parsing starts at the lowest precedence level, and each level calls the next
                // higher one.
                Complex sum = AddSubsMultDiv();
                if (LP != RP)
                    throw new Exception(string.Format(Msg10.Num(101L), "'('"));
                // After a complete parse iC stands on the sentinel, the last element, so iC + 1
                // equals the count. A smaller index means tokens were left over, as in "2 3" or
                // "2)", and error 102 marks where.
                if (iC + 1 < mc.Count() )
                    throw new Exception( Msg10.Num( 102L ) + " " + errorAt( iC ) );
                return sum;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites, tokenizes and parses the text using the public vars table; an empty string
        /// gives error 100.
        /// </summary>
        public Complex Evaluate(string expression)
        {
            try
            {
                if (expression.Length == 0)
                    throw new Exception(Msg10.Num(100L));

                // Each ReSubstitute match is replaced by its vSubstituteBy entry before
                // tokenizing, so ReTot only sees the replaced forms.
                expression = ReSubstitute.Replace(expression, Substitute);
                // The appended escape character becomes a last token that matches no operator, so
                // the operator loops stop on it instead of reading past the array.
                mc1 = ReTot.Matches(expression + "\x1b");
                // Copying into a plain array lets InsertOptor() and ChangePattern() resize it and
                // insert tokens. mc1 keeps the original matches.
                mc = new Match[mc1.Count];
                mc1.CopyTo(mc, 0);
                return Evaluate(vars);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
                
        /// <summary>
        /// Replacement callback for ReSubstitute.Replace: finds the matched text in vSubstitute and
        /// returns the entry at the same index of vSubstituteBy.
        /// </summary>
        private string Substitute(Match ms)
        {
            int iU;
            try
            {
                // The first lookup is exact and case-sensitive.
                iU = Array.IndexOf(Global10.vSubstitute, ms.Value);
                if (iU == -1)
                {
                    string sU = ms.Value.ToLower();
                    if (Strings.Len(ms.Value) == 1)
                        // Here for '*' and '|', '(', ')', '[', ']' and other regular expression functions
                        iU = Array.IndexOf(Global10.vSubstitute, @"\" + ms.Value);
                    else if (ms.Value == "**")
                        iU = Array.IndexOf(Global10.vSubstitute, @"\*\*");
                    else if (ms.Groups["cult"].Success)
                    {
                        // A match with a cult group names a culture. Switching to it rebuilds the
                        // regexes, and the text is removed from the expression.
                        CultureInfo = new CultureInfo(ms.Groups["cult"].Value);
                        return "";
                    }
                    // ReSubstitute matches ignoring case, so "ARCSIN" or "Π" is found lower-cased.
                    if (iU == -1)
                        iU = Array.IndexOf(Global10.vSubstitute, sU);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The lookups above find every table entry written in lower case or without case;
            // only another case of an upper-case entry, such as "п" for "П", leaves iU at -1.
            return Global10.vSubstituteBy[iU];
        }

        /// <summary>
        /// Parser para Adición, Substracción, Multiplicación y División.<br></br>
        /// Obtiene primero la expresión y la de sus derechas (Operador prioritario, Multiplicar y dividir), luego lo opera con la anterior
        /// </summary>
        /// <remarks></remarks>
        private Complex AddSubsMultDiv()
        {
            Complex sum = default;

            try
            {
                // A term is a chain of Pow results multiplied and divided from left to right, and
                // terms are then added or subtracted. So 1+2*3-4 gives 1, then 1+6 = 7, then 7-4 =
                // 3, and 8/2/2 gives 2.
                Complex item = Pow();
                char opTor, oPr1;
                while (Strings.InStr("*/", m.Value, CompareMethod.Binary) != 0)
                {
                    oPr1 = Conversions.ToChar(m.Value);
                    Advance();
                    if (Conversions.ToString(oPr1) == "*")
                        item *= Pow();
                    else
                        item /= Pow();
                }

                sum = item;
                // Each + or - starts a new term, which collects its own * and / before it is added
                // or subtracted.
                while (Strings.InStr("-+", m.Value, CompareMethod.Binary) != 0)
                {
                    opTor = Conversions.ToChar(m.Value);
                    Advance();
                    item = Pow();
                    while (Strings.InStr("*/", m.Value, CompareMethod.Binary) != 0)
                    {
                        oPr1 = Conversions.ToChar(m.Value);
                        Advance();
                        if (Conversions.ToString(oPr1) == "*")
                            item *= Pow();
                        else
                            item /= Pow();
                    }

                    if (Conversions.ToString(opTor) == "+")
                        sum += item;
                    else if (Conversions.ToString(opTor) == "-")
                        sum -= item;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sum;
        }

        /// <summary>
        /// Parser para el operador prioritario 'Potencia' (^).<br></br>
        /// Obtiene primero la expresión de sus derechas (tokens, operadores o números) y la de sus izquierdas.
        /// Usa la función 'Token' y 'EvalFn'
        /// </summary>
        /// <remarks></remarks>
        private Complex Pow()
        {
            Complex item;
            // Token sets s from leading '-' and '+' tokens. It is applied only after the power
            // loop, so -2^2 is -(2^2) = -4.
            int s = 1;
            try
            {
                item = Token(ref s);
                // Powers are taken left to right: 2^3^2 is (2^3)^2 = 64.
                while (Strings.InStr("^", m.Value, CompareMethod.Binary) != 0)
                {
                    Advance();
                    int sgn = 1;
                    var item1 = Token(ref sgn);
                    // A sign before the exponent belongs to the exponent: in 2^-1 Token returns 1
                    // with sgn -1, and opChgSgn is called on it before the power is taken.
                    if (sgn == -1)
                        item1.opChgSgn();
                    item = item ^ item1;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (s == -1)
                return -item;
            else
                return item;
        }

        /// <summary>
        /// Insert Operators
        /// </summary>
        /// <param name="sOptor"></param>
        /// <remarks></remarks>
        private void InsertOptor(string sOptor)
        {
            // Grows mc by one, shifts the tokens from iC on one place to the right, puts the new
            // operator at iC and makes it the current token. For "2x", tokens [2][x][sentinel]
            // with iC on x become [2][*][x][sentinel], and m is '*'.
            Array.Resize( ref mc, mc.Length + 1 );
            int iE = mc.Count() - 1;

            for (int i = iE, loopTo = iC; i >= loopTo; i -= 1)
                // Move to Dx to insert operator in iC
                mc[i] = mc[i - 1];
            // Matching the operator text gives a Match whose Value is the operator, which is all
            // the parse loops compare; its num, vars and fn groups do not succeed.
            m = Regex.Match(sOptor, @"(?<op>[*\^])");
            mc[iC] = m;
        }

        /// <summary>
        /// Advance to next iC
        /// </summary>
        /// <remarks></remarks>
        private void Advance()
        {
            // There is no bounds check; the operator loops stop on the sentinel at the end of mc,
            // and a complete parse ends with m on it.
            iC++;
            m = mc[iC];
        }

        /// <summary> **********************
        /// Token Parser (Numbers, Functions and Complex)
        /// Parser to obtain the next Token (Number, Identifier (variable), Function or parenthesized phrase)
        /// </summary>
        /// <param name="sign"></param>
        /// <returns></returns>
        private Complex Token(ref int sign)
        {
            decimal numTmp = default;
            double mNum = default;
            // When Token is called on the sentinel, as after a trailing operator, no branch
            // replaces this start value and it is returned.
            Complex cjoA = Complex.zero;
            string fn;
            // Set after a variable or constant, it skips the function and logical-operator step.
            // That step also runs after a number or a parenthesized group, which is how "5!" and
            // "(6) and 3" are evaluated.
            bool isOperand = false;
            try
            {
                // Mode tokens before an operand change global settings and are consumed. A base
                // change re-tokenizes the rest of mc through ChangePattern before Advance moves
                // past the mode token.
                while (m.Groups["mode"].Success)
                {
                    if (m.Groups["dec"].Success)
                        decimals = int.Parse(m.Groups["dec"].Value);
                    else
                    {
                        fn = Strings.LCase(m.Value);
                        switch (fn ?? "")
                        {
                            case "&rad":
                                {
                                    Global10.angleMode = Global10.AngleModes.radians;
                                    break;
                                }

                            case "&deg":
                                {
                                    Global10.angleMode = Global10.AngleModes.degree;
                                    break;
                                }

                            case "&grad":
                                {
                                    Global10.angleMode = Global10.AngleModes.gradian;
                                    break;
                                }

                            case "&h":
                                {
                                    Global10.curBase = Global10.Base.Hexadecimal;
                                    ChangePattern();
                                    break;
                                }

                            case "&d":
                                {
                                    Global10.curBase = Global10.Base.Decimal;
                                    ChangePattern();
                                    break;
                                }

                            case "&o":
                                {
                                    Global10.curBase = Global10.Base.Octal;
                                    ChangePattern();
                                    break;
                                }

                            case "&b":
                                {
                                    Global10.curBase = Global10.Base.Binary;
                                    ChangePattern();
                                    break;
                                }

                            case "&i":
                                {
                                    Global10.sImg = "i";
                                    break;
                                }

                            case "&j":
                                {
                                    Global10.sImg = "j";
                                    break;
                                }
                        }
                    }
                    Advance();
                }

                // A parenthesized group is parsed from the lowest level and must end with ')'.
                if (m.Value == "(")
                {
                    Advance();
                    LP += 1;
                    cjoA = AddSubsMultDiv();
                    if (m.Value != ")")
                        throw new Exception(string.Format(Msg10.Num(101L), "')'"));
                    RP += 1;
                    Advance();
                    // Implicit operator after ')': a following number makes a power, so "(1+i)2"
                    // is (1+i)^2. The imaginary letter, '(' or a function name make a product, so
                    // "(2)(3)" is (2)*(3).
                    if (m.Groups["num"].Success || Strings.InStr(Imaginary + "(", m.Value) != 0 || m.Groups["fn"].Success)
                    {
                        if (m.Groups["num"].Success)
                            InsertOptor("^");
                        else
                            InsertOptor("*");
                    }
                }
                else if (m.Groups["num"].Success)
                {
                    // Decimal tokens go through double.TryParse with the culture, which accepts
                    // its group separators and exponents, so "1,234.5" in en-US is 1234.5; other
                    // bases use TryParseHexDecOctBinBaseNum.
                    if (Global10.curBase == Global10.Base.Decimal)
                    {
                        if (!double.TryParse(m.Value, NumberStyles.Any, CultureInfo, out mNum))
                            throw new Exception(string.Format(Msg10.Num(5L), errorAt(iC)));
                        cjoA = new Complex( mNum);
                    }
                    else
                    {
                        if (TryParseHexDecOctBinBaseNum(m.Value, ref numTmp) == false)
                            throw new Exception(string.Format(Msg10.Num(5L), errorAt(iC)));
                        cjoA = new Complex(new Rational( Convert.ToDouble( numTmp )), new Rational(0d));
                    }

                    Advance();
                    // Implicit multiplication after a number: "2x", "3i", "2(4)" and "2sin(x)"
                    // become 2*x, 3*i, 2*(4) and 2*sin(x).
                    if ( m.Groups["vars"].Success || Strings.InStr( Imaginary + "(", m.Value ) != 0 || m.Groups["fn"].Success )
                        InsertOptor( "*" );
                }
                else
                {
                    if (m.Groups["vars"].Success)
                    {
                        // The imaginary letter is read as i even when the variable table has an
                        // entry of that name.
                        if (m.Value == Imaginary)
                            cjoA = Complex.i;
                        else
                        {
                            try
                            {
                                // A name missing from curVars makes the indexer throw; its message
                                // is kept and the position is appended.
                                cjoA = new Complex(curVars[m.Value]);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(ex.Message + "\r\n" + errorAt(iC));
                            }
                        }

                        Advance();
                        isOperand = true;
                    }
                    else if (m.Groups["cnt"].Success)
                    {
                        if (m.Value == "e")
                            cjoA = new Complex(Math.E);
                        else if (Strings.LCase(m.Value) == "pi")
                            cjoA = new Complex(Math.PI);
                        Advance();
                        isOperand = true;
                    }
                    else if (Strings.InStr("-+", m.Value, CompareMethod.Binary) != 0)
                    {
                        // A run of signs folds into sign, with each '-' flipping it, so "--3" and
                        // "-+-3" both give 3. The sign goes back through the ref parameter, and
                        // the caller applies it.
                        while (Strings.InStr("-+", m.Value, CompareMethod.Binary) != 0)
                        {
                            if (m.Value == "-")
                                sign = -sign;
                            Advance();
                        }

                        int s1 = 1;
                        cjoA = Token(ref s1);
                    }
                    else if (m.Groups["any"].Success)
                    {
                        // Text caught only by the any group cannot start an operand and is
                        // reported as error 5 with its position.
                        var errMsg = string.Format(Msg10.Num(5L), errorAt(iC));
                        throw new Exception(errMsg);
                    }
                }

                if (!isOperand)
                {
                    // A function takes one Token as its argument, not a whole expression: "sin
                    // x^2" is (sin x)^2 and "sin 2x" is sin(2)*x, while "sin(x^2)" puts the power
                    // inside.
                    if (m.Groups["fn"].Success)
                    {
                        var mFn = m;
                        Advance();
                        int sgn = 1;
                        cjoA = Token(ref sgn);
                        // EvalFn gets the name as written and lower-cases it itself.
                        cjoA = new Complex(EvalFn(mFn.Value, cjoA));
                    }
                    else if (m.Groups["lop"].Success)
                        if (m.Value == "!")
                        {
                            if (cjoA is null || !cjoA.IsReal)
                                throw new Exception(string.Format(Msg10.Num(5L), errorAt(iC)));

                            mNum = cjoA.ToDouble();
                            if (mNum != Math.Floor(mNum) || mNum < 0d)
                                throw new Exception(string.Format(Msg10.Num(5L), errorAt(iC)));
                            // Postfix factorial, for non-negative integer reals only. For 5: mNum
                            // starts at 5 and is multiplied by 4, 3 and 2, giving 120. 0! is 1,
                            // and 1 skips the loop and stays as it is.
                            if (mNum == 0d)
                                mNum = 1d;
                            int iEnd = (int)Math.Round(mNum - 1d);
                            for (int L1 = iEnd, loopTo1 = 2; L1 >= loopTo1; L1 += -1)
                                mNum *= L1;
                            cjoA = new Complex(mNum);
                            Advance();
                        }
                        else
                        {
                            // The operand already read is the left side and one more Token is the
                            // right side, so these operators bind tighter than ^, * and +. "1+2
                            // and 3" is 1+(2 and 3) = 3, and "6 and 1+2" is (6 and 1)+2 = 2. "not"
                            // is unary and ignores any left side.
                            string op = Strings.LCase(m.Value);
                            Advance();
                            double num1 = default;
                            if (op != "not")
                            {
                                // Both sides must be real, and only their real parts are used.
                                if (!cjoA.IsReal)
                                    throw new ArgumentOutOfRangeException();
                                num1 = cjoA.pRe.ToDouble;
                            }

                            int sgn = 1;
                            var cjoB1 = Token(ref sgn);
                            if (!cjoB1.IsReal)
                                throw new ArgumentOutOfRangeException();
                            var num2 = cjoB1.pRe.ToDouble;
                            // Operands are rounded to whole numbers, with halves to even as
                            // Math.Round does by default, then converted to long. So 6 and 3 = 2,
                            // 2.5 or 1 = 3 (2.5 rounds to 2), 1 << 4 = 16, and not 5 = -6 in two's
                            // complement.
                            switch (op ?? "")
                            {
                                case "not":
                                    {
                                        cjoA = new Complex(~Convert.ToInt64(Math.Round(num2)));
                                        break;
                                    }

                                case "and":
                                    {
                                        cjoA = new Complex(Convert.ToInt64(Math.Round(num1)) & Convert.ToInt64(Math.Round(num2)));
                                        break;
                                    }

                                case "nand":
                                    {
                                        cjoA = new Complex(~(Convert.ToInt64(Math.Round(num1)) & Convert.ToInt64(Math.Round(num2))));
                                        break;
                                    }

                                case "or":
                                    {
                                        cjoA = new Complex(Convert.ToInt64(Math.Round(num1)) | Convert.ToInt64(Math.Round(num2)));
                                        break;
                                    }

                                case "nor":
                                    {
                                        cjoA = new Complex(~(Convert.ToInt64(Math.Round(num1)) | Convert.ToInt64(Math.Round(num2))));
                                        break;
                                    }

                                case "xor":
                                    {
                                        cjoA = new Complex(Convert.ToInt64(Math.Round(num1)) ^ Convert.ToInt64(Math.Round(num2)));
                                        break;
                                    }

                                case "<<":
                                    {
                                        cjoA = new Complex(Convert.ToInt64(Math.Round(num1)) << (int)Math.Round(num2));
                                        break;
                                    }

                                case ">>":
                                    {
                                        cjoA = new Complex(Convert.ToInt64(Math.Round(num1)) >> (int)Math.Round(num2));
                                        break;
                                    }

                                // The remainder is taken on doubles without rounding, with the
                                // sign of the left side: 7.5 mod 2 = 1.5.
                                case "%":
                                case "mod":
                                    {
                                        cjoA = new Complex(num1 % num2);
                                        break;
                                    }
                            }
                        }

                    // A null operand is an error unless the parse has reached the sentinel.
                    if (cjoA is null && m.Value != Convert.ToString('\x1b'))
                    {
                        var errMsg = string.Format(Msg10.Num(5L), errorAt(iC));
                        throw new Exception(errMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Mode tokens right after an operand are consumed too, so "&deg" at the end of an
            // expression still takes effect.
            while (m.Groups["mode"].Success)
            {
                // The decimals setter limits the value as it does for the mode loop above.
                if (m.Groups["dec"].Success)
                    decimals = int.Parse(m.Groups["dec"].Value);
                else
                {
                    fn = Strings.LCase(m.Value);
                    switch (fn ?? "")
                    {
                        case "&rad":
                            {
                                Global10.angleMode = Global10.AngleModes.radians;
                                break;
                            }

                        case "&deg":
                            {
                                Global10.angleMode = Global10.AngleModes.degree;
                                break;
                            }

                        case "&grad":
                            {
                                Global10.angleMode = Global10.AngleModes.gradian;
                                break;
                            }

                        case "&h":
                            {
                                Global10.curBase = Global10.Base.Hexadecimal;
                                ChangePattern();
                                break;
                            }

                        case "&d":
                            {
                                Global10.curBase = Global10.Base.Decimal;
                                ChangePattern();
                                break;
                            }

                        case "&o":
                            {
                                Global10.curBase = Global10.Base.Octal;
                                ChangePattern();
                                break;
                            }

                        case "&b":
                            {
                                Global10.curBase = Global10.Base.Binary;
                                ChangePattern();
                                break;
                            }

                        case "&i":
                            {
                                Global10.sImg = "i";
                                break;
                            }

                        case "&j":
                            {
                                Global10.sImg = "j";
                                break;
                            }
                    }
                }

                Advance();
            }

            return cjoA;
        }

        /// <summary>
        /// Runs after Global10.curBase changes. It rebuilds the regexes for the new base, joins the
        /// texts of the tokens from iC (the mode token itself) to the end, tokenizes that text
        /// again and puts the new tokens in place of the old ones. Tokens before iC stay as they
        /// are, and spaces between the joined tokens are not restored. For "&amp;h 1a" the rest
        /// becomes [&amp;h][1a][sentinel], so Advance lands on the hex number 1a.
        /// </summary>
        private void ChangePattern()
        {
            try
            {
                Initialize();
                var s1 = "";
                for (int i = iC, loopTo = mc.Count() - 1; i <= loopTo; i++)
                    s1 += mc[i].Value;
                if (Strings.Len(s1) != 0)
                {
                    mc1 = Regex.Matches(s1, ReTot.ToString());
                    // mc is cut or grown to iC plus the new count, and it still ends with the
                    // sentinel, since the old sentinel text is tokenized again.
                    Array.Resize(ref mc, iC + mc1.Count);
                    mc1.CopyTo(mc, iC);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the input from mc and puts brackets around token iErr. The last match, which
        /// is the sentinel, is left out. mc holds the tokens as parsed, inserted operators
        /// included, so the brackets stand on the token that failed.
        /// </summary>
        private string errorAt(int iErr)
        {
            // Example: tokens [2][+][#][sentinel] with iErr 2 give "2+ [ # ] ". Tokens are joined
            // without their original spaces, and an index past the array stops the text where the
            // exception is caught.
            var errAt = "";
            try
            {
                int i;
                var loopTo = iErr - 1;
                for (i = 0; i <= loopTo; i++)
                    errAt += mc[i].ToString();
                errAt += " [ " + mc[i] + " ] ";
                var loopTo1 = mc.Count() - 2;
                for (i = i + 1; i <= loopTo1; i++)
                    errAt += mc[i].ToString();
            }
            catch (Exception)
            {
               
            }

            return errAt;
        }

        /// <summary>
        /// Applies a named function to one complex argument. It reads Global10.angleMode but no
        /// instance state. Every exception inside becomes a plain Exception carrying the same
        /// message.
        /// </summary>
        public static Complex EvalFn(string fn, Complex cjoA)
        {
            Complex result = null;
            try
            {
                fn = Strings.LCase(fn);
                bool unDefined = false;
                // Degree and gradian modes are the unit of angles only: the argument of sin, cos,
                // tan, cot, sec and csc is scaled to radians (in degree mode 180 becomes pi), and
                // the result of asin, acos, atan, acot, acsc and asec is given in that unit.
                bool isTrig = Regex.IsMatch(fn, "^(sin|cos|tan|cot|sec|csc)$");
                bool isArcTrig = Regex.IsMatch(fn, "^a(sin|cos|tan|cot|sec|csc)$");
                // In degree mode sin(90) becomes sin(90 * pi/180) = sin(pi/2) = 1; in gradian mode
                // sin(100) gives the same.
                if (isTrig && Global10.angleMode == Global10.AngleModes.degree)
                    cjoA *= new Complex(degree2Radians);
                else if (isTrig && Global10.angleMode == Global10.AngleModes.gradian)
                    cjoA *= new Complex(centesimal2Rad);
                // Dispatch uses the name length first, then the name. A name with no case here
                // returns null; "arg" and "mod" have cases but are not in sImFn.
                switch (Strings.Len(fn))
                {
                    case 3:
                        {
                            switch (fn ?? "")
                            {
                                case "abs":
                                    {
                                        result = cjoA.opAbs();
                                        break;
                                    }

                                case "cos":
                                    {
                                        result = Complex.opCos(cjoA);
                                        break;
                                    }

                                case "cot":
                                    {
                                        result = Complex.opCot(cjoA);
                                        break;
                                    }

                                case "csc":
                                    {
                                        result = Complex.opCsc(cjoA);
                                        break;
                                    }

                                case "sec":
                                    {
                                        result = Complex.opSec(cjoA);
                                        break;
                                    }

                                case "sin":
                                    {
                                        result = Complex.opSin(cjoA);
                                        break;
                                    }

                                // "sqr" and "sqrt" both raise the argument to the power one half.
                                case "sqr":
                                    {
                                        result = cjoA^ Complex.oneHalf; 
                                        break;
                                    }

                                case "tan":
                                    {
                                        result = Complex.optan(cjoA);
                                        break;
                                    }

                                case "exp":
                                    {
                                        result = Complex.opExp(cjoA);
                                        break;
                                    }

                                // "log" is the natural logarithm, like "ln"; base 2 and base 10
                                // are "logtwo" and "logten".
                                case "log":
                                    {
                                        result = Complex.opLn(cjoA);
                                        break;
                                    }

                                case "arg":
                                    {
                                        result = Complex.opArg(cjoA);
                                        break;
                                    }
                                case "mod":
                                    {
                                        result = new Complex(cjoA.opModulo(), 0d);
                                        break;
                                    }
                            }

                            break;
                        }

                    case 4:
                        {
                            switch (fn ?? "")
                            {
                                case "acos":
                                    {
                                        result = Complex.opACos(cjoA);
                                        break;
                                    }

                                // acot and acsc are computed as atan(1/z) and asin(1/z).
                                case "acot":
                                    {
                                        result = Complex.opAtan(Complex.one / cjoA);
                                        break;
                                    }

                                case "acsc":
                                    {
                                        result = Complex.opASin(Complex.one / cjoA);
                                        break;
                                    }

                                case "asec":
                                    {
                                        result = Complex.opASec(cjoA);
                                        break;
                                    }

                                case "asin":
                                    {
                                        result = Complex.opASin(cjoA);
                                        break;
                                    }

                                case "atan":
                                    {
                                        result = Complex.opAtan(cjoA);
                                        break;
                                    }

                                case "cosh":
                                    {
                                        result = Complex.opCosH(cjoA);
                                        break;
                                    }

                                // sign, floor and round use the real part; a nonzero imaginary
                                // part marks the result undefined, which is thrown after the
                                // dispatch.
                                case "sign":
                                    {
                                        result = new Complex(Math.Sign(cjoA.pRe.ToDouble));
                                        if (!cjoA.pIm.IsZero())
                                            unDefined = true;
                                        break;
                                    }

                                case "sinh":
                                    {
                                        result = Complex.opSinH(cjoA);
                                        break;
                                    }

                                case "sqrt":
                                    {
                                        result = cjoA ^ Complex.oneHalf; 
                                        break;
                                    }

                                case "tanh":
                                    {
                                        result = Complex.optanh(cjoA);
                                        break;
                                    }

                                case "conj":
                                    {
                                        result = Complex.opConjugate(cjoA);
                                        break;
                                    }

                                case "norm":
                                    {
                                        result = new Complex(cjoA.opNorm(), 0d);
                                        break;
                                    }

                                case "coth":
                                    {
                                        result = Complex.opCotH(cjoA);
                                        break;
                                    }

                                case "csch":
                                    {
                                        result = Complex.opCscH(cjoA);
                                        break;
                                    }

                                case "sech":
                                    {
                                        result = Complex.opSecH(cjoA);
                                        break;
                                    }
                            }

                            break;
                        }

                    case 5:
                        {
                            switch (fn ?? "")
                            {
                                case "acosh":
                                    {
                                        result = Complex.opACosH(cjoA);
                                        break;
                                    }

                                case "acoth":
                                    {
                                        result = Complex.opACotH(cjoA);
                                        break;
                                    }

                                case "acsch":
                                    {
                                        result = Complex.opACscH(cjoA);
                                        break;
                                    }

                                case "asech":
                                    {
                                        result = Complex.opASecH(cjoA);
                                        break;
                                    }

                                case "asinh":
                                    {
                                        result = Complex.opASinH(cjoA);
                                        break;
                                    }

                                case "atanh":
                                    {
                                        result = Complex.opAtanH(cjoA);
                                        break;
                                    }

                                case "floor":
                                    {
                                        result = new Complex(Math.Floor(cjoA.pRe.ToDouble));
                                        if (!cjoA.pIm.IsZero())
                                            unDefined = true;
                                        break;
                                    }

                                case "round":
                                    {
                                        // Math.Round sends halves to the even neighbour:
                                        // round(2.5) = 2, round(3.5) = 4.
                                        result = new Complex(Math.Round(cjoA.pRe.ToDouble));
                                        if (!cjoA.pIm.IsZero())
                                            unDefined = true;
                                        break;
                                    }
                            }

                            break;
                        }

                    case 2:
                        {
                            switch (fn ?? "")
                            {
                                case "ln":
                                    {
                                        result = Complex.opLn(cjoA);
                                        break;
                                    }

                                case "im":
                                    {
                                        // im keeps the imaginary part on the imaginary axis, so
                                        // im(3+4i) is 4i, not 4; re(3+4i) is 3.
                                        result = new Complex(new Rational(0d), cjoA.pIm);
                                        break;
                                    }

                                case "re":
                                    {
                                        result = new Complex(cjoA.pRe, new Rational(0d));
                                        break;
                                    }
                            }

                            break;
                        }

                    case 6:
                        {
                            switch (fn ?? "")
                            {
                                case "logtwo":
                                    {
                                        // logtwo(8) = ln 8 / ln 2 = 3.
                                        result = Complex.opLn(cjoA) / Math.Log(2d);
                                        break;
                                    }

                                case "logten":
                                    {
                                        result = Complex.opLn(cjoA) / Math.Log(10d);
                                        break;
                                    }
                            }

                            break;
                        }
                }

                // In degree mode asin(1) is pi/2 * 180/pi = 90.
                if (isArcTrig && Global10.angleMode == Global10.AngleModes.degree)
                    result *= new Complex(1d / degree2Radians);
                else if (isArcTrig && Global10.angleMode == Global10.AngleModes.gradian)
                    result *= new Complex(1d / centesimal2Rad);
                if (unDefined)
                    throw new ArgumentOutOfRangeException(); // "Undefined"
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return result;
        }


        /// <summary>
        /// Converts a number token in the current base by hand. Digits before the separator
        /// accumulate as steg = steg * Base + digit, and digits after it add digit / Base^position.
        /// It returns false for a character outside the base or for a second '.'.
        /// </summary>
        private bool TryParseHexDecOctBinBaseNum(string str, ref decimal result)
        {
            long i;
            long steg = 0L;
            double cal = 0d;
            string sPattern = "";
            long Base = 10L;
            bool Resultado = false;
            string dp = CultureInfo.NumberFormat.NumberDecimalSeparator;
            try
            {
                switch (Global10.curBase)
                {
                    case Global10.Base.Hexadecimal:
                        sPattern = "[^.0-9abcdef]";
                        Base = 16L;
                        break;
                    case Global10.Base.Decimal:
                        sPattern = "[^.0-9]";
                        Base = 10L;
                        break;
                    case Global10.Base.Octal:
                        sPattern = "[^.0-7]";
                        Base = 8L;
                        break;
                    case Global10.Base.Binary:
                        sPattern = "[^.01]";
                        Base = 2L;
                        break;
                }

                // A leading '&' and its letter, as in "&h1f", are cut off; Mid is 1-based, so
                // starting at 3 skips two characters.
                str = Operators.CompareString(str[0].ToString(), "&", false) == 0 ? Strings.Mid(str, 3) : str;
                var regex = new Regex( "(?i)" + sPattern + "(?-i)" );
                // Any character other than the base's digits and '.' rejects the token, for
                // example "19" in octal or "102" in binary.
                if (regex.IsMatch(str))
                    return Resultado;

                // i ends as the 0-based index of the separator, or as the length when there is
                // none, so every digit then counts toward the integer part.
                i = Strings.InStr(str, dp, CompareMethod.Binary);
                if (i == 0L)
                    i = Strings.Len(str);
                else
                {
                    // A '.' after the separator makes the token invalid, so "1.0.1" returns false.
                    if (i < Strings.Len(str) && Strings.InStr((int)(i + 1L), str, ".", CompareMethod.Binary) != 0)
                        return Resultado;

                    i -= 1L;
                }

                long num = 0L;
                long loopTo = Strings.Len(str) - 1;
                for (long i2 = 0L; i2 <= loopTo; i2 += 1L)
                {
                    if (i2 != i)
                    {
                        // Digits 0-9 parse directly, and a letter is upper-cased and mapped from
                        // its character code. Hex "1a" gives steg 1, then 1*16 + 10 = 26. Binary
                        // "101.1" gives steg 1, 2, 5, skips the separator at index 3, and adds 1 /
                        // 2^1 = 0.5, giving 5.5.
                        if (!long.TryParse(str[(int)i2].ToString(), out num))
                            num = Strings.Asc( Strings.UCase( str[(int)i2] ) ) - 55L; // 'A' = 65 -> 65 - 55 = 10
                    }

                    if (i2 < i)
                        steg = steg * Base + num;
                    else if (i2 > i)
                        cal += num / Math.Pow(Base, i2 - i);
                }

                // The integer and fraction parts are added as decimals; Token then converts the
                // sum to double for the Complex.
                result = new decimal(steg) + new decimal(cal);
                Resultado = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Resultado;
        }
    }
}
