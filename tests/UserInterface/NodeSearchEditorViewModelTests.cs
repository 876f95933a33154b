using LORRAVIA;
using Xunit;

namespace Tests.UserInterface
{
    /// <summary>
    /// The node search editor (029) as the tokenizing search box hands it the typed text.
    /// </summary>
    public class NodeSearchEditorViewModelTests
    {
        [Fact]
        public void ExtractToken_QuotedText_GivesAKeywordTokenHoldingTheText()
        {
            var editor = new NodeSearchEditorViewModel(null);

            var token = editor.ExtractToken("\"bench\"", out string remnant);

            Assert.Equal("bench", Assert.IsType<NodeKeywordSearchTokenViewModel>(token).Keyword);
            Assert.Equal("", remnant);
        }
    }
}
