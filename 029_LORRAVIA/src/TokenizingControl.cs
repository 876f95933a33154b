/*
 * Turns typed text into token objects shown as inline UI elements in a WPF RichTextBox, and keeps
 * those elements in step with a bound item collection. On each text change, the run text before
 * the caret goes to an ITokenizer. A recognized token replaces that text with a
 * TokenViewContainer, which is inserted into the flow document, into the private container list
 * (kept in document order) and, when ItemsSource is an IList, into that list at the same index.
 * Changes raised by ItemsSource flow the other way, adding, removing or rebuilding containers; a
 * preview hook saves the focused edit position before a Replace so it can be restored once the new
 * container loads. Handlers are detached and reattached around the control's own edits so the two
 * directions do not echo into each other, and keyboard helpers move focus between the text and
 * focusable controls inside tokens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GeneralLib.Windows;

namespace LORRAVIA
{
	public class TokenizingControl : RichTextBox
	{
		/// <summary>
		/// While this is null, OnTextChanged returns at once, so typed text never becomes a token.
		/// </summary>
		public static readonly DependencyProperty TokenizerProperty = DependencyProperty.Register("Tokenizer", typeof(ITokenizer), typeof(TokenizingControl));
		/// <summary>
		/// Assigning a new source goes through OnItemsSourceChanged, which moves the
		/// collection-change subscriptions to it.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(TokenizingControl), new PropertyMetadata(null, OnItemsSourceChanged));
		public static readonly DependencyProperty TokenTemplateProperty = DependencyProperty.Register("TokenTemplate", typeof(DataTemplate), typeof(TokenizingControl));
		/// <summary>
		/// CreateTokenContainer checks the selector first and falls back to TokenTemplate only when
		/// no selector is set.
		/// </summary>
		public static readonly DependencyProperty TokenTemplateSelectorProperty = DependencyProperty.Register("TokenTemplateSelector", typeof(DataTemplateSelector), typeof(TokenizingControl));


		/// <summary>
		/// When true, a freshly created token's first focusable inner control is focused once the
		/// dispatcher reaches Loaded priority.
		/// </summary>
		public static readonly DependencyProperty AllowMoveFocusToTokensOnCreationProperty = DependencyProperty.Register("AllowMoveFocusToTokensOnCreation", typeof(bool), typeof(TokenizingControl), new PropertyMetadata(false));
		/// <summary>
		/// Its change callback attaches or detaches the Tab-key handler, so the flag takes effect
		/// only through that subscription.
		/// </summary>
		public static readonly DependencyProperty AllowMoveFocusToTokensProperty = DependencyProperty.Register("AllowMoveFocusToTokens", typeof(bool), typeof(TokenizingControl), new PropertyMetadata(false, OnAllowMoveFocusToTokensChanged));

		public delegate void TokenOperationEventHandler(object sender, TokenOperationEventArgs args);

		public ITokenizer Tokenizer
		{
			get { return (ITokenizer)GetValue(TokenizerProperty); }
			set { SetValue(TokenizerProperty, value); }
		}
		
		public event TokenOperationEventHandler TokenCreating;
		public event TokenOperationEventHandler TokenCreated;
		public event TokenOperationEventHandler TokenDestroying;
		public event TokenOperationEventHandler TokenDestroyed;

		public TokenizingControl()
		{
			this.TokenViewContainerCollection = new List<TokenViewContainer>();
			// Lets the UI elements hosted inside the document take input, which the inner controls
			// of tokens need in order to be focused and edited.
			this.IsDocumentEnabled = true;
			this.TextChanged += OnTextChanged;
		}

		/// <summary>
		/// A read-only wrapper over the live list, so outside code sees changes but cannot insert
		/// or remove containers itself.
		/// </summary>
		public ReadOnlyCollection<TokenViewContainer> TokenViewContainers
		{
			get { return this.TokenViewContainerCollection.AsReadOnly(); }
		}

		/// <summary>
		/// Kept in the same order as the containers appear in the document, so index i here lines
		/// up with index i of ItemsSource.
		/// </summary>
		private List<TokenViewContainer> TokenViewContainerCollection { get; }

		private void AppendTokenContainer(TokenViewContainer tokenContainer)
		{
			this.InsertTokenContainer(this.TokenViewContainerCollection.Count, tokenContainer);
		}

		/// <summary>
		/// Inserts before a given inline, then works out the list index by scanning the whole
		/// document, so the index reflects document position rather than a caller's guess; the
		/// returned index is reused to place the token in ItemsSource.
		/// </summary>
		private int InsertTokenContainer(Paragraph para, Inline nextSibling, TokenViewContainer tokenContainer)
		{
			para.Inlines.InsertBefore(nextSibling, tokenContainer);
			var index = this.FindIndexInView(tokenContainer);
			this.TokenViewContainerCollection.Insert(index, tokenContainer);
			return index;
		}

		/// <summary>
		/// Index 0 goes to the document start and index Count goes right after the last container;
		/// any other index goes before the container now at that index. Example: list [A,B,C] with
		/// index 1 puts N before B in B's paragraph, giving [A,N,B,C].
		/// </summary>
		private void InsertTokenContainer(int index, TokenViewContainer tokenContainer)
		{
			if (index == 0)
			{
				this.InsertTokenContainerAtDocumentStart(tokenContainer);
			}
			else if (index == this.TokenViewContainerCollection.Count)
			{
				var lastContainer = this.TokenViewContainerCollection.Last();
				lastContainer.FindAncestor<Paragraph>().Inlines.InsertAfter(lastContainer, tokenContainer);
				this.TokenViewContainerCollection.Insert(index, tokenContainer);
			}
			else
			{
				var prevContainer = this.TokenViewContainerCollection[index];
				prevContainer.FindAncestor<Paragraph>().Inlines.InsertBefore(prevContainer, tokenContainer);
				this.TokenViewContainerCollection.Insert(index, tokenContainer);
			}
		}

		/// <summary>
		/// Covers three document shapes: no blocks (a new paragraph is added), a first block that
		/// is a Paragraph (the token becomes its first inline), and any other first block such as a
		/// table or list (a new paragraph is put in front of it).
		/// </summary>
		private void InsertTokenContainerAtDocumentStart(TokenViewContainer tokenContainer)
		{
			if (!this.Document.Blocks.Any())
			{
				var p = new Paragraph();
				p.Inlines.Add(tokenContainer);
				this.Document.Blocks.Add(p);
			}
			else if (this.Document.Blocks.FirstBlock is Paragraph firstParagraph)
			{
				if (firstParagraph.Inlines.Any())
					firstParagraph.Inlines.InsertBefore(firstParagraph.Inlines.FirstInline, tokenContainer);
				else
					firstParagraph.Inlines.Add(tokenContainer);
			}
			else
			{
				var p = new Paragraph();
				p.Inlines.Add(tokenContainer);
				this.Document.Blocks.InsertBefore(this.Document.Blocks.FirstBlock, p);
			}

			this.TokenViewContainerCollection.Insert(0, tokenContainer);
		}

		private bool RemoveTokenContainerAt(int index)
		{
			var container = this.TokenViewContainerCollection[index];
			return this.RemoveTokenContainer(this.TokenViewContainerCollection[index]);
		}

		/// <returns>True if TokenContainer collection was changed.</returns>
		private bool RemoveTokenContainer(TokenViewContainer tokenContainer)
		{
			if (!this.TokenViewContainerCollection.Remove(tokenContainer))
				return false;

			var para = tokenContainer.FindAncestor<Paragraph>();
			if (para != null && para.Inlines.Contains(tokenContainer))
			{
				return para.Inlines.Remove(tokenContainer);
			}

			return true;
		}

		/// <summary>
		/// Only token containers are taken out of their paragraphs; ordinary text runs stay in the
		/// document.
		/// </summary>
		private void ClearTokenViewContainerCollection()
		{
			foreach (var container in this.TokenViewContainerCollection)
			{
				container.FindAncestor<Paragraph>().Inlines.Remove(container);
			}

			this.TokenViewContainerCollection.Clear();
		}

		/// <summary>
		/// Rebuilds every container from ItemsSource in enumeration order; used on a Reset and when
		/// an observable source is first assigned.
		/// </summary>
		private void ResetTokenViewContainerCollection()
		{
			this.ClearTokenViewContainerCollection();
			foreach (var item in this.ItemsSource)
			{
				var container = this.CreateTokenContainer(item);
				this.AppendTokenContainer(container);
			}
		}

		public System.Collections.IEnumerable ItemsSource
		{
			get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Returns early when the same object is reassigned. Subscriptions are removed from the old
		/// source and added to the new one; containers are rebuilt only when the new value
		/// implements INotifyCollectionChanged.
		/// </summary>
		private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TokenizingControl me)
			{
				if (e.OldValue == e.NewValue)
					return;

				if (e.OldValue is INotifyPreviewCollectionChanged oldPreviewItemsSource)
				{
					oldPreviewItemsSource.PreviewCollectionChanged -= me.OnItemsSourcePreviewCollectionChanged;
				}

				if (e.OldValue is INotifyCollectionChanged oldItemsSource)
				{
					oldItemsSource.CollectionChanged -= me.OnItemsSourceCollectionChanged;
				}

				if (e.NewValue is INotifyPreviewCollectionChanged newPreviewItemsSource)
				{
					newPreviewItemsSource.PreviewCollectionChanged += me.OnItemsSourcePreviewCollectionChanged;
				}

				if (e.NewValue is INotifyCollectionChanged newItemsSource)
				{
					newItemsSource.CollectionChanged += me.OnItemsSourceCollectionChanged;
					me.ResetTokenViewContainerCollection();
				}
			}
		}

		/// <summary>
		/// Runs before a Replace is applied, while the old containers still sit at their indexes.
		/// Old containers are removed one by one, and the first one holding a focused element has
		/// its part name and caret recorded for the new container to take over.
		/// </summary>
		private void OnItemsSourcePreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Replace)
			{
				if (e.OldItems != null)
				{
					var focusedContainerIndex = -1;
					Tuple<string, int> focusedContainerEditPosition = null;
					for (var i = 0; i < e.OldItems.Count; i++)
					{
						if (focusedContainerEditPosition == null)
						{
							// Always reads at OldStartingIndex because each removal below shifts
							// the next old container into that slot. Example: OldStartingIndex 2
							// with two old items inspects original containers 2 and then 3,
							// recording index 2 or 3.
							var oldContainer = this.TokenViewContainerCollection[e.OldStartingIndex];
							focusedContainerIndex = i + e.OldStartingIndex;
							focusedContainerEditPosition = this.GetEditPosition(oldContainer);
						}
						this.RemoveTokenContainerAt(e.OldStartingIndex);
					}
					this._lastReplacedTokenToFocusIndex = focusedContainerIndex;
					this._lastReplacedTokenEditPosition = focusedContainerEditPosition;
				}
			}
		}

		/// <summary>
		/// A Reset rebuilds everything. A Replace from a preview-capable source only inserts the
		/// new containers, since the preview handler already removed the old ones. Every other
		/// action removes OldItems.Count containers at OldStartingIndex and then inserts the new
		/// items from NewStartingIndex; a Move therefore drops the moved container and creates a
		/// fresh one at the target index.
		/// </summary>
		private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				this.ResetTokenViewContainerCollection();
			}
			else if (e.Action == NotifyCollectionChangedAction.Replace && sender is INotifyPreviewCollectionChanged)
			{
				if (sender is INotifyPreviewCollectionChanged && e.NewItems != null)
				{
					for (var i = 0; i < e.NewItems.Count; i++)
					{
						var tokenContainer = this.CreateTokenContainer(e.NewItems[i]);
						this.InsertTokenContainer(i + e.NewStartingIndex, tokenContainer);
					}
				}
			}
			else
			{
				if (e.OldItems != null)
				{
					for (var i = 0; i < e.OldItems.Count; i++)
					{
						this.RemoveTokenContainerAt(e.OldStartingIndex);
					}
				}
				if (e.NewItems != null)
				{
					for (var i = 0; i < e.NewItems.Count; i++)
					{
						var tokenContainer = this.CreateTokenContainer(e.NewItems[i]);
						this.InsertTokenContainer(i + e.NewStartingIndex, tokenContainer);
					}
				}
			}
		}

		/// <summary>
		/// The control inserts into and removes from ItemsSource itself; without detaching, those
		/// edits would come back as Add or Remove events and create or remove a second container
		/// for the same token.
		/// </summary>
		private void BeginSuppressItemsSourceCollectionChangedHandling()
		{
			if (this.ItemsSource is INotifyCollectionChanged itemsSource)
			{
				itemsSource.CollectionChanged -= this.OnItemsSourceCollectionChanged;
			}
		}

		private void EndSuppressItemsSourceCollectionChangedHandling()
		{
			if (this.ItemsSource is INotifyCollectionChanged itemsSource)
			{
				itemsSource.CollectionChanged += this.OnItemsSourceCollectionChanged;
			}
		}

		/// <summary>
		/// Passes the run text before the caret to the tokenizer, which returns a token (or null)
		/// and any text that should stay after it. Nothing happens when there is no tokenizer, no
		/// text, no token, or no run that could be replaced.
		/// </summary>
		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.Tokenizer == null)
				return;

			var inputText = this.CaretPosition.GetTextInRun(LogicalDirection.Backward);
			if (string.IsNullOrEmpty(inputText))
				return;

			string textToProcess;
			var token = this.Tokenizer.ExtractToken(inputText, out textToProcess);

			if (token == null)
				return;

			var createdTokenIndex = this.ReplaceTextWithToken(inputText, token);
			if (createdTokenIndex == -1)
				return;

			if (!string.IsNullOrEmpty(textToProcess))
			{
				// Text after the token stays in the document, right after the new token.
				var createdContainer = this.TokenViewContainerCollection[createdTokenIndex];
				// The handler is detached so that inserting the leftover run does not re-run this
				// method on the same text.
				this.BeginSuppressTextChangedHandling();
				createdContainer.FindAncestor<Paragraph>().Inlines.InsertAfter(createdContainer, new Run(textToProcess));
				this.EndSuppressTextChangedHandling();
			}

			// Both events report a Create with -1 and null in the destroy-side slots, the new
			// token's index and the token itself.
			this.TokenCreating?.Invoke(this, new TokenOperationEventArgs(TokenOperationType.Create, -1, null, createdTokenIndex, token));

			if (this.AllowMoveFocusToTokensOnCreation)
			{
				// Deferred to Loaded priority so the container's template has been applied and its
				// inner controls exist before a focusable one is searched for.
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.TryFocusTokenContainerFirstInnerControl(this.TokenViewContainerCollection[createdTokenIndex]);
				}), System.Windows.Threading.DispatcherPriority.Loaded);
			}

			this.TokenCreated?.Invoke(this, new TokenOperationEventArgs(TokenOperationType.Create, -1, null, createdTokenIndex, token));
		}

		/// <summary>
		/// Returns the new container's index, or -1 when no run in the caret's paragraph ends with
		/// the input text. The token is inserted before that run, mirrored into ItemsSource at the
		/// same index, and then the run is removed whole if its text equals the input; otherwise it
		/// is replaced by a run that keeps the text after the first occurrence of the input.
		/// </summary>
		private int ReplaceTextWithToken(string inputText, object token)
		{
			var createdTokenIndex = -1;

			this.BeginSuppressTextChangedHandling();

			var para = this.CaretPosition.Paragraph;
			if (para.Inlines.FirstOrDefault(x => x is Run && ((Run)x).Text.EndsWith(inputText)) is Run nextSibling)
			{
				var tokenContainer = this.CreateTokenContainer(token);
				createdTokenIndex = this.InsertTokenContainer(para, nextSibling, tokenContainer);

				if (this.ItemsSource is System.Collections.IList list)
				{
					// Inserting at the same index that the document scan gave keeps ItemsSource
					// aligned with the container list.
					this.BeginSuppressItemsSourceCollectionChangedHandling();
					list.Insert(createdTokenIndex, token);
					this.EndSuppressItemsSourceCollectionChangedHandling();
				}

				if (nextSibling.Text == inputText)
				{
					para.Inlines.Remove(nextSibling);
				}
				else
				{
					var startIndex = nextSibling.Text.IndexOf(inputText) + inputText.Length;
					var newSibling = new Run(nextSibling.Text.Substring(startIndex));
					para.Inlines.InsertAfter(nextSibling, newSibling);
					para.Inlines.Remove(nextSibling);
				}
			}
			this.EndSuppressTextChangedHandling();

			return createdTokenIndex;
		}

		/// <summary>
		/// Wraps the token in a ContentPresenter, using the template selector, then TokenTemplate,
		/// and otherwise default content presentation. Contained tab navigation keeps Tab from
		/// leaving the token on its own; crossing its edges is handled by MoveFocusPrev and
		/// MoveFocusNext. The Loaded and Unloaded hooks drive focus restoring and deletion
		/// detection.
		/// </summary>
		private TokenViewContainer CreateTokenContainer(object token)
		{
			var contentPresenter = new ContentPresenter
			{
				Content = token
			};
			KeyboardNavigation.SetTabNavigation(contentPresenter, KeyboardNavigationMode.Contained);


			if (this.TokenTemplateSelector != null)
			{
				contentPresenter.ContentTemplate = this.TokenTemplateSelector.SelectTemplate(token, this);
			}
			else if (this.TokenTemplate != null)
			{
				contentPresenter.ContentTemplate = this.TokenTemplate;
			}

			var tokenView = new TokenViewContainer(contentPresenter, token)
			{
				BaselineAlignment = BaselineAlignment.Center,
			};

			tokenView.Loaded += this.OnTokenContainerLoaded;
			tokenView.Unloaded += this.OnTokenContainerUnloaded;

			return tokenView;
		}

		/// <summary>
		/// A pending focus restore written by the preview Replace handler; -1 and null mean nothing
		/// is pending.
		/// </summary>
		private int _lastReplacedTokenToFocusIndex = -1;
		private Tuple<string, int> _lastReplacedTokenEditPosition = null;
		/// <summary>
		/// Runs for whichever container loads, but uses the stored index rather than the sender,
		/// and clears the pending state so the restore happens only once.
		/// </summary>
		private void OnTokenContainerLoaded(object sender, RoutedEventArgs e)
		{
			if (this._lastReplacedTokenToFocusIndex >= 0 && this._lastReplacedTokenEditPosition != null)
			{
				this.FocusReplacedTokenEditPosition(this.TokenViewContainers[this._lastReplacedTokenToFocusIndex],
					this._lastReplacedTokenEditPosition.Item1, this._lastReplacedTokenEditPosition.Item2);
				this._lastReplacedTokenToFocusIndex = -1;
				this._lastReplacedTokenEditPosition = null;
			}
		}

		/// <summary>
		/// A container that unloads while this control stays loaded is treated as a token the user
		/// deleted from the document: Destroying is raised, the container is dropped from the list
		/// and from ItemsSource, and then Destroyed is raised. A container no longer in the list
		/// (index below 0) was removed by the control itself and is ignored.
		/// </summary>
		private void OnTokenContainerUnloaded(object sender, RoutedEventArgs e)
		{
			if (sender is TokenViewContainer tokenContainer)
			{
				if (this.Parent != null)
				{
					if (this.Parent is FrameworkElement && (this.VisualParent as FrameworkElement).IsLoaded)
					{
						var index = this.TokenViewContainers.IndexOf(tokenContainer);
						if (index < 0)
							return;

						this.TokenDestroying?.Invoke(this, new TokenOperationEventArgs(TokenOperationType.Destroy, index, tokenContainer.Token, -1, null));

						this.Dispatcher.Invoke(new Action(() =>
						{
							this.RemoveTokenContainer(tokenContainer);
							if (this.ItemsSource is System.Collections.IList list)
							{
								this.BeginSuppressItemsSourceCollectionChangedHandling();
								// Removes by token, so for a list holding equal items the first
								// match is the one removed.
								list.Remove(tokenContainer.Token);
								this.EndSuppressItemsSourceCollectionChangedHandling();
							}

							this.TokenDestroyed?.Invoke(this, new TokenOperationEventArgs(TokenOperationType.Destroy, index, tokenContainer.Token, -1, null));
						}));
					}					
				}
			}
		}

		public DataTemplate TokenTemplate
		{
			get { return (DataTemplate)GetValue(TokenTemplateProperty); }
			set { SetValue(TokenTemplateProperty, value); }
		}

		public DataTemplateSelector TokenTemplateSelector
		{
			get { return (DataTemplateSelector)GetValue(TokenTemplateSelectorProperty); }
			set { SetValue(TokenTemplateSelectorProperty, value); }
		}

		public bool AllowMoveFocusToTokensOnCreation
		{
			get { return (bool)GetValue(AllowMoveFocusToTokensOnCreationProperty); }
			set { SetValue(AllowMoveFocusToTokensOnCreationProperty, value); }
		}

		public bool AllowMoveFocusToTokens
		{
			get { return (bool)GetValue(AllowMoveFocusToTokensProperty); }
			set { SetValue(AllowMoveFocusToTokensProperty, value); }
		}

		private static void OnAllowMoveFocusToTokensChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TokenizingControl me)
			{
				var newValue = (bool)e.NewValue;
				var oldValue = (bool)e.OldValue;

				if (newValue == oldValue)
					return;

				if (newValue)
				{
					me.PreviewKeyDown += me.OnPreviewKeyDownHandleFocus;
				}
				else
				{
					me.PreviewKeyDown -= me.OnPreviewKeyDownHandleFocus;
				}
			}
		}

		/// <summary>
		/// Acts only on Tab pressed in the RichTextBox itself, not in a token's inner controls.
		/// Shift+Tab goes to the last focusable control of the token just before the caret, and
		/// plain Tab goes to the first focusable control of the token just after it.
		/// </summary>
		private void OnPreviewKeyDownHandleFocus(object sender, KeyEventArgs e)
		{
			if (e.OriginalSource == this && this.AllowMoveFocusToTokens && e.Key == Key.Tab)
			{
				if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
				{
					var tokenContainer = this.CaretPosition.GetAdjacentElement<TokenViewContainer>(LogicalDirection.Backward);
					if (tokenContainer != null)
					{
						this.TryFocusTokenContainerLastInnerControl(tokenContainer);
						e.Handled = true;
					}
				}
				else
				{
					var tokenContainer = this.CaretPosition.GetAdjacentElement<TokenViewContainer>(LogicalDirection.Forward);
					if (tokenContainer != null)
					{
						this.TryFocusTokenContainerFirstInnerControl(tokenContainer);
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Meant to be called from a token's inner controls. From the token's first descendant of
		/// type T, focus returns to the text with the caret at the token; from any other element,
		/// normal backward focus movement applies.
		/// </summary>
		public void MoveFocusPrev<T>(T innerElement) where T : UIElement
		{
			var tokenContainer = this.FindTokenContainerByInnerElement(innerElement);
			this.MoveFocusPrev(innerElement, tokenContainer);
		}

		public void MoveFocusPrev<T>(T innerElement, TokenViewContainer tokenContainer) where T : UIElement
		{
			if (tokenContainer.Child.FindFirstMostImmediateVisualDescendant<T>() == innerElement)
			{
				this.TryFocusBeforeTokenContainer(tokenContainer);
			}
			else
			{
				innerElement.MoveFocusPrev();
			}
		}

		public void MoveFocusNext<T>(T innerElement) where T : UIElement
		{
			var tokenContainer = this.FindTokenContainerByInnerElement(innerElement);
			this.MoveFocusNext(innerElement, tokenContainer);
		}

		/// <summary>
		/// Mirrors MoveFocusPrev: from the token's last descendant of type T, focus returns to the
		/// text at the token's end; otherwise focus moves forward normally.
		/// </summary>
		public void MoveFocusNext<T>(T innerElement, TokenViewContainer tokenContainer) where T : UIElement
		{
			if (tokenContainer.Child.FindLastMostImmediateVisualDescendant<T>() == innerElement)
			{
				this.TryFocusAfterTokenContainer(tokenContainer);
			}
			else
			{
				innerElement.MoveFocusNext();
			}
		}

		/// <summary>
		/// Returns false when the token has no child, no focusable Control, or the control refuses
		/// focus.
		/// </summary>
		protected virtual bool TryFocusTokenContainerFirstInnerControl(TokenViewContainer tokenContainer)
		{
			if (tokenContainer.Child == null)
				return false;

			var innerControl = tokenContainer.Child.FindFirstMostImmediateVisualDescendant<Control>(x => x.Focusable);

			if (innerControl != null && innerControl.Focus())
				return true;

			return false;
		}

		protected virtual bool TryFocusTokenContainerLastInnerControl(TokenViewContainer tokenContainer)
		{
			if (tokenContainer.Child == null)
				return false;

			var innerControl = tokenContainer.Child.FindLastMostImmediateVisualDescendant<Control>(x => x.Focusable);

			if (innerControl != null && innerControl.Focus())
				return true;

			return false;
		}

		/// <summary>
		/// The RichTextBox must accept focus before the caret can be placed at the container's
		/// content start; false means focus and caret are unchanged.
		/// </summary>
		private bool TryFocusBeforeTokenContainer(TokenViewContainer tokenContainer)
		{
			if (!this.Focus())
				return false;

			this.CaretPosition = tokenContainer.ContentStart;
			return true;
		}

		private bool TryFocusAfterTokenContainer(TokenViewContainer tokenContainer)
		{
			if (!this.Focus())
				return false;

			this.CaretPosition = tokenContainer.ContentEnd;
			return true;
		}

		/// <summary>
		/// Finds the inner element whose Name matches the saved part name and focuses it. A
		/// negative caret index, which GetEditPosition gives for anything but a TextBox, stops
		/// there; a TextBox also gets keyboard focus and its caret restored.
		/// </summary>
		protected virtual void FocusReplacedTokenEditPosition(TokenViewContainer tokenContainer, string partName, int caretIndex)
		{
			if (string.IsNullOrEmpty(partName))
				return;

			var innerPart = tokenContainer.Child.FindFirstMostImmediateVisualDescendant<FrameworkElement>(x => x.Name == partName);
			if (innerPart == null)
				return;

			(innerPart as IInputElement)?.Focus();
			if (caretIndex < 0)
				return;

			if (innerPart is TextBox innerTextBox)
			{
				Keyboard.Focus(innerTextBox);
				innerTextBox.CaretIndex = caretIndex;
			}
		}

		private void BeginSuppressTextChangedHandling()
		{
			this.TextChanged -= this.OnTextChanged;
		}

		private void EndSuppressTextChangedHandling()
		{
			this.TextChanged += this.OnTextChanged;
		}

		/// <summary>
		/// Walks up from the inner element until it reaches one of the containers' children;
		/// returns null when the element is not inside any token.
		/// </summary>
		public TokenViewContainer FindTokenContainerByInnerElement(DependencyObject inner)
		{
			var tokenContainerVisualChildren = this.TokenViewContainers.Select(x => x.Child).ToList();
			var tokenContainerVisualChild = inner.FindVisualAncestor<UIElement>(x => tokenContainerVisualChildren.Contains(x));

			return this.TokenViewContainers.FirstOrDefault(x => x.Child == tokenContainerVisualChild);
		}

		public TokenViewContainer FindTokenContainerByToken(object token)
		{
			// Uses reference equality on object, so a distinct token that merely compares equal is
			// not found.
			return this.TokenViewContainers.FirstOrDefault(x => x.Token == token);
		}

		/// <summary>
		/// Returns the container's position in document order, or -1 when it is not in the
		/// document.
		/// </summary>
		private int FindIndexInView(TokenViewContainer tokenContainer)
		{
			var tokenContainers = this.FindTokenViewContainers();
			return tokenContainers.IndexOf(tokenContainer);
		}

		private List<TokenViewContainer> FindTokenViewContainers()
		{
			return this.Document.Blocks.SelectMany(block => FindTokenViewContainers(block)).ToList();
		}

		/// <summary>
		/// Recurses through table cells and list items; in a paragraph only containers that are
		/// direct inlines are found. Any other block type, such as a Section, throws.
		/// </summary>
		private static IEnumerable<TokenViewContainer> FindTokenViewContainers(Block block)
		{
			if (block is Table table)
				return table.RowGroups.SelectMany(x => x.Rows).SelectMany(x => x.Cells).SelectMany(x => x.Blocks).SelectMany(innerBlock => FindTokenViewContainers(innerBlock));
			if (block is Paragraph paragraph)
				return paragraph.Inlines.OfType<TokenViewContainer>();
			if (block is List list)
				return list.ListItems.SelectMany(listItem => listItem.Blocks.SelectMany(innerBlock => FindTokenViewContainers(innerBlock)));

			throw new InvalidOperationException("Cannot find tokens in block type: " + block.GetType()?.ToString());
		}

		/// <summary>
		/// Reads the focused element in the focus scope of the token's child and returns its Name
		/// with the TextBox caret index, or -1 for other elements; null when nothing is focused or
		/// the focused element is not a FrameworkElement.
		/// </summary>
		protected virtual Tuple<string, int> GetEditPosition(TokenViewContainer tokenContainer)
		{
			if (!(FocusManager.GetFocusedElement(FocusManager.GetFocusScope(tokenContainer.Child)) is FrameworkElement focusedInner))
				return null;

			var partName = focusedInner.Name;
			if (focusedInner is TextBox focusedInnerTextBox)
			{
				return Tuple.Create(partName, focusedInnerTextBox.CaretIndex);
			}
			else
			{
				return Tuple.Create(partName, -1);
			}
		}
	}
}
