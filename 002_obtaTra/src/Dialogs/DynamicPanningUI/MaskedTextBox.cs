using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    /// <summary>
    /// TextBox for timecodes: the text always has the form of Mask ("00:00:00:00"), a typed digit
    /// overwrites the next digit place and the separators are skipped.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        const string Mask = "00:00:00:00";

        public MaskedTextBox()
        {
            Text = Mask;
            DataObject.AddPastingHandler(this, (s, e) => e.CancelCommand());
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = true;
            if (e.Text.Length != 1 || !char.IsDigit(e.Text[0]))
                return;

            int pos = CaretIndex;
            // Separators of the mask are never overwritten; the digit goes to the next digit place.
            while (pos < Mask.Length && Mask[pos] != '0')
                pos++;
            if (pos >= Mask.Length)
                return;

            string text = Text.Length == Mask.Length ? Text : Mask;
            Text = text.Substring(0, pos) + e.Text + text.Substring(pos + 1);
            CaretIndex = pos + 1;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Deleting would shift the separators, so Back and Delete only move the caret.
            if (e.Key == Key.Back)
            {
                if (CaretIndex > 0) CaretIndex--;
                e.Handled = true;
            }
            else if (e.Key == Key.Delete || e.Key == Key.Space)
                e.Handled = true;
            base.OnPreviewKeyDown(e);
        }
    }
}
