/*
 * Lets the user pick a window on screen and describe it with match patterns before it is analyzed.
 * The windowFinder control raises PropertiesCollected with the picked window's details. These are
 * copied into the view model's Model, and then the model's layout and instructions are refreshed.
 * Two pattern menus insert ready-made snippets into the regTxt and regWinTitle boxes. OK runs the
 * asynchronous AnalyzeWindowElement; while it runs, the Cancel button is disabled and closing is
 * refused, and a successful result sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Utils;
using Obnevio.Connector.WindowFinder;

namespace Obnevio.Connector.Dialogs
{
    public partial class CALDADORReadCtrlDialog : Window
    {
        /// <summary>
        /// Its token is passed to each AnalyzeWindowElement call started by the OK button.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// These are closing characters. After a pattern is inserted, the caret is stepped back
        /// over any trailing run of them, so the user keeps typing inside the brackets.
        /// </summary>
        private static readonly HashSet<char> EndCharList = new HashSet<char>() { '>', '}', ')', ']' };
        /// <summary>
        /// True only between PreAnalyzeWork and PostAnalyzeWork; OnReadCtrlDialogClosing reads it
        /// to block closing.
        /// </summary>
        private bool _isAnalyzing;
        public CALDADORReadCtrlDialog()
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            this.windowFinder.PropertiesCollected += windowFinder_PropertiesCollected;
            this._isAnalyzing = false;
        }

        private void windowFinder_PropertiesCollected(object sender, PropertiesCollectedEventArgs e)
        {
            // Windows flagged IsSelf are skipped, so picking this dialog itself leaves the model
            // unchanged.
            if (!e.Info.IsSelf)
            {
                CALDADORReadCtrlDialogViewModel viewModel = (CALDADORReadCtrlDialogViewModel)this.DataContext;
                // Both branches pass the same values. When the user is editing an application
                // already in a profile, they are only warned first that the stored window info
                // will change.
                if (viewModel.EditApplicationInProfile)
                {
                    MessageBoxUtil.ShowInformation(IntPtr.Zero, ResourceUtil.GetString("WARN_WINDOW_INFO_WILL_CHANGE"));
                    viewModel.Model.SetApplication(e.Info.Element, e.Info.ProcessName, e.Info.WindowName,
                        e.Info.WindowClassName, e.Info.Url, e.Info.IsBrowser, !e.Info.IsBrowser);
                }
                else
                {
                    viewModel.Model.SetApplication(e.Info.Element, e.Info.ProcessName, e.Info.WindowName,
                        e.Info.WindowClassName, e.Info.Url, e.Info.IsBrowser, !e.Info.IsBrowser);
                }
                // Layout and instructions are refreshed only after the model holds the new
                // application.
                viewModel.UpdateLayout();
                viewModel.UpdateInstructions();
            }
        }

        #region PatternHelper
        //Helpers
        private void regPatternBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the pattern menu directly under its button on a plain click.
            this.regPatternCnt.PlacementTarget = this.regPatternBtn;
            this.regPatternCnt.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.regPatternCnt.IsOpen = true;
        }

        private void regPatternCnt_ItemClicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
                return;
            CALDADORRegPattern pattern = item.CommandParameter as CALDADORRegPattern;
            if (pattern == null)
                return;
            string value = pattern.Value;
            if (!string.IsNullOrEmpty(value))
            {
                // With a selection, the pattern replaces it. WPF leaves the inserted text
                // selected, so the end of that selection gives the new caret position before the
                // selection is cleared.
                string selectedText = this.regTxt.SelectedText;
                if (!string.IsNullOrEmpty(selectedText))
                {
                    this.regTxt.SelectedText = value;
                    int idx = this.regTxt.SelectionStart + this.regTxt.SelectionLength;
                    this.regTxt.Select(0, 0);
                    this.regTxt.CaretIndex = idx;
                }
                else
                {
                    // Without a selection, the caret is saved first because reassigning Text moves
                    // it. For example, inserting "(x)" at caret 4 leaves the caret at 7.
                    int idx = this.regTxt.CaretIndex;
                    this.regTxt.Text = this.regTxt.Text.Insert(this.regTxt.CaretIndex, value);
                    this.regTxt.CaretIndex = idx + value.Length;
                }
                // Patterns in the option helper list keep the caret at the end. For any other
                // pattern, continuing the example, the trailing ')' moves the caret from 7 back to
                // 6, inside the parentheses.
                if (!CALDADORRegPattern.GetOptionRegPatternHelpers().Contains(pattern))
                    for (int i = value.Length - 1; i >= 0; i--)
                    {
                        if (EndCharList.Contains(value[i]))
                            this.regTxt.CaretIndex--;
                        else
                            break;
                    }
                // Focus returns to the box so the user can type at once.
                this.regTxt.Focus();
            }
        }

        private void regPatternBtnForWin_Click(object sender, RoutedEventArgs e)
        {
            this.regPatternCntForWin.PlacementTarget = this.regPatternBtnForWin;
            this.regPatternCntForWin.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.regPatternCntForWin.IsOpen = true;
        }

        /// <summary>
        /// Uses the same insertion and caret rules as regPatternCnt_ItemClicked, applied to
        /// regWinTitle.
        /// </summary>
        private void regPatternCntForWin_ItemClicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
                return;
            CALDADORRegPattern pattern = item.CommandParameter as CALDADORRegPattern;
            if (pattern == null)
                return;
            string value = pattern.Value;
            if (!string.IsNullOrEmpty(value))
            {
                string selectedText = this.regWinTitle.SelectedText;
                if (!string.IsNullOrEmpty(selectedText))
                {
                    this.regWinTitle.SelectedText = value;
                    int idx = this.regWinTitle.SelectionStart + this.regWinTitle.SelectionLength;
                    this.regWinTitle.Select(0, 0);
                    this.regWinTitle.CaretIndex = idx;
                }
                else
                {
                    int idx = this.regWinTitle.CaretIndex;
                    this.regWinTitle.Text = this.regWinTitle.Text.Insert(this.regWinTitle.CaretIndex, value);
                    this.regWinTitle.CaretIndex = idx + value.Length;
                }
                if (!CALDADORRegPattern.GetOptionRegPatternHelpers().Contains(pattern))
                    for (int i = value.Length - 1; i >= 0; i--)
                    {
                        if (EndCharList.Contains(value[i]))
                            this.regWinTitle.CaretIndex--;
                        else
                            break;
                    }
                this.regWinTitle.Focus();
            }
        }
        #endregion

        //Analyze the Window UIElement.
        //If succeeded, DialogResult will be set to "true", otherwise, the dialog will be alive.
        private async void OKButton_Click(object sender, RoutedEventArgs e)
        {
            CALDADORReadCtrlDialogViewModel viewModel = (CALDADORReadCtrlDialogViewModel)this.DataContext;
            // Closing and Cancel are blocked before the await, because the window stays responsive
            // while the analysis runs.
            PreAnalyzeWork();
            bool analyzeSucceeded = await viewModel.Model.AnalyzeWindowElement(this, _cancellationTokenSource.Token);
            // This must run before DialogResult is set. Setting DialogResult closes the dialog,
            // and OnReadCtrlDialogClosing would cancel that close while _isAnalyzing is still
            // true.
            PostAnalyzeWork();
            if (analyzeSucceeded)
            {
                // On failure nothing is set, so the dialog stays open and the user can adjust the
                // input and try again.
                this.DialogResult = true;
            }
        }

        private void PreAnalyzeWork()
        {
            this.btnCancel.IsEnabled = false;
            this._isAnalyzing = true;
        }
        
        private void PostAnalyzeWork()
        {
            _isAnalyzing = false;
            this.btnCancel.IsEnabled = true;
        }
        
        //Handling Close action according to analyzing state.
        private void OnReadCtrlDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this._isAnalyzing)
            {
                // Refuses every close request, including the title-bar close, until the analysis
                // finishes.
                e.Cancel = true;
            }
        }
    }
}
