/*
 * An inline document element that hosts a token's presenter and keeps the token object it shows.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace LORRAVIA
{
    public class TokenViewContainer : InlineUIContainer
    {
        /// <summary>
        /// Set once in the constructor and read-only after that.
        /// </summary>
        public object Token { get; }

        public TokenViewContainer(ContentPresenter presenter, object token) : base(presenter)
        {
            Token = token;
        }
    }
}
