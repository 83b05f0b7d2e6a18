/*
 * A draggable dialog that centres itself on the main window and intercepts pastes into its code
 * text box. The paste handler is attached on load and removed on unload. For Unicode text, it
 * cancels the normal paste and swaps in StrategyData.DecodeCodeText's result when IsEncodedCode
 * reports the text as encoded. It then passes the text through GetFormalizedIndicatorArraysText
 * and writes the result over the current selection.
 */
using quant.Models;
using System.Windows;
using System.Windows.Input;

namespace quant.Views.Strategy
{
    public partial class StrategyRuleCodeEditDialog : Window
    {
        public StrategyRuleCodeEditDialog()
        {
            InitializeComponent();
            Loaded += StrategyRuleCodeEditDialog_Loaded;
            Unloaded += StrategyRuleCodeEditDialog_Unloaded;
            MouseDown += StrategyRuleCodeEditDialog_MouseDown;
        }

        void StrategyRuleCodeEditDialog_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    DragMove(); //窗口拖动
                    break;
            }
        }


        void StrategyRuleCodeEditDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Set where the window is opening, in the center of main window
            Window window = Application.Current.MainWindow;
            Left = window.Left + (window.ActualWidth - ActualWidth) / 2;
            Top = window.Top + (window.ActualHeight - ActualHeight) / 2;

            DataObject.AddPastingHandler(codeTextBox, this.OnPaste);
        }

        void StrategyRuleCodeEditDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            DataObject.RemovePastingHandler(codeTextBox, this.OnPaste);
        }

        void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // The true argument also accepts data that can be converted to Unicode text.
            var isText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true);

            if (!isText) return;

            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            if (text is string)
            {
                // Cancelling first stops the text box from also inserting the raw clipboard text
                // next to the processed version.
                e.CancelCommand();
                if (StrategyData.IsEncodedCode(text))
                {
                    text = StrategyData.DecodeCodeText(text);
                }
                this.codeTextBox.SelectedText = StrategyData.GetFormalizedIndicatorArraysText(text);
            }
        }
    }
}
