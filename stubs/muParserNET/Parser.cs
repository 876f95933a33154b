// Stand-in for Parser (outside library not served by any registry): a math expression parser.
// Expressions take numbers, variables defined with DefineVar, the constants _pi and _e, the
// operators + - * / ^ (power, right to left), unary - and +, comparisons < > <= >= == != (1 or 0),
// && and ||, the conditional a ? b : c, assignment to a variable (= += -= *= /=), parentheses,
// the functions sin cos tan asin acos atan sinh cosh tanh asinh acosh atanh log2 log10 log ln exp
// sqrt sign rint abs and, with any number of arguments, min max sum avg. Expressions separated by
// commas are evaluated in turn and Eval returns the last one's value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace muParserNET
{
    public class Parser
    {
        private static readonly Dictionary<string, double> Constants = new Dictionary<string, double>
        {
            { "_pi", Math.PI },
            { "_e", Math.E }
        };

        /// <summary>
        /// Two entries differ from muParser. rint uses Math.Round, which rounds a half to the even
        /// neighbour: rint(2.5) is 2 and rint(3.5) is 4. muParser adds 0.5 and takes the floor,
        /// giving 3 and 4. sign uses Math.Sign, which throws ArithmeticException for NaN, such as
        /// the result of sqrt(-1), where muParser's sign yields 0.
        /// </summary>
        private static readonly Dictionary<string, Func<double, double>> Functions = new Dictionary<string, Func<double, double>>
        {
            { "sin", Math.Sin }, { "cos", Math.Cos }, { "tan", Math.Tan },
            { "asin", Math.Asin }, { "acos", Math.Acos }, { "atan", Math.Atan },
            { "sinh", Math.Sinh }, { "cosh", Math.Cosh }, { "tanh", Math.Tanh },
            { "asinh", x => Math.Log(x + Math.Sqrt(x * x + 1)) },
            { "acosh", x => Math.Log(x + Math.Sqrt(x * x - 1)) },
            { "atanh", x => 0.5 * Math.Log((1 + x) / (1 - x)) },
            { "log2", x => Math.Log(x, 2) }, { "log10", Math.Log10 },
            { "log", Math.Log }, { "ln", Math.Log }, { "exp", Math.Exp },
            { "sqrt", Math.Sqrt }, { "sign", x => Math.Sign(x) }, { "rint", x => Math.Round(x) },
            { "abs", Math.Abs }
        };

        private static readonly Dictionary<string, Func<double[], double>> ListFunctions = new Dictionary<string, Func<double[], double>>
        {
            { "min", a => a.Min() }, { "max", a => a.Max() },
            { "sum", a => a.Sum() }, { "avg", a => a.Average() }
        };

        private string _expr = "";
        private Func<double> _compiled;

        /// <summary>
        /// The variables defined on this parser, by name.
        /// </summary>
        public Dictionary<string, ParserVariable> Vars { get; } = new Dictionary<string, ParserVariable>();

        public string Expr
        {
            get { return _expr; }
            set
            {
                _expr = value ?? "";
                _compiled = null;
            }
        }

        /// <summary>
        /// Defines a variable, or gives an existing one a new value.
        /// </summary>
        public void DefineVar(string name, double value)
        {
            // The name is not checked here. A name that holds a space or starts with a digit is
            // stored, but no expression can ever refer to it, because the tokenizer splits it into
            // several tokens. muParser instead rejects such a name with an error when DefineVar is
            // called.
            if (Vars.TryGetValue(name, out ParserVariable variable))
            {
                variable.Value = value;
            }
            else
            {
                Vars.Add(name, new ParserVariable(value));
                _compiled = null;
            }
        }

        /// <summary>
        /// Evaluates the expression with the variables' current values; throws ParserError when the
        /// expression can't be parsed.
        /// </summary>
        public double Eval()
        {
            if (_compiled == null)
            {
                _compiled = new Compiler(this, _expr).CompileAll();
            }
            return _compiled();
        }

        #region Compiler

        private enum Kind { Number, Name, Operator, End }

        private struct Token
        {
            public Kind Kind;
            public string Text;
            public double Number;
            public int Position;
        }

        /// <summary>
        /// Reads the expression once into a tree of delegates that read the variables when run.
        /// </summary>
        private sealed class Compiler
        {
            private static readonly string[] Operators =
            {
                "<=", ">=", "==", "!=", "&&", "||", "+=", "-=", "*=", "/=",
                "+", "-", "*", "/", "^", "<", ">", "=", "?", ":", "(", ")", ","
            };

            private readonly Parser _parser;
            private readonly List<Token> _tokens = new List<Token>();
            private int _next;

            public Compiler(Parser parser, string expr)
            {
                _parser = parser;
                Tokenize(expr);
            }

            public Func<double> CompileAll()
            {
                var parts = new List<Func<double>> { Assignment() };
                while (Accept(","))
                {
                    parts.Add(Assignment());
                }
                if (Peek.Kind != Kind.End)
                {
                    throw Unexpected(Peek);
                }
                if (parts.Count == 1)
                {
                    return parts[0];
                }
                return () =>
                {
                    double last = 0;
                    foreach (var part in parts)
                    {
                        last = part();
                    }
                    return last;
                };
            }

            private Token Peek => _tokens[_next];

            private bool Accept(string op)
            {
                if (Peek.Kind == Kind.Operator && Peek.Text == op)
                {
                    _next++;
                    return true;
                }
                return false;
            }

            private void Expect(string op)
            {
                if (!Accept(op))
                {
                    throw Peek.Kind == Kind.End
                        ? new ParserError($"Missing \"{op}\" at the end of the expression.", "")
                        : Unexpected(Peek);
                }
            }

            private ParserError Unexpected(Token token)
            {
                switch (token.Kind)
                {
                    case Kind.End:
                        return new ParserError("Unexpected end of expression.", "");
                    case Kind.Number:
                        return new ParserError($"Unexpected value \"{token.Text}\" found at position {token.Position}.", token.Text);
                    case Kind.Name:
                        if (!_parser.Vars.ContainsKey(token.Text) && !Constants.ContainsKey(token.Text) &&
                            !Functions.ContainsKey(token.Text) && !ListFunctions.ContainsKey(token.Text))
                        {
                            return UnknownName(token);
                        }
                        return new ParserError($"Unexpected name \"{token.Text}\" found at position {token.Position}.", token.Text);
                    default:
                        return new ParserError($"Unexpected operator \"{token.Text}\" found at position {token.Position}.", token.Text);
                }
            }

            private Func<double> Assignment()
            {
                if (Peek.Kind == Kind.Name && _next + 1 < _tokens.Count && _tokens[_next + 1].Kind == Kind.Operator)
                {
                    string op = _tokens[_next + 1].Text;
                    if (op == "=" || op == "+=" || op == "-=" || op == "*=" || op == "/=")
                    {
                        Token name = Peek;
                        if (!_parser.Vars.TryGetValue(name.Text, out ParserVariable variable))
                        {
                            throw UnknownName(name);
                        }
                        _next += 2;
                        Func<double> value = Assignment();
                        switch (op)
                        {
                            case "+=": return () => variable.Value += value();
                            case "-=": return () => variable.Value -= value();
                            case "*=": return () => variable.Value *= value();
                            case "/=": return () => variable.Value /= value();
                            default: return () => variable.Value = value();
                        }
                    }
                }
                return Conditional();
            }

            private Func<double> Conditional()
            {
                Func<double> condition = Or();
                if (Accept("?"))
                {
                    Func<double> whenTrue = Assignment();
                    Expect(":");
                    Func<double> whenFalse = Assignment();
                    return () => condition() != 0 ? whenTrue() : whenFalse();
                }
                return condition;
            }

            private Func<double> Or()
            {
                Func<double> left = And();
                while (Accept("||"))
                {
                    Func<double> a = left, b = And();
                    left = () => (a() != 0 || b() != 0) ? 1 : 0;
                }
                return left;
            }

            private Func<double> And()
            {
                Func<double> left = Comparison();
                while (Accept("&&"))
                {
                    Func<double> a = left, b = Comparison();
                    left = () => (a() != 0 && b() != 0) ? 1 : 0;
                }
                return left;
            }

            private Func<double> Comparison()
            {
                Func<double> left = Sum();
                while (true)
                {
                    Func<double> a = left;
                    if (Accept("<")) { Func<double> b = Sum(); left = () => a() < b() ? 1 : 0; }
                    else if (Accept(">")) { Func<double> b = Sum(); left = () => a() > b() ? 1 : 0; }
                    else if (Accept("<=")) { Func<double> b = Sum(); left = () => a() <= b() ? 1 : 0; }
                    else if (Accept(">=")) { Func<double> b = Sum(); left = () => a() >= b() ? 1 : 0; }
                    else if (Accept("==")) { Func<double> b = Sum(); left = () => a() == b() ? 1 : 0; }
                    else if (Accept("!=")) { Func<double> b = Sum(); left = () => a() != b() ? 1 : 0; }
                    else return left;
                }
            }

            private Func<double> Sum()
            {
                Func<double> left = Product();
                while (true)
                {
                    Func<double> a = left;
                    if (Accept("+")) { Func<double> b = Product(); left = () => a() + b(); }
                    else if (Accept("-")) { Func<double> b = Product(); left = () => a() - b(); }
                    else return left;
                }
            }

            private Func<double> Product()
            {
                Func<double> left = Unary();
                while (true)
                {
                    Func<double> a = left;
                    if (Accept("*")) { Func<double> b = Unary(); left = () => a() * b(); }
                    else if (Accept("/")) { Func<double> b = Unary(); left = () => a() / b(); }
                    else return left;
                }
            }

            /// <summary>
            /// A sign binds less tightly than ^, so -2^2 is -4.
            /// </summary>
            private Func<double> Unary()
            {
                if (Accept("-"))
                {
                    Func<double> operand = Unary();
                    return () => -operand();
                }
                if (Accept("+"))
                {
                    return Unary();
                }
                return Power();
            }

            private Func<double> Power()
            {
                Func<double> baseValue = Primary();
                if (Accept("^"))
                {
                    Func<double> exponent = Unary();
                    return () => Math.Pow(baseValue(), exponent());
                }
                return baseValue;
            }

            private Func<double> Primary()
            {
                Token token = Peek;
                switch (token.Kind)
                {
                    case Kind.Number:
                        _next++;
                        double number = token.Number;
                        return () => number;

                    case Kind.Name:
                        _next++;
                        return Name(token);

                    case Kind.Operator when token.Text == "(":
                        _next++;
                        Func<double> inner = Assignment();
                        Expect(")");
                        return inner;

                    default:
                        throw Unexpected(token);
                }
            }

            private Func<double> Name(Token name)
            {
                if (_parser.Vars.TryGetValue(name.Text, out ParserVariable variable))
                {
                    return () => variable.Value;
                }
                if (Constants.TryGetValue(name.Text, out double constant))
                {
                    return () => constant;
                }
                if (Functions.TryGetValue(name.Text, out Func<double, double> function))
                {
                    List<Func<double>> args = Arguments(name);
                    if (args.Count != 1)
                    {
                        throw new ParserError($"Function \"{name.Text}\" takes one argument.", name.Text);
                    }
                    Func<double> arg = args[0];
                    return () => function(arg());
                }
                if (ListFunctions.TryGetValue(name.Text, out Func<double[], double> listFunction))
                {
                    Func<double>[] args = Arguments(name).ToArray();
                    return () => listFunction(args.Select(arg => arg()).ToArray());
                }
                throw UnknownName(name);
            }

            private List<Func<double>> Arguments(Token function)
            {
                if (!Accept("("))
                {
                    throw new ParserError($"Missing \"(\" after function \"{function.Text}\".", function.Text);
                }
                var args = new List<Func<double>>();
                if (Accept(")"))
                {
                    throw new ParserError($"Function \"{function.Text}\" needs an argument.", function.Text);
                }
                args.Add(Assignment());
                while (Accept(","))
                {
                    args.Add(Assignment());
                }
                Expect(")");
                return args;
            }

            private static ParserError UnknownName(Token name)
            {
                return new ParserError($"Unexpected token \"{name.Text}\" found at position {name.Position}.", name.Text);
            }

            private void Tokenize(string expr)
            {
                int i = 0;
                while (i < expr.Length)
                {
                    char c = expr[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                    }
                    else if (char.IsDigit(c) || (c == '.' && i + 1 < expr.Length && char.IsDigit(expr[i + 1])))
                    {
                        int start = i;
                        while (i < expr.Length && (char.IsDigit(expr[i]) || expr[i] == '.'))
                        {
                            i++;
                        }
                        if (i < expr.Length && (expr[i] == 'e' || expr[i] == 'E'))
                        {
                            int j = i + 1;
                            if (j < expr.Length && (expr[j] == '+' || expr[j] == '-'))
                            {
                                j++;
                            }
                            if (j < expr.Length && char.IsDigit(expr[j]))
                            {
                                i = j;
                                while (i < expr.Length && char.IsDigit(expr[i]))
                                {
                                    i++;
                                }
                            }
                        }
                        string text = expr.Substring(start, i - start);
                        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                        {
                            throw new ParserError($"Unexpected value \"{text}\" found at position {start}.", text);
                        }
                        _tokens.Add(new Token { Kind = Kind.Number, Text = text, Number = number, Position = start });
                    }
                    else if (char.IsLetter(c) || c == '_')
                    {
                        int start = i;
                        while (i < expr.Length && (char.IsLetterOrDigit(expr[i]) || expr[i] == '_'))
                        {
                            i++;
                        }
                        _tokens.Add(new Token { Kind = Kind.Name, Text = expr.Substring(start, i - start), Position = start });
                    }
                    else
                    {
                        string op = Operators.FirstOrDefault(o => string.CompareOrdinal(expr, i, o, 0, o.Length) == 0);
                        if (op == null)
                        {
                            throw new ParserError($"Unexpected character \"{c}\" found at position {i}.", c.ToString());
                        }
                        _tokens.Add(new Token { Kind = Kind.Operator, Text = op, Position = i });
                        i += op.Length;
                    }
                }
                _tokens.Add(new Token { Kind = Kind.End, Text = "", Position = expr.Length });
            }
        }

        #endregion
    }
}
