/*
 * Gives an editing dialog for a string that mixes literal text with %(...) tokens, held in a rich
 * text box, plus a separate regex pattern text box. In rich mode each token is a Hyperlink: its
 * visible text is a display name and its Tag holds the raw token string.
 * RevertToHyperlinkByDocument builds that form from plain text through generated XAML, and
 * ShowTokenValueNameInStr turns it back by writing each Tag over its link. Selection changes run
 * GetHyperlinksFromSelection, which recolours links, snaps the selection to link edges and pushes
 * the selected tokens and tag into the view model; edits in formattedTxt write back into that tag.
 * The plain text checkbox switches between the two forms, and OK stores the raw-token string in
 * the view model's InputText.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;

using Obnevio.Connector.Token;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Dialogs.ViewModel;

using System.IO;
using System.Windows.Markup;
using System.Security;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Interaction logic for LFCTokenDialog.xaml
    /// </summary>
    public partial class LFCTokenDialog : Window
    {
        #region Fields

        /// <summary>
        /// View model set once in the constructor and used as DataContext; it also supplies the
        /// token substituter, the unknown token set and the token list used below.
        /// </summary>
        private readonly LFCTokenDialogViewModel _viewModel;
        /// <summary>
        /// Colour names are passed as strings to ApplyPropertyValue and written into XAML
        /// attributes, where WPF converts them to brushes.
        /// </summary>
        private const string ValidTokenForeground = "Black";
        private const string InvalidTokenForeground = "Black";
        /// <summary>
        /// Used for a selected link whose display text is in Model.UnknownTokens.
        /// </summary>
        private const string InvalidTokenSelectedForeground = "Red";
        /// <summary>
        /// Hover and selected colour for known tokens.
        /// </summary>
        private const string TabBlue = "RoyalBlue";
        private const string FontForeground = "Black";

        /// <summary>
        /// Prefix of entry token names; FieldTokenGroupId extends it, so GetTokenNameFromStr tests
        /// the field prefix only inside the entry branch.
        /// </summary>
        private const string EntryTokenGroupId = "LFCEntryToken_";
        private const string FieldTokenGroupId = "LFCEntryToken_Field_";

        /// <summary>
        /// Closing characters; after a regex helper is inserted, the caret steps back over each
        /// trailing one so it lands inside the brackets.
        /// </summary>
        private static HashSet<char> EndCharList = new HashSet<char>() { '>', '}', ')', ']' };

        #endregion
        #region Properties

        internal LFCTokenDialogViewModel Model
        {
            get { return _viewModel; }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Builds the window from XAML, mirrors the layout for right-to-left UI cultures, and binds
        /// to the given view model.
        /// </summary>
        internal LFCTokenDialog(LFCTokenDialogViewModel model)
        {
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = FlowDirection.RightToLeft;

            _viewModel = model;
            this.DataContext = model;
        }
        #endregion

        #region Event Handlers

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            TextRange tr = new TextRange(InputTextbox.Document.ContentStart, InputTextbox.Document.ContentEnd);
            // ShowTokenValueNameInStr rewrites each link's text to its Tag, so InputText receives
            // raw token strings rather than display names.
            _viewModel.InputText = ShowTokenValueNameInStr();
            // Setting DialogResult on a window shown modally closes it and reports acceptance.
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Saved text holds raw tokens; it goes in as plain text first because
            // RevertToHyperlinkByDocument reads the current document text.
            if (!String.IsNullOrEmpty(_viewModel.InputText))
            {
                InputTextbox.Document.ContentStart.InsertTextInRun(_viewModel.InputText);
                var tokenHyperlinkedXaml = RevertToHyperlinkByDocument();
                // The XAML string is encoded as UTF-16 bytes and parsed into a new FlowDocument,
                // which replaces the box's document.
                using (MemoryStream stream = new MemoryStream(new UnicodeEncoding().GetBytes(tokenHyperlinkedXaml)))
                {
                    InputTextbox.Document = XamlReader.Load(stream) as System.Windows.Documents.FlowDocument;
                }
            }

            InputTextbox.CaretPosition = InputTextbox.Document.ContentEnd;
           
            InputTextbox.Focus();
        }


        /// <summary>
        /// Converts the document back to raw form in place: each Hyperlink met while stepping one
        /// position at a time gets its inlines replaced by its Tag, then the whole text is
        /// returned. The visible document changes as a side effect. Example: "Hi " plus a link
        /// showing a display name tagged "%(Datetime)" returns "Hi %(Datetime)".
        /// </summary>
        public string ShowTokenValueNameInStr()
        {
            TextPointer tp = InputTextbox.Document.ContentStart;
            FlowDocument paragraph = InputTextbox.Document;
            StringBuilder textStr = new StringBuilder();
            // The null check stops the walk if GetPositionAtOffset steps past the document.
            while (tp != paragraph.ContentEnd && tp != null)
            {
                if (IsHyperlink(tp))
                {                    
                    Hyperlink link = tp.Parent as Hyperlink;
                    string tokenValueName = link.Tag.ToString();
                    link.Inlines.Clear();
                    link.Inlines.Add(tokenValueName);
                    // Jump to the link end so the tag text just inserted is not inspected again.
                    tp = link.ContentEnd;
                }

                // At the document end no step is taken, and the loop condition ends the walk.
                if(tp != paragraph.ContentEnd)
                    tp = tp.GetPositionAtOffset(1, LogicalDirection.Forward);                
            }
            var tr = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);
            // FlowDocument text ends with a paragraph break, so trailing CR and LF are trimmed.
            return tr.Text.TrimEnd(new char[] { '\r', '\n' } );
        }

        /// <summary>
        /// Builds the same raw string as ShowTokenValueNameInStr without touching the document. It
        /// appends the plain text from curPosition to just before each link, then that link's Tag,
        /// and finally the text after the last link. curPosition marks the start of text not yet
        /// copied.
        /// </summary>
        public string GetTokenEntireString()
        {
            TextPointer tp = InputTextbox.Document.ContentStart;
            FlowDocument paragraph = InputTextbox.Document;
            StringBuilder textStr = new StringBuilder();
            TextPointer curPosition = InputTextbox.Document.ContentStart;
            TextPointer selectEnd = InputTextbox.Document.ContentStart;
            while (tp != paragraph.ContentEnd && tp != null)
            {
                if (IsHyperlink(tp))
                {
                    // One step back from the first position inside the link gives the end of the
                    // text before it.
                    selectEnd = tp.GetPositionAtOffset(1, LogicalDirection.Backward);
                    
                    if (selectEnd != null)
                        textStr.Append(new TextRange(curPosition, selectEnd).Text);

                    Hyperlink link = tp.Parent as Hyperlink;
                    string tokenValueName = link.Tag.ToString();
                    textStr.Append(tokenValueName);
                    tp = link.ContentEnd;
                    curPosition = link.ContentEnd;

                    // Skip the link's closing boundary so the next plain span starts after it.
                    if (curPosition != paragraph.ContentEnd)
                        curPosition = tp.GetPositionAtOffset(1, LogicalDirection.Forward);
                }

                if (tp != paragraph.ContentEnd)
                    tp = tp.GetPositionAtOffset(1, LogicalDirection.Forward);
            }

            selectEnd = paragraph.ContentEnd;

            // Append the text after the last link, unless the walk already reached the document
            // end.
            if((curPosition.CompareTo(selectEnd) !=0))
                textStr.Append(new TextRange(curPosition, selectEnd).Text);

            return textStr.ToString().TrimEnd(new char[] { '\r', '\n' });
        }

        /// <summary>
        /// True when the pointer's parent element is a Hyperlink, meaning the position lies inside
        /// a token link; a null pointer gives false.
        /// </summary>
        public bool IsHyperlink(TextPointer tp)
        {
            if (tp != null)
            {
                Hyperlink link = tp.Parent as Hyperlink;
                if (link != null)
                    return true;               
            }

            return false;
        }

        private void pickTokenBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the token menu as a popup below its button.
            pickTokenCnt.PlacementTarget = (UIElement)pickTokenBtn;
            pickTokenCnt.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            pickTokenCnt.IsOpen = true;
        }

        private void regPatternBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same popup placement, for the regex helper menu.
            regPatternCnt.PlacementTarget = (UIElement)regPatternBtn;
            regPatternCnt.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            regPatternCnt.IsOpen = true;
        }

        /// <summary>
        /// Inserts the clicked regex helper's Value into regTxt, replacing the selection if there
        /// is one, else at the caret.
        /// </summary>
        private void regPatternCnt_ItemClicked(Object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            if (mnu == null)
                return;
            
            var regPattern = mnu.CommandParameter as LFCRegPattern;
            if (regPattern == null) return;

            var itemValue = regPattern.Value;
            if (!string.IsNullOrEmpty(itemValue))
            {
                var selection = regTxt.SelectedText;
                if (!string.IsNullOrEmpty(selection))
                {
                    regTxt.SelectedText = itemValue;
                    // The end is read after the replacement; the selection is then collapsed and
                    // the caret put there, so typing continues after the inserted value.
                    var selectionEnd = regTxt.SelectionStart + regTxt.SelectionLength;
                    regTxt.Select(0, 0);
                    regTxt.CaretIndex = selectionEnd;
                }
                else
                {
                    // Example: caret at 3 and a value of length 4 leave the caret at 7, right
                    // after the insert.
                    var selectionStart = regTxt.CaretIndex;
                    // Reassigning Text moves the caret, so its position is saved first and
                    // restored.
                    regTxt.Text = regTxt.Text.Insert(regTxt.CaretIndex, itemValue);
                    regTxt.CaretIndex = selectionStart + itemValue.Length;
                }

                // Option helpers leave the caret after the value; other helpers move it back once
                // per trailing closing character. Example: a value ending in "[]" moves it back
                // one, between the brackets; "(?<n>)" moves it back two, so it lands after n.
                if (!LFCRegPattern.GetOptionRegPatternHelpers().Contains(regPattern))
                {                    
                    for (int index = itemValue.Length - 1; index >= 0; index--)
                    {
                        if (EndCharList.Contains(itemValue[index]))
                        {
                            regTxt.CaretIndex--;
                        }
                        else
                        {
                            //Stop the loop once meeting other chars.
                            break;
                        }
                    }
                }

                regTxt.Focus();
            }
        }

        /// <summary>
        /// Puts the clicked token at the selection or caret: its ValueName in plain mode, or its
        /// DisplayName wrapped in a tagged Hyperlink in rich mode.
        /// </summary>
        private void pickTokenCnt_ItemClicked(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            if (mnu == null)
                return;

            var token = mnu.CommandParameter as LFCTokenItem;
            if (token == null) return;

            if (token == null || token.ValueName == null)
                return;

            string selection = InputTextbox.Selection.Text;
            if (!string.IsNullOrEmpty(selection))
            {
                InputTextbox.Selection.Text = Model.ShowTokenAsPlain ? token.ValueName : token.DisplayName;
            }
            else
            {
                TextPointer intPtr = InputTextbox.CaretPosition;
                // Collapse the selection at the caret so setting Text inserts there; afterwards
                // the selection spans the inserted text, which the hyperlink step below relies on.
                InputTextbox.Selection.Select(intPtr, intPtr);
                InputTextbox.Selection.Text = Model.ShowTokenAsPlain ? token.ValueName : token.DisplayName;
            }

            if (!Model.ShowTokenAsPlain)
            {
                // CanShowResult stays false while the link is built and the selected token list is
                // refreshed, then is set true again.
                Model.CanShowResult = false;
                TextPointer selectStart = InputTextbox.Selection.Start;
                TextPointer selectEnd = InputTextbox.Selection.End;
                // The link's Tag keeps the ValueName, so later conversions recover the raw token.
                AddTokenHyperlink(token.ValueName, selectStart, selectEnd);

                Model.CurSelectedTokenInRTB = GetHyperlinksFromSelection();
                Model.CanShowResult = true;
            }

            InputTextbox.Focus();
            
        }

        /// <summary>
        /// Wraps the range in a new Hyperlink tagged with the raw token name; if construction
        /// throws, the exception is swallowed and null is returned, leaving the text plain.
        /// </summary>
        private Hyperlink AddTokenHyperlink(string tokenValueName, TextPointer startTP, TextPointer endTP)
        {
            Hyperlink hyperlink = null;

            try
            {
                hyperlink = new Hyperlink(startTP, endTP);
                hyperlink.IsEnabled = true;
                hyperlink.Tag = (object)tokenValueName;
            }
            catch
            {
            }

            return hyperlink;
        }

        /// <summary>
        /// Selects the whole clicked hyperlink and moves the caret to its end.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Hyperlink_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            InputTextbox.CaretPosition = link.ContentEnd;
            InputTextbox.Selection.Select(link.ContentStart, link.ContentEnd);
            InputTextbox.Focus();
            // Marking the event handled stops it from bubbling on to the rich text box.
            e.Handled = true;
        }

        /// <summary>
        /// Method for changing state from normal to hover state.
        /// Defines a new character formatting, changes color and adds underline.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Hyperlink_MouseEnter(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            TextRange tr = new TextRange(link.ContentStart, link.ContentEnd);

            // A link inside the selection keeps the colours GetHyperlinksFromSelection gave it,
            // though the hand cursor is still set.
            if (IsHyperlinkSelected(link))
                return;
            tr.ApplyPropertyValue(TextElement.ForegroundProperty, TabBlue);
            tr.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
        }

        /// <summary>
        /// Method for changing state from hover back to normal state.
        /// Resets the cursor and the text color.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Hyperlink_MouseLeave(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            // Only the foreground is reset here; the underline added on enter stays.
            Mouse.OverrideCursor = null;
            TextRange tr = new TextRange(link.ContentStart, link.ContentEnd);

            if (IsHyperlinkSelected(link))
                return;

            tr.ApplyPropertyValue(TextElement.ForegroundProperty, FontForeground);
        }

        /// <summary>
        /// True when the link's content lies inside the current selection; the second clause makes
        /// the same test with the selection ends swapped.
        /// </summary>
        private bool IsHyperlinkSelected(Hyperlink link)
        {
            TextPointer selectStart = InputTextbox.Selection.Start;
            TextPointer selectEnd = InputTextbox.Selection.End;

            if (selectStart != null && selectEnd != null)
                if ((link.ContentStart.CompareTo(selectStart) >= 0 && link.ContentEnd.CompareTo(selectEnd) <= 0) ||
                    (link.ContentStart.CompareTo(selectEnd) >= 0 && link.ContentEnd.CompareTo(selectStart) <= 0))
                    return true;

            return false;
        }

        /// <summary>
        /// Switches to plain mode: the raw token string replaces the whole document as one run, and
        /// the test result is computed from it.
        /// </summary>
        private void chk_plainTxt_Checked(Object sender, RoutedEventArgs e)
        {
            // ShowTokenValueNameInStr rewrites the document in place, but that has no effect here
            // because the blocks are cleared next.
            string tokenName = ShowTokenValueNameInStr();
            InputTextbox.Focus();
            InputTextbox.Document.Blocks.Clear();
            InputTextbox.Document.ContentStart.InsertTextInRun(tokenName);
            InputTextbox.Selection.Select(InputTextbox.Document.ContentEnd, InputTextbox.Document.ContentEnd);
            Model.UpdateTestResult(tokenName);
        }

        /// <summary>
        /// Back to rich mode: clears the test result and rebuilds token links from the current
        /// plain text, as Window_Loaded does.
        /// </summary>
        private void chk_plainTxt_Unchecked(Object sender, RoutedEventArgs e)
        {
            InputTextbox.Focus();
            Model.TestResult = "";

            var tokenHyperlinkedXaml = RevertToHyperlinkByDocument();
            using (MemoryStream stream = new MemoryStream(new UnicodeEncoding().GetBytes(tokenHyperlinkedXaml)))
            {
                InputTextbox.Document = XamlReader.Load(stream) as System.Windows.Documents.FlowDocument;
            }

            InputTextbox.Selection.Select(InputTextbox.Document.ContentEnd, InputTextbox.Document.ContentEnd);
        }

        #region Generate RichText From Tokens

        /// <summary>
        /// Load the text in RTB and find the updated tokens in RTB's document and returns as 
        /// the format of def(Xaml) or as family tree. It includes both text and element nodes.
        /// </summary>
        /// <returns></returns>
        private string RevertToHyperlinkByDocument()
        {
            TextRange tr = new TextRange(InputTextbox.Document.ContentStart, InputTextbox.Document.ContentEnd);
            // Works on the document text with the trailing paragraph break trimmed, so token
            // positions match tokenFormat indexes.
            var tokenFormat = tr.Text.TrimEnd(new char[] { '\r', '\n' }); ;

            IList<KeyValuePair<string, int>> tokens = new List<KeyValuePair<string, int>>();
            // Only the out list is used; each entry pairs a token string found with its start
            // index in tokenFormat.
            Model.TokenSubstituter.SubstituteTokens(tokenFormat, out tokens, false);
            
            StringBuilder tokenHyperlinkedXaml = new StringBuilder(tokenFormat.Length);
            tokenHyperlinkedXaml.Append(@"<FlowDocument xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">");
            tokenHyperlinkedXaml.Append(@"<Paragraph>");

            // Text segments and links are appended alternately, which needs the tokens in
            // ascending, non-overlapping order; otherwise a Substring length goes negative and
            // throws. Example: "Hi %(Datetime) x" with one token at 3 of length 11 gives escaped
            // "Hi ", then a link; tBegin becomes 14, and with index 15 the tail " x" is copied.
            int tokenCount = tokens.Count;
            int tBegin = 0;
            int curPos = 0;
            int index = tokenFormat.Length - 1;
            if (tokenCount > 0)
            {                
                for (int i = 0; i < tokenCount; i++)
                {
                    var tokenStr = tokens[i].Key;
                    var tokenPos = tokens[i].Value;
                    curPos = tokenPos;
                    tokenHyperlinkedXaml.Append(UpdateInputTxtToXaml(tokenFormat.Substring(tBegin, curPos - tBegin)));                    
                    // The link shows the display name and keeps the exact source substring as its
                    // Tag.
                    tokenHyperlinkedXaml.Append(UpdateInputTxtToHyperlinkXaml(GetTokenNameFromStr(tokenStr), tokenFormat.Substring(tokenPos, tokenStr.Length)));
                    tBegin = tokenPos + tokenStr.Length;
                }
            }
            

            // Copies any text after the last token. With no tokens, tBegin is 0 and the whole text
            // is copied; empty text copies nothing because index is -1.
            if (tBegin <= index)
                tokenHyperlinkedXaml.Append(UpdateInputTxtToXaml(tokenFormat.Substring(tBegin, index - tBegin + 1)));

            tokenHyperlinkedXaml.Append(@"</Paragraph>");
            tokenHyperlinkedXaml.Append(@"</FlowDocument>");
            // CRLF in the text becomes LineBreak elements, so the single paragraph keeps its line
            // structure.
            return tokenHyperlinkedXaml.ToString().Replace("\r\n", "<LineBreak/>");
        }

        private string UpdateInputTxtToXaml(string inputTxt)
        {
            // Escapes XML special characters so literal text can't break the generated XAML.
            inputTxt = SecurityElement.Escape(inputTxt);
            StringBuilder inputTxtToXaml = new StringBuilder();
            inputTxtToXaml.Append(inputTxt);
            return inputTxtToXaml.ToString();
        }

        /// <summary>
        /// Builds a Hyperlink element whose content is the display name and whose Tag is the raw
        /// token string; all three values are XML-escaped before they are placed in attributes and
        /// content.
        /// </summary>
        private string UpdateInputTxtToHyperlinkXaml(string inputTxt, string uri)
        {
            string foreground = ValidTokenForeground;
            // Unknown tokens are matched by display name, the same text GetHyperlinksFromSelection
            // checks later.
            if (Model.UnknownTokens.Contains(inputTxt))
                foreground = InvalidTokenForeground;

            //Scrub inputs
            inputTxt = SecurityElement.Escape(inputTxt);
            foreground = SecurityElement.Escape(foreground);
            uri = SecurityElement.Escape(uri);

            StringBuilder inputTxtToXaml = new StringBuilder();
            inputTxtToXaml.Append(@"<Hyperlink Tag=""");
            inputTxtToXaml.Append(uri);
            inputTxtToXaml.Append(@""" Foreground=""");
            inputTxtToXaml.Append(foreground);
            inputTxtToXaml.Append(@""">");
            inputTxtToXaml.Append(inputTxt);
            inputTxtToXaml.Append(@"</Hyperlink>");
        

            return inputTxtToXaml.ToString();
        }

        /// <summary>
        /// Pulls the name out of a token string of the form %(Name) or %(Name;...), then maps it to
        /// a display name unless escapeSpecialTokens is false. Returns null for empty input or when
        /// the pattern finds no match.
        /// </summary>
        public string GetTokenNameFromStr(string tokenStr, bool escapeSpecialTokens = true)
        {
            if (string.IsNullOrEmpty(tokenStr))
                return null;

            string tokenPattern;
            // A semicolon anywhere selects the pattern that ends at the first semicolon, so
            // "%(A;B)" yields "A"; otherwise the name runs to the first ")".
            if (tokenStr.Contains(";"))
                tokenPattern = @"%\((?<TokenName>[^;]*?);";
            else
                tokenPattern = @"%\((?<TokenName>[^\)]*?)\)";

            var tokenRegex = new Regex(tokenPattern);
            var match = tokenRegex.Match(tokenStr);
            if (!match.Success)
                return null;

            string tokenName = match.Groups["TokenName"].Value;

            if (escapeSpecialTokens)
            {
                // This table is used to get DisplayName form the tokenName if this tokenNames special tokens.
                if (string.Equals(tokenName, "LFCTokenWinAcct", StringComparison.OrdinalIgnoreCase))
                {
                    tokenName = Obnevio.Connector.Properties.Resources.LFCTokenDisplayName_LFCTokenWinAcct;
                }
                else if (string.Equals(tokenName, "Datetime", StringComparison.OrdinalIgnoreCase))
                {
                    tokenName = Obnevio.Connector.Properties.Resources.LFCSystemToken_Datetime_DisplayName;
                }
                else if (tokenName.StartsWith(EntryTokenGroupId))
                {
                    // Field tokens: the full %(name) string is looked up case-insensitively in
                    // AllTokens to get its display name; if it is absent, the unescaped part after
                    // the field prefix is used.
                    if (tokenName.StartsWith(FieldTokenGroupId))
                    {
                        string shortName = LFCEntryToken.UnEscapeField(tokenName.Substring(FieldTokenGroupId.Length));
                        string fullTokenString = string.Format(@"%({0})", tokenName);

                        var correspondingToken = _viewModel.AllTokens.FirstOrDefault(t => string.Equals(t.ValueName, fullTokenString, StringComparison.InvariantCultureIgnoreCase));
                        if (correspondingToken != null)
                        {
                            tokenName = correspondingToken.DisplayName;
                        }
                        else
                        {
                            tokenName = shortName;
                        }
                    }
                    else
                    {
                        // Other entry tokens map to the bare enum member name when the name equals
                        // the prefix plus a member of LFCEntryTokenType, compared
                        // case-sensitively; unmatched names stay as they are.
                        string[] entryTokenNames = Enum.GetNames(typeof(LFCEntryTokenType));
                        foreach (string value in entryTokenNames)
                        {
                            if (string.Equals(tokenName, string.Format(@"{0}{1}", EntryTokenGroupId, value)))
                            {
                                tokenName = value;
                                break;
                            }
                        }
                    }
                }
            }
            return tokenName;
        }

        #endregion

        #region Change Hyperlink Attributes ContentEnd, FormattedTokenStr, TestResult in OK button 
        /// <summary>
        /// Whenever mouse selection in RTB change, the Texts format of the 
        /// selected Hyperlinks will be changed to blue + udnerline.
        /// 
        /// Also, it will generating a List of hyperlink tag and 
        /// test result str based on selected hyperlinks.
        /// 
        /// It will also get the whole regex formatted string that within the whole blue hyperlinks.
        /// 
        /// Special feature: when part of the hyperlink is selected, the hyperlink will becomes
        /// normal unselected color, and the selection will be readjusted to the whole hyperlink
        /// </summary>
        private void InputTextbox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Refreshes link highlighting and the selected token list on every selection change; a
            // selection adjusted inside that call fires this handler again.
            Model.CurSelectedTokenInRTB = GetHyperlinksFromSelection();
        }

        /// <summary>
        /// Finder the hyperlinks in selection of RTB, and change the texts formats of them to blue, with underline 
        /// Also, it generates a list of selectedtoken names.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetHyperlinksFromSelection()
        {
            TextRange tr = new TextRange(InputTextbox.Document.ContentStart, InputTextbox.Document.ContentEnd);
            // Every run is first reset to the normal colour, so only links in the current
            // selection end up highlighted.
            tr.ApplyPropertyValue(TextElement.ForegroundProperty, ValidTokenForeground);
            List<string> selectedHyperlinks = new List<string>();
            TextPointer tp = InputTextbox.Selection.Start;
            bool isHyperlinkSelected = false;

            // Walks forward one position at a time from the selection start; each link reached has
            // its text recorded and is coloured blue, or red for unknown tokens, and underlined.
            while (tp != null && tp.CompareTo(InputTextbox.Selection.End) <= 0)
            {
                if (IsHyperlink(tp) == true)
                {
                    // This is true only for the first link found, so FormattedTokenStr shows a Tag
                    // only while a single link is selected and is cleared once more are found.
                    isHyperlinkSelected = selectedHyperlinks.Count == 0;
                    Hyperlink link = tp.Parent as Hyperlink;
                    selectedHyperlinks.Add(new TextRange(link.ContentStart, link.ContentEnd).Text);
                    // Skip to the link end so the same link is not counted twice.
                    tp = link.ContentEnd;
                    TextRange hyperlinkTR = new TextRange(link.ContentStart, link.ContentEnd);
                    if (!Model.UnknownTokens.Contains(hyperlinkTR.Text))
                    {
                        hyperlinkTR.ApplyPropertyValue(TextElement.ForegroundProperty, TabBlue);
                        hyperlinkTR.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                    }
                    else
                    {
                        hyperlinkTR.ApplyPropertyValue(TextElement.ForegroundProperty, InvalidTokenSelectedForeground);
                        hyperlinkTR.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                    }
                        
                    if (isHyperlinkSelected)
                        Model.FormattedTokenStr = link.Tag.ToString();
                    else
                        Model.FormattedTokenStr = "";
                    
                    // If the selection ends inside or at this link, its end is widened to the link
                    // end; else, if it starts inside the link, its start is widened to the link
                    // start. Either case returns after this link, so a partly selected link
                    // becomes fully selected.
                    if (InputTextbox.Selection.End.CompareTo(link.ContentEnd) <= 0)
                    {
                        InputTextbox.Selection.Select(InputTextbox.Selection.Start, link.ContentEnd);
                        return selectedHyperlinks;
                    }
                    else if (InputTextbox.Selection.Start.CompareTo(link.ContentStart) >= 0)
                    {
                        InputTextbox.Selection.Select(link.ContentStart, InputTextbox.Selection.End);
                        return selectedHyperlinks;
                    }
                }

                // Stepping past the document end gives null, which ends the loop.
                if (tp.CompareTo(InputTextbox.Selection.End) <= 0)
                    tp = tp.GetPositionAtOffset(1, LogicalDirection.Forward);
                else
                    break;
            }

            return selectedHyperlinks;
        }

        /// <summary>
        /// This will be called when the regexPattern changes, and before OK button clicked
        /// </summary>
        internal void UpdateHyperlinkWhenRegModify()
        {
            TextPointer tp = InputTextbox.Selection.Start;
            // tp finds the selected text in each iteration, if selection contains multipel hyperlinks, break out from while
            // if selection doesn't contain hyperlink, while loop will not be ran
            while (tp != null && tp.CompareTo(InputTextbox.Selection.End) <= 0)
            {
                if (IsHyperlink(tp) == true)
                {
                    Hyperlink link = tp.Parent as Hyperlink;
                    // Only the first link inside the selection receives the edited pattern as its
                    // new Tag.
                    link.Tag = (object)Model.FormattedTokenStr;
                    break;
                }

                if (tp.CompareTo(InputTextbox.Selection.End) <= 0)
                    tp = tp.GetPositionAtOffset(1, LogicalDirection.Forward);
                else
                    break;
            }
        }
    
        // called when the content of formattedTxt changed     
        private void formattedTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text is skipped, so clearing the box leaves the link's Tag unchanged.
            if (!string.IsNullOrEmpty(formattedTxt.Text))
                UpdateHyperlinkWhenRegModify();
        }        
        #endregion

        private void InputTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Handled here, so LostFocus from the box does not bubble further.
            e.Handled = true;
        }

        private void InputTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Edits recompute the test result only in plain mode; in rich mode the handler returns
            // at once.
            if (chk_plainTxt.IsChecked != true)
                return;

            if (chk_plainTxt.IsChecked == true)
                Model.UpdateTestResult(new TextRange(InputTextbox.Document.ContentStart, InputTextbox.Document.ContentEnd).Text);
        }

        #region Helpers

        /// <summary>
        /// Fills the field token submenu with its children, filtered by the submenu's search box
        /// text; any other menu item is left unchanged.
        /// </summary>
        private void OnMenuOpening(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null) return;

            var token = menuItem.CommandParameter as LFCTokenItem;
            if (token == null) return;

            if (token == null || token.DisplayName != Obnevio.Connector.Properties.Resources.LFCToken_Field_DisplayName || token.Children == null) return;

            var tokens = token.Children.ToList();
            tokens = this.FilterTokens(tokens, token.SearchBox.SearchText);

            // With no matches, one placeholder item shows the no-result message containing the
            // search text.
            if(tokens.Count == 0)
            {
                tokens = new List<LFCTokenItem>()
                {
                    new LFCTokenItem(string.Format(Obnevio.Connector.Properties.Resources.LFCToken_Field_NoSearchResult,token.SearchBox.SearchText), null)
                };
            }

            menuItem.ItemsSource = tokens;
        }

        /// <summary>
        /// Case-insensitive substring match on DisplayName; for example, the search "nam" keeps
        /// "Name" and "Full Name". The list comes back untouched when it is empty, when the search
        /// is empty, or when it holds only the need-load placeholder.
        /// </summary>
        private List<LFCTokenItem> FilterTokens(List<LFCTokenItem> originTokens, string searchString)
        {
            if (originTokens.Count == 0 || string.IsNullOrEmpty(searchString))
            {
                return originTokens;
            }
            else if (originTokens.Count == 1 && originTokens[0].DisplayName == Obnevio.Connector.Properties.Resources.LFCToken_Field_NeedLoad)
            {
                return originTokens;
            }
            else
            {
                var returnTokens = originTokens.Where(x => x.DisplayName.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList();
                return returnTokens;
            }
        }

        private void SearchBox_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the right-button release handled so it does not bubble up from the search box.
            e.Handled = true;
        }

        private void OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // While keyboard focus is inside the token menu, handling the preview event cancels
            // the focus change, so focus stays in the menu.
            if (this.pickTokenCnt.IsKeyboardFocusWithin)
            {
                e.Handled = true;
            }
        }
        #endregion

        #endregion
    }
}
