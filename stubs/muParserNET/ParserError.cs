// Stand-in for ParserError (outside library not served by any registry): the error an expression
// raises when it can't be parsed. An unknown name gives a message starting "Unexpected token" with
// the name as Token, so a caller can define it as a variable and try again.
using System;

namespace muParserNET
{
    public class ParserError : Exception
    {
        public ParserError(string message, string token) : base(message)
        {
            Token = token;
        }

        /// <summary>
        /// The token at which the error was found; empty when there is none.
        /// </summary>
        public string Token { get; }
    }
}
