/*
 * A Frame whose only content is an image sized by ImageSize, made tappable through a gesture
 * recognizer. A tap calls OnTapped, which does nothing while the button is disabled and otherwise
 * offers CommandParameter to Command and then to ClickCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls
{
    /// <summary>
    /// A rounded button showing an image of ImageSize; a tap runs Command and ClickCommand.
    /// </summary>
    public class ImageButton : Frame
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton));

        /// <summary>
        /// The default of 24 is used for both the height and the width request, so the image is a
        /// square 24 by 24 unless ImageSize is set.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(ImageButton), 24d);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton));

        public static readonly BindableProperty ClickCommandProperty =
            BindableProperty.Create(nameof(ClickCommand), typeof(ICommand), typeof(ImageButton));

        public ImageButton()
        {
            // Zero padding makes the frame fit tightly around the image, so the tappable area is
            // the image plus whatever margin the caller adds.
            this.Padding = 0;
            var image = new Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            image.SetBinding(Image.SourceProperty, new Binding(nameof(this.Source), source: this));
            image.SetBinding(VisualElement.HeightRequestProperty, new Binding(nameof(this.ImageSize), source: this));
            image.SetBinding(VisualElement.WidthRequestProperty, new Binding(nameof(this.ImageSize), source: this));
            this.Content = image;
            // The tap runs a private command wrapping OnTapped rather than the bound commands
            // directly, so the IsEnabled check and both commands go through one path.
            this.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.OnTapped) });
        }

        public ImageSource Source
        {
            get => (ImageSource)this.GetValue(SourceProperty);
            set => this.SetValue(SourceProperty, value);
        }

        public double ImageSize
        {
            get => (double)this.GetValue(ImageSizeProperty);
            set => this.SetValue(ImageSizeProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => this.GetValue(CommandParameterProperty);
            set => this.SetValue(CommandParameterProperty, value);
        }

        public ICommand ClickCommand
        {
            get => (ICommand)this.GetValue(ClickCommandProperty);
            set => this.SetValue(ClickCommandProperty, value);
        }

        private void OnTapped()
        {
            // A disabled button ignores taps before any command is asked whether it can execute.
            if (!this.IsEnabled)
            {
                return;
            }

            // Command and ClickCommand are each checked on their own with the same parameter. Both
            // run when both can execute, Command first, and a null entry is skipped by the "==
            // true" comparison.
            foreach (var command in new[] { this.Command, this.ClickCommand })
            {
                if (command?.CanExecute(this.CommandParameter) == true)
                {
                    command.Execute(this.CommandParameter);
                }
            }
        }
    }
}
