/*
 * Wraps one muParserNET Parser. setExpression cleans the text, then evaluates it repeatedly,
 * defining each unknown name as a NaN variable, until it parses or a different error stops it.
 * After that, callers list the variables, read or set their values and evaluate. Unknown names and
 * failed evaluation come back as double.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using muParserNET;

namespace LORRAVIA
{
    public class MathExpression
    {
        #region Methods
        /// <summary>
        /// NaN marks variables the parser added itself; getIsAutoAddedVarValue has to use IsNaN
        /// because NaN never equals itself.
        /// </summary>
        private const double AUTO_ADDED_VAR_VALUE = double.NaN;

        public static bool getIsAutoAddedVarValue(double val)
        {
            return (Double.IsNaN(val));
        }
        public bool setExpression(string expression, out string errorString)
        {
            bool isParseSuccessful = true;
            errorString = "";

            // remove whitespace in function calls, e.g., (sin (x) --> sin(x))
            string trimedExpression = removeWhiteSpaceInFunctionCall(expression);

            //mup uses pi symbol to specify size of some arrays
            if (trimedExpression.Contains("pi"))
            {
                // This replaces "pi" only where it stands as a whole name.
                trimedExpression = Regex.Replace(trimedExpression, @"\bpi\b", "_pi");
            }

            // The rewritten text with "_pi" is what the parser stores, and getIsUserDefinedVar
            // searches this stored text.
            _muExpr.Expr = trimedExpression;

            // Try to evaluate the expression.
            // Our error handler throws an exception whenever there is 
            // an undefined var in the expression. For whom we want to
            // add a default value. So we catch this exception and add 
            // the undefined var with a default value of NaN for then 
            // parsing once again.
            bool isUndefinedVarsExist = true;
            // Each failed pass defines one more name, so "a*b" runs three times: a gets defined,
            // then b, then evaluation succeeds.
            do
            {
                try
                {
                    _muExpr.Eval();
                    isUndefinedVarsExist = false;
                }
                catch (ParserError e)
                {
                    // Only "Unexpected token" errors whose token is all letters and digits count
                    // as a missing variable. A name with '_' or any other error ends the loop and
                    // returns the message.
                    if (e.Token != null && e.Token != "" &&
                            String.Compare(e.Message, 0, "Unexpected token", 0,
                                "Unexpected token".Length) == 0 &&
                            e.Token.All(char.IsLetterOrDigit))
                    {
                        isUndefinedVarsExist = true;
                        _muExpr.DefineVar(e.Token, AUTO_ADDED_VAR_VALUE);
                    }
                    else
                    {
                        isUndefinedVarsExist = false;
                        isParseSuccessful = false;
                        errorString = e.Message;
                    }
                }
            }
            while (isUndefinedVarsExist);

            return isParseSuccessful;
        }

        /// <summary>
        /// The list includes the auto-added NaN variables as well as those the expression assigns.
        /// </summary>
        public IReadOnlyList<string> getVarNames()
        {
            return _muExpr.Vars.Keys.ToList();
        }
        /// <summary>
        /// Looks only at the first place varName occurs, and returns true when the next
        /// non-whitespace character is '='. In "k = 2*t", k gives true and t gives false.
        /// </summary>
        public bool getIsUserDefinedVar(string varName)
        {
            bool isUserDefinedVar = false;
            int pos = _muExpr.Expr.IndexOf(varName);
            if (0 <= pos)
            {
                for (int i = (pos + varName.Length); i < _muExpr.Expr.Length; i++)
                {
                    if (_muExpr.Expr[i] == '=')
                    {
                        isUserDefinedVar = true;
                        break;
                    }
                    else
                    {
                        if (!Char.IsWhiteSpace(_muExpr.Expr[i]))
                        {
                            isUserDefinedVar = false;
                            break;
                        }
                    }
                }
            }
            return isUserDefinedVar;
        }

        public double getVarValue(string varName)
        {
            // double.MaxValue is the same value eval returns on failure.
            double d = double.MaxValue;

            ParserVariable v;
            if(_muExpr.Vars.TryGetValue(varName, out v))
            {
                d = v.Value;
            }

            return d;
        }
        /// <summary>
        /// Unknown names are ignored, and no new variable is defined.
        /// </summary>
        public void setVarValue(string varName, double varValue)
        {
            ParserVariable v;
            if (_muExpr.Vars.TryGetValue(varName, out v))
            {
                v.Value = varValue;
            }
        }

        /// <summary>
        /// Uses the variable values currently set; a parser error gives double.MaxValue instead of
        /// throwing.
        /// </summary>
        public double eval()
        {
            double res = double.MaxValue;
            try
            {
                res = _muExpr.Eval();
            }
            catch (ParserError)
            {
                res = double.MaxValue;
            }
            return res;
        }

        /// <summary>
        /// Scans right to left and, after each '(', drops whitespace until the next other
        /// character. "sin (x)" becomes "sin(x)", and "2 * (x)" becomes "2 *(x)".
        /// </summary>
        protected string removeWhiteSpaceInFunctionCall(string expression)
        {
            string expr = "";
            bool isInFuncCall = false;
            for (int i = expression.Length - 1; i >= 0; i--)
            {
                bool addToExpr = true;
                if (expression[i] == '(')
                {
                    isInFuncCall = true;
                }
                else if (isInFuncCall)
                {
                    if (Char.IsWhiteSpace(expression, i))
                    {
                        addToExpr = false;
                    }
                    else
                    {
                        isInFuncCall = false;
                    }
                }
                if (addToExpr)
                {
                    expr = expression[i] + expr;
                }
            }
            return expr;
        }

        #endregion

        /// <summary>
        /// Holds the expression and all variable definitions across calls on this instance.
        /// </summary>
        private Parser _muExpr = new Parser();
    }
}
