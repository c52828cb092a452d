using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Token;

namespace Obnevio.Connector.Wpf
{
    /// <summary>
    /// The token menu of a button beside a text box: set TextBox and Tokens (a model's token menu) on the button. A
    /// token goes in at the box's caret; the command item opens the token dialog on the box's text and writes back
    /// what it gives on OK.
    /// </summary>
    public static class TokenMenu
    {
        public static readonly DependencyProperty TextBoxProperty =
            DependencyProperty.RegisterAttached("TextBox", typeof(TextBox), typeof(TokenMenu), new PropertyMetadata(null, OnTextBoxChanged));

        public static readonly DependencyProperty TokensProperty =
            DependencyProperty.RegisterAttached("Tokens", typeof(IEnumerable<LFCTokenItem>), typeof(TokenMenu));

        public static TextBox GetTextBox(DependencyObject d)
        {
            return (TextBox)d.GetValue(TextBoxProperty);
        }

        public static void SetTextBox(DependencyObject d, TextBox value)
        {
            d.SetValue(TextBoxProperty, value);
        }

        public static IEnumerable<LFCTokenItem> GetTokens(DependencyObject d)
        {
            return (IEnumerable<LFCTokenItem>)d.GetValue(TokensProperty);
        }

        public static void SetTokens(DependencyObject d, IEnumerable<LFCTokenItem> value)
        {
            d.SetValue(TokensProperty, value);
        }

        private static void OnTextBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Button button)
            {
                button.Click -= Button_Click;
                button.Click += Button_Click;
            }
        }

        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // The models build their menu on each read, so it is read again for each opening.
            BindingOperations.GetBindingExpression(button, TokensProperty)?.UpdateTarget();
            ContextMenu menu = new ContextMenu { PlacementTarget = button, Placement = PlacementMode.Bottom };
            foreach (LFCTokenItem token in GetTokens(button) ?? new LFCTokenItem[0])
                menu.Items.Add(MenuEntry(token, button));
            menu.IsOpen = true;
        }

        /// <summary>
        /// A null token is a separator; a group opens its tokens.
        /// </summary>
        private static Control MenuEntry(LFCTokenItem token, Button button)
        {
            if (token == null)
                return new Separator();
            MenuItem item = new MenuItem { Header = new TextBlock { Text = token.DisplayName } };
            if (token.Children != null)
            {
                foreach (LFCTokenItem child in token.Children)
                    item.Items.Add(MenuEntry(child, button));
            }
            else if (token.IsCommand)
                item.Click += (s, e) => ShowTokenDialog(button);
            else if (token.ValueName != null)
                item.Click += (s, e) => Insert(GetTextBox(button), token.ValueName);
            return item;
        }

        private static void Insert(TextBox box, string text)
        {
            box.SelectedText = text;
            box.Select(box.SelectionStart + text.Length, 0);
            box.Focus();
        }

        private static void ShowTokenDialog(Button button)
        {
            TextBox box = GetTextBox(button);
            LFCTokenDialog dialog = new LFCTokenDialog(new LFCTokenDialogViewModel(GetTokens(button), box.Text))
            {
                Title = LFCDialogRes.tokenDialog_window_title,
                Owner = Window.GetWindow(button),
            };
            if (dialog.ShowDialog() == true)
                box.SetCurrentValue(TextBox.TextProperty, dialog.Model.InputText);
        }
    }
}
