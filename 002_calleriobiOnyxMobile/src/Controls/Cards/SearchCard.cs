/*
 * Wraps a SearchBar whose text, placeholder and search command are bound to the card's own
 * properties. SearchCommand can fire along two paths: the SearchBar's search action and the
 * TextChanged handler below.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card with a search field; changing the text runs SearchCommand with it.
    /// </summary>
    public class SearchCard : ContentCard
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SearchCard), default(string), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(SearchCard));

        public static readonly BindableProperty SearchCommandProperty =
            BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchCard));

        public SearchCard()
        {
            var searchBar = new SearchBar();
            searchBar.SetBinding(SearchBar.TextProperty, new Binding(nameof(this.Text), BindingMode.TwoWay, source: this));
            searchBar.SetBinding(SearchBar.PlaceholderProperty, new Binding(nameof(this.Placeholder), source: this));
            // Through this binding the search action also runs SearchCommand;
            // SearchCommandParameter is never bound, so that call receives null instead of the
            // text.
            searchBar.SetBinding(SearchBar.SearchCommandProperty, new Binding(nameof(this.SearchCommand), source: this));
            // Runs on every change, including changes pushed in through the Text binding; typing
            // "ab" runs the command with "a" and then with "ab".
            searchBar.TextChanged += (sender, e) =>
            {
                // The null-conditional with == true skips a missing command as well as one whose
                // CanExecute rejects the text.
                if (this.SearchCommand?.CanExecute(e.NewTextValue) == true)
                {
                    this.SearchCommand.Execute(e.NewTextValue);
                }
            };
            this.Content = searchBar;
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)this.GetValue(PlaceholderProperty);
            set => this.SetValue(PlaceholderProperty, value);
        }

        public ICommand SearchCommand
        {
            get => (ICommand)this.GetValue(SearchCommandProperty);
            set => this.SetValue(SearchCommandProperty, value);
        }
    }
}
