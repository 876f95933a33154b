/*
 * Search token for a free keyword: Keyword holds the text, Text mirrors it, and DataModel builds a
 * keyword search term from it. The constructor subscribes OnKeywordChanged to the token's own
 * extended change event, so each Keyword change is announced again as a Text change, because Text
 * is computed from Keyword and has no setter of its own.
 */
using System;

namespace LORRAVIA
{
    public class NodeKeywordSearchTokenViewModel : NodeSearchTokenViewModelBase
    {
        private string _keyword;
        public string Keyword
        {
            get { return _keyword; }
            set
            {
                if (_keyword != value)
                {
                    string oldValue = _keyword;
                    _keyword = value;
                    RaisePropertyChanged(nameof(Keyword), oldValue, value);
                }
            }
        }

        private void OnKeywordChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(Keyword))
            {
                string oldValue = args.OldValue as string;
                string newValue = args.NewValue as string;
                // Equal strings, including both null, raise nothing for Text.
                if (oldValue == newValue)
                {
                    return;
                }
                RaisePropertyChanged(nameof(Text), oldValue, newValue);
            }
        }

        public override String Text => Keyword;

        public NodeKeywordSearchTokenViewModel(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService)
            : base(searchEditor, searchService)
        {
            PropertyChangedExtended += OnKeywordChanged;
        }

        /// <summary>
        /// Built anew from Keyword on every read, so it always reflects the current keyword.
        /// </summary>
        public override INodeSearchTerm DataModel => new NodeKeywordSearchTerm(Keyword);
    }
}
