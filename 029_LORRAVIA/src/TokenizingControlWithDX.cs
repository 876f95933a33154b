/*
 * Specializes token focus handling for DevExpress editors inside token containers. The two focus
 * methods search a container's visual tree, at most ten levels deep, for a focusable BaseEdit and
 * fall back to the base behaviour. GetEditPosition records the focused part name and caret index.
 * FocusReplacedTokenEditPosition takes that same pair and restores focus and caret.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using GeneralLib.Windows;

namespace LORRAVIA
{
    internal class TokenizingControlWithDX : TokenizingControl
    {
        protected override bool TryFocusTokenContainerFirstInnerControl(TokenViewContainer tokenContainer)
        {
            // An empty container returns false at once, without trying the base fallback.
            if (tokenContainer.Child == null)
                return false;
            // The search is limited to ten levels, so a deeply nested editor is missed and the
            // base lookup runs instead.
            var firstMostMatchingControl = tokenContainer.Child.FindFirstMostImmediateVisualDescendant<BaseEdit>(x => x.Focusable, 10);
            if (firstMostMatchingControl != null && firstMostMatchingControl.Focus())
                return true;
            // Also reached when the editor exists but refuses focus.
            return base.TryFocusTokenContainerFirstInnerControl(tokenContainer);
        }

        protected override bool TryFocusTokenContainerLastInnerControl(TokenViewContainer tokenContainer)
        {
            if (tokenContainer.Child == null)
                return false;
            var lastMostMatchingControl = tokenContainer.Child.FindLastMostImmediateVisualDescendant<BaseEdit>(x => x.Focusable, 10);
            if (lastMostMatchingControl != null && lastMostMatchingControl.Focus())
                return true;
            return base.TryFocusTokenContainerLastInnerControl(tokenContainer);
        }

        protected override Tuple<string, int> GetEditPosition(TokenViewContainer tokenContainer)
        {
            // Returns null when nothing in the child's focus scope has focus.
            var element = FocusManager.GetFocusedElement(FocusManager.GetFocusScope(tokenContainer.Child)) as FrameworkElement;
            if (element == null)
                return null;

            string partName = element.Name;

            // An inner editor part is mapped to its owning TextEditBase so the stored name can be
            // found again later.
            if (partName == "PART_Editor")
            {
                if (element.FindVisualAncestor<TextEditBase>() is TextEditBase textEditBase)
                {
                    element = textEditBase;
                    partName = element.Name;
                }
            }

            if (element is TextEdit textEdit)
                return Tuple.Create(partName, textEdit.CaretIndex);
            else if (element is TextBox textBox)
                return Tuple.Create(partName, textBox.CaretIndex);
            // A -1 caret means the focused element is neither a TextEdit nor a TextBox, so only
            // focus is restored later.
            return Tuple.Create(partName, -1);
        }

        protected override void FocusReplacedTokenEditPosition(TokenViewContainer tokenContainer, string partName, int caretIndex)
        {
            // Without a part name there is nothing to look up.
            if (string.IsNullOrEmpty(partName)) return;

            // The first descendant whose name matches wins, so duplicate names inside a token
            // resolve to the earlier one.
            var element = tokenContainer.Child.FindFirstMostImmediateVisualDescendant<FrameworkElement>(x => x.Name == partName, 10);
            if (element == null) return;
            (element as IInputElement)?.Focus();

            // Negative caret values, such as the -1 from GetEditPosition, stop after focusing.
            if (caretIndex < 0) return;

            if (element is TextEdit textEdit)
            {
                // Gives the editor keyboard focus before the caret index is set.
                Keyboard.Focus(textEdit);
                textEdit.CaretIndex = caretIndex;
                if (textEdit is ComboBoxEdit comboBox)
                {
                    // Only auto-completing combo boxes get a selection running from the restored
                    // caret onward.
                    if (comboBox.AutoComplete == true)
                    {
                        textEdit.Select(caretIndex, textEdit.Text.Length);
                    }
                }
            }
            else if (element is TextBox textBox)
            {
                Keyboard.Focus(textBox);
                textBox.CaretIndex = caretIndex;
            }
        }
    }
}
