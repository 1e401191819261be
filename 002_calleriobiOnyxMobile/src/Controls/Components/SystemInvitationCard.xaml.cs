/*
 * A card, based on Frame and with XAML compiled at build time, exposes an invitation's email,
 * system name and time text, plus a command and its parameter, as bindable properties so a page or
 * template can bind invitation data and a selection action into it.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemInvitationCard : Frame
    {
        /// <summary>
        /// Each property is created with no default value and the default binding mode, so any
        /// string left unset reads as null.
        /// </summary>
        public static readonly BindableProperty InvitationEmailProperty = BindableProperty.Create(nameof(InvitationEmail), typeof(string), typeof(SystemInvitationCard));
        public static readonly BindableProperty SystemNameProperty = BindableProperty.Create(nameof(SystemName), typeof(string), typeof(SystemInvitationCard));
        public static readonly BindableProperty InvitationTimeStringProperty = BindableProperty.Create(nameof(InvitationTimeString), typeof(string), typeof(SystemInvitationCard));
        public static readonly BindableProperty ChooseSystemCommandProperty = BindableProperty.Create(nameof(ChooseSystemCommand), typeof(ICommand), typeof(SystemInvitationCard));
        public static readonly BindableProperty ChooseSystemCommandParameterProperty = BindableProperty.Create(nameof(ChooseSystemCommandParameter), typeof(object), typeof(SystemInvitationCard));

        public SystemInvitationCard()
        {
            // Loads the compiled XAML, which must happen before any named child element is used.
            InitializeComponent();
        }

        public string InvitationEmail
        {
            // These accessors only wrap GetValue and SetValue; bindings write straight to the
            // BindableProperty, so code added here would not run on bound updates.
            get => (string)GetValue(InvitationEmailProperty);
            set => SetValue(InvitationEmailProperty, value);
        }

        public string SystemName
        {
            get => (string)GetValue(SystemNameProperty);
            set => SetValue(SystemNameProperty, value);
        }

        public string InvitationTimeString
        {
            get => (string)GetValue(InvitationTimeStringProperty);
            set => SetValue(InvitationTimeStringProperty, value);
        }

        public ICommand ChooseSystemCommand
        {
            get => (ICommand)GetValue(ChooseSystemCommandProperty);
            set => SetValue(ChooseSystemCommandProperty, value);
        }

        public object ChooseSystemCommandParameter
        {
            // No cast is needed because the parameter may hold any object, including null.
            get => GetValue(ChooseSystemCommandParameterProperty);
            set => SetValue(ChooseSystemCommandParameterProperty, value);
        }
    }
}
