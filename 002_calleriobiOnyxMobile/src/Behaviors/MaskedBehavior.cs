using System.ComponentModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Behaviors
{
    /// <summary>
    /// Formats the text of a text field to a mask while it is typed. Each
    /// <see cref="UnMaskedCharacter"/> in <see cref="Mask"/> takes one typed character, every other
    /// mask character is put in between as a separator; text beyond the mask is cut off.
    /// Example: mask "AAAA-AAAA" and typed "abcdef" give "abcd-ef".
    /// </summary>
    public class MaskedBehavior : Behavior<MaterialTextField>
    {
        private bool isFormatting;

        public string Mask { get; set; }

        public char UnMaskedCharacter { get; set; } = 'X';

        protected override void OnAttachedTo(MaterialTextField bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnTextFieldPropertyChanged;
        }

        protected override void OnDetachingFrom(MaterialTextField bindable)
        {
            bindable.PropertyChanged -= OnTextFieldPropertyChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isFormatting || e.PropertyName != MaterialTextField.TextProperty.PropertyName || !(sender is MaterialTextField textField))
            {
                return;
            }

            var formatted = ApplyMask(textField.Text);
            if (formatted != textField.Text)
            {
                isFormatting = true;
                textField.Text = formatted;
                isFormatting = false;
            }
        }

        /// <summary>
        /// Drops the separators already in the text, then lays the remaining characters into the
        /// mask; a separator is only written when a typed character follows it.
        /// </summary>
        public string ApplyMask(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Mask))
            {
                return text;
            }

            var separators = Mask.Where(c => c != UnMaskedCharacter).ToHashSet();
            var input = text.Where(c => !separators.Contains(c)).ToArray();

            var result = new StringBuilder();
            var inputIndex = 0;
            foreach (var maskCharacter in Mask)
            {
                if (inputIndex >= input.Length)
                {
                    break;
                }

                if (maskCharacter == UnMaskedCharacter)
                {
                    result.Append(input[inputIndex++]);
                }
                else
                {
                    result.Append(maskCharacter);
                }
            }

            return result.ToString();
        }
    }
}
