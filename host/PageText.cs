/*
 * Turns the top Xamarin.Forms page into numbered text lines and maps console commands back onto
 * those lines as a renderer would. Render clears the item list, raises platform-enabled and
 * Appearing/Disappearing through Show, then lists either the newest pending dialog's buttons or
 * the page's element tree, adding one Item per tappable or typable thing. Execute takes a command
 * with an item number and checks that the page and dialog are still the ones Render recorded. It
 * then runs that Item's tap or type action, or a long-press, pull or scan found by climbing
 * parents. Dialogs arrive through MessagingCenter and wait on a stack until a button or back
 * answers them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Controls.Cards;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Host
{
    /// <summary>
    /// Shows the current page as text, with numbered elements, and does what a renderer does when one of them is
    /// tapped or typed into. Alerts and action sheets that the app opens are shown over the page until answered.
    /// </summary>
    public sealed class PageText
    {
        /// <summary>
        /// Rebuilt by each Render; position i holds the element printed as number i + 1.
        /// </summary>
        readonly List<Item> items = new List<Item>();
        /// <summary>
        /// Newest dialog on top; Render shows only that one, and it is popped when answered.
        /// </summary>
        readonly Stack<Dialog> dialogs = new Stack<Dialog>();

        public PageText()
        {
            // An alert lists Accept then Cancel, skipping nulls, and the result is true only for
            // index 0 when Accept exists. With Accept "Yes" and Cancel "No", choosing "No" answers
            // index 1, so false.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => dialogs.Push(new Dialog(
                a.Title + ": " + a.Message,
                new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                i => a.SetResult(a.Accept != null && i == 0))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) =>
            {
                // The order is the sheet's buttons, then Destruction, then Cancel, with nulls
                // dropped; the chosen button's text is the result.
                var buttons = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray();
                dialogs.Push(new Dialog(a.Title, buttons, i => a.SetResult(buttons[i])));
            });
            // A prompt answers with its initial value for the first button and null for the
            // second; no new value can be typed.
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) => dialogs.Push(new Dialog(
                a.Title + ": " + a.Message, new[] { a.Accept, a.Cancel }, i => a.SetResult(i == 0 ? a.InitialValue : null))));
        }

        /// <summary>
        /// A pending alert, action sheet or prompt; Answer receives the index of the chosen button
        /// in Buttons.
        /// </summary>
        sealed class Dialog
        {
            public Dialog(string text, string[] buttons, Action<int> answer)
            {
                Text = text;
                Buttons = buttons;
                Answer = answer;
            }

            public string Text { get; }
            public string[] Buttons { get; }
            public Action<int> Answer { get; }
        }

        /// <summary>
        /// One numbered line of output. Tap or Type is null when the line can't be tapped or typed
        /// into, and Element is what Enabled and the hold, pull and scan commands climb from.
        /// </summary>
        sealed class Item
        {
            public string Text;
            public Action Tap;
            public Action<string> Type;
            /// <summary>
            /// Null for dialog buttons and for list rows and labels printed from data alone.
            /// </summary>
            public Element Element;
        }

        /// <summary>The page on top: the last modal page, else the main page, followed into navigation and tabs.</summary>
        public static Page CurrentPage()
        {
            // Null before the App has set a main page.
            var page = Application.Current?.MainPage;
            if (page == null)
            {
                return null;
            }
            // The last modal is the topmost one; without modals the main page is the start.
            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (true)
            {
                // Each case descends one level and loops again, so nested containers such as tabs
                // inside a navigation page are followed down to a leaf page. A container without a
                // current page is returned itself.
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        continue;
                    case MultiPage<Page> tabs when tabs.CurrentPage != null:
                        page = tabs.CurrentPage;
                        continue;
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.Detail;
                        continue;
                }
                return page;
            }
        }

        /// <summary>
        /// Looked up once through reflection because the property is not public.
        /// </summary>
        static readonly System.Reflection.PropertyInfo IsPlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// The page that last got Appearing, so Appearing and Disappearing fire only when the shown
        /// page changes.
        /// </summary>
        Page shownPage;
        /// <summary>
        /// Recorded by Render so Execute can refuse numbers that belong to a screen no longer
        /// there.
        /// </summary>
        Page printedPage;
        Dialog printedDialog;

        /// <summary>
        /// What a renderer does when a page comes on screen: the page and its parents become platform-enabled (so
        /// pending alerts are sent), as does the application's main page, through which pages pushed on top raise
        /// theirs; the page gets its Appearing, the one before it its Disappearing.
        /// </summary>
        void Show(Page page)
        {
            if (Application.Current?.MainPage != null)
            {
                IsPlatformEnabled.SetValue(Application.Current.MainPage, true);
            }
            // Climbs while each parent is a Page and stops at the first non-page, such as the
            // Application.
            for (Element element = page; element is Page parent; element = element.Parent)
            {
                IsPlatformEnabled.SetValue(parent, true);
            }
            // A modal page's parent is not the main page, which stays on screen under it (its alerts are shown too).
            if (Application.Current?.MainPage is Page main)
            {
                IsPlatformEnabled.SetValue(main, true);
            }
            // On the first call shownPage is null, so only Appearing is sent; a null page clears
            // shownPage after the old page's Disappearing.
            if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = page;
                page?.SendAppearing();
            }
        }

        public string Render()
        {
            // Numbers restart at 1 on each render.
            items.Clear();
            Show(CurrentPage());
            // Read after Show, since Appearing handlers may have changed navigation.
            printedPage = CurrentPage();
            // FirstOrDefault on a stack is its top, the newest dialog.
            printedDialog = dialogs.FirstOrDefault();
            var text = new StringBuilder();
            // While a dialog is up, only its buttons are numbered, so nothing on the page
            // underneath can be tapped.
            if (printedDialog != null)
            {
                var dialog = printedDialog;
                text.AppendLine("[dialog] " + dialog.Text);
                for (int i = 0; i < dialog.Buttons.Length; i++)
                {
                    // A copy per iteration, so each button's closure answers its own index rather
                    // than the loop's final value.
                    int index = i;
                    // Popped before answering, so if the answer raises another dialog, that new
                    // one is not the one removed.
                    Add(text, "button", dialog.Buttons[i], () => { dialogs.Pop(); dialog.Answer(index); }, null);
                }
                return text.ToString();
            }
            var page = printedPage;
            if (page == null)
            {
                return "(no page)";
            }
            // A heading such as "== ContentPage: Settings"; the colon part is left out when the
            // title is empty.
            text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? string.Empty : ": " + page.Title));
            // Only a page whose direct parent is a tabbed page gets its sibling tabs listed;
            // tapping one switches the tab.
            if (page.Parent is TabbedPage tabbed)
            {
                foreach (var tab in tabbed.Children)
                {
                    var target = tab;
                    Add(text, "tab", tab.Title + (tab == tabbed.CurrentPage ? " (shown)" : string.Empty), () => tabbed.CurrentPage = target, null, target);
                }
            }
            foreach (var toolbarItem in page.ToolbarItems)
            {
                var target = toolbarItem;
                // Activation goes through the menu item controller, as a native toolbar button
                // would.
                Add(text, "toolbar", toolbarItem.Text, () => ((IMenuItemController)target).Activate(), null, target);
            }
            if (page is ContentPage content)
            {
                // A page with a control template shows its content inside the template (title bar and the like).
                foreach (var child in content.ControlTemplate == null ? new Element[] { content.Content } : ((IElementController)content).LogicalChildren.ToArray())
                {
                    Walk(child, text);
                }
            }
            return text.ToString();
        }

        void Add(StringBuilder text, string kind, string caption, Action tap, Action<string> type, Element element = null)
        {
            // The item count after adding is the 1-based number printed: the third item prints as
            // "  3. [label] ...", right-aligned to width 3.
            items.Add(new Item { Text = caption, Tap = tap, Type = type, Element = element });
            text.AppendLine($"{items.Count,3}. [{kind}] {caption}");
        }

        void Walk(Element element, StringBuilder text)
        {
            // An invisible element hides its whole subtree.
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }
            // Marks where this element's descendants start in items, for the gesture step below.
            int before = items.Count;
            switch (element)
            {
                // Leaf controls return right after adding their line, so their children are not
                // walked, and a gesture on them is reached only through the tap set here.
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    // A blank label adds no line.
                    if (!string.IsNullOrWhiteSpace(labelText))
                    {
                        Add(text, "label", labelText, TapAction(label), null, label);
                    }
                    return;
                case Button button:
                    Add(text, "button", button.Text, () => ((IButtonController)button).SendClicked(), null, button);
                    return;
                case ImageButton imageButton:
                    Add(text, "imagebutton", imageButton.Source?.ToString(), () => ((IButtonController)imageButton).SendClicked(), null, imageButton);
                    return;
                case Entry entry:
                    // Typing sets the text and then sends Completed, as pressing return would.
                    Add(text, "entry", $"{entry.Placeholder}: {entry.Text}", TapAction(entry), s => { entry.Text = s; ((IEntryController)entry).SendCompleted(); }, entry);
                    return;
                case Editor editor:
                    Add(text, "editor", $"{editor.Placeholder}: {editor.Text}", null, s => editor.Text = s, editor);
                    return;
                case SearchBar search:
                    // Setting the text is followed by a search press.
                    Add(text, "search", $"{search.Placeholder}: {search.Text}", null, s => { search.Text = s; search.OnSearchButtonPressed(); }, search);
                    return;
                case Switch toggle:
                    Add(text, "switch", toggle.IsToggled ? "on" : "off", () => toggle.IsToggled = !toggle.IsToggled, null, toggle);
                    return;
                case CheckBox check:
                    Add(text, "checkbox", check.IsChecked ? "checked" : "unchecked", () => check.IsChecked = !check.IsChecked, null, check);
                    return;
                case Picker picker:
                    // Items are offered 1-based, so typing "2" sets SelectedIndex 1.
                    Add(text, "picker", $"{picker.Title}: {picker.SelectedItem} (type the number of one of: {string.Join(", ", picker.Items.Select((s, i) => $"{i + 1} {s}"))})", null,
                        s => picker.SelectedIndex = int.Parse(s) - 1, picker);
                    return;
                case TimePicker timePicker:
                    // Parsed with invariant culture, so "09:30" gives half past nine.
                    Add(text, "time", $"{timePicker.Time:hh\\:mm} (type hh:mm)", null, s => timePicker.Time = TimeSpan.Parse(s, System.Globalization.CultureInfo.InvariantCulture), timePicker);
                    return;
                case Slider slider:
                    // Invariant parsing means a dot decimal, e.g. "2.5".
                    Add(text, "slider", $"{slider.Value} ({slider.Minimum} to {slider.Maximum}; type a value)", null, s => slider.Value = double.Parse(s, System.Globalization.CultureInfo.InvariantCulture), slider);
                    return;
                case ZXing.Net.Mobile.Forms.ZXingScannerView scanner:
                    // Has neither tap nor type; only the scan command reaches it, through Element.
                    Add(text, "scanner", "camera (scan N text)", null, null, scanner);
                    return;
                case ListView list:
                    // Rows are matched to cells by their position in ItemsSource.
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    int index = 0;
                    foreach (var data in list.ItemsSource ?? Array.Empty<object>())
                    {
                        int row = index++;
                        var cell = cells[row];
                        if (cell is ViewCell viewCell)
                        {
                            int first = items.Count;
                            Walk(viewCell.View, text);
                            // A cell whose view prints nothing still gets one line with the row's
                            // data text, so the row stays tappable.
                            if (items.Count == first)
                            {
                                Add(text, "item", data?.ToString(), () => list.NotifyRowTapped(row, cell), null);
                            }
                            else
                            {
                                // Otherwise the row tap goes on the cell's first line, unless that
                                // line already has a tap of its own.
                                items[first].Tap ??= () => list.NotifyRowTapped(row, cell);
                            }
                        }
                        else
                        {
                            // A text cell shows its Text, other cells the data's string.
                            Add(text, "item", (cell as TextCell)?.Text ?? data?.ToString(), () => list.NotifyRowTapped(row, cell), null);
                        }
                    }
                    return;
                case ItemsView itemsView:
                    // Null for views without header and footer, which then pass null and add
                    // nothing.
                    var structured = itemsView as StructuredItemsView;
                    WalkTemplated(structured?.Header, structured?.HeaderTemplate, itemsView, text);
                    bool empty = true;
                    foreach (var data in itemsView.ItemsSource ?? Array.Empty<object>())
                    {
                        empty = false;
                        // In a grouped view each item of the source is a group whose entries are
                        // the rows.
                        if (itemsView is GroupableItemsView { IsGrouped: true } grouped)
                        {
                            WalkTemplated(data, grouped.GroupHeaderTemplate, itemsView, text);
                            foreach (var entry in data as IEnumerable ?? Array.Empty<object>())
                            {
                                WalkItem(itemsView, entry, text);
                            }
                            // Without a footer template null is passed, because the group object
                            // would otherwise be printed a second time as a label.
                            WalkTemplated(grouped.GroupFooterTemplate == null ? null : data, grouped.GroupFooterTemplate, itemsView, text);
                        }
                        else
                        {
                            WalkItem(itemsView, data, text);
                        }
                    }
                    WalkTemplated(structured?.Footer, structured?.FooterTemplate, itemsView, text);
                    // The empty view shows only when the source yielded no items at all.
                    if (empty)
                    {
                        WalkTemplated(itemsView.EmptyView, itemsView.EmptyViewTemplate, itemsView, text);
                    }
                    return;
            }
            // Containers walk their children in Children's order, so numbers follow the tree
            // depth-first.
            foreach (var child in Children(element))
            {
                Walk(child, text);
            }
            // A tap on a layout with a gesture goes to its first element that has no tap of its own,
            // and to each label in it that has none (a finger on it lands on the layout).
            var gesture = TapAction(element as View);
            // Example: a grid with a tap gesture holding a label and a button. The label, being
            // first and tapless, gets the gesture, and the button keeps its click.
            if (gesture != null && items.Count > before)
            {
                items[before].Tap ??= gesture;
                foreach (var item in items.Skip(before).Where(i => i.Element is Label))
                {
                    item.Tap ??= gesture;
                }
            }
            else if (gesture != null)
            {
                // A layout with a gesture but nothing printed inside still gets a line, named by
                // its type.
                Add(text, "tap", element.GetType().Name, gesture, null, element);
            }
        }

        /// <summary>An item of a list, as its renderer shows it: a tap selects it (when the list selects) and runs its own tap.</summary>
        void WalkItem(ItemsView itemsView, object data, StringBuilder text)
        {
            // Index of the item's first line, which receives the selection.
            int first = items.Count;
            WalkTemplated(data, itemsView.ItemTemplate, itemsView, text);
            if (items.Count == first)
            {
                // An item template that prints nothing leaves the data's string as the line.
                Add(text, "item", data?.ToString(), null, null);
            }
            // Selection wraps the first line's tap: the item becomes SelectedItem, then any tap
            // the line had runs.
            if (itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
            {
                var own = items[first].Tap;
                items[first].Tap = () =>
                {
                    selectable.SelectedItem = data;
                    own?.Invoke();
                };
            }
        }

        /// <summary>A header, footer, group header, empty view or item: a view as it is, else the template's view for the data, else the data as text.</summary>
        void WalkTemplated(object data, DataTemplate template, ItemsView itemsView, StringBuilder text)
        {
            var view = data as View;
            if (view == null && template != null)
            {
                // A template selector picks the template per data item; the created view gets the
                // data as binding context.
                view = (template is DataTemplateSelector selector ? selector.SelectTemplate(data, itemsView) : template).CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = data;
                }
            }
            if (view != null)
            {
                // Parenting to the items view lets Enabled, hold and pull climb from inside the
                // item to the list and above.
                view.Parent = itemsView;
                Walk(view, text);
            }
            else if (data != null)
            {
                // Data that is neither a view nor templated prints as its string, with no tap.
                Add(text, "label", data.ToString(), null, null);
            }
        }

        /// <summary>
        /// Case order matters: ContentView is itself a Layout, so it is tested first. With a
        /// control template set it falls through to logical children, and the template's root is
        /// walked.
        /// </summary>
        static IEnumerable<Element> Children(Element element) => element switch
        {
            ScrollView scroll => new Element[] { scroll.Content },
            ContentView contentView when contentView.ControlTemplate == null => new Element[] { contentView.Content },
            Layout<View> layout => layout.Children,
            Layout layout => ((IElementController)layout).LogicalChildren,
            _ => ((IElementController)element).LogicalChildren,
        };

        static Action TapAction(View view)
        {
            // Only the first tap recognizer is used.
            var tap = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            return tap == null ? null : () => tap.SendTapped(view);
        }

        /// <summary>Whether a finger reaches the element: neither it, nor a layout or menu item it is in, is disabled.</summary>
        static bool Enabled(Element element)
        {
            // A null element, as for dialog buttons, counts as enabled.
            for (; element != null; element = element.Parent)
            {
                if (element is VisualElement { IsEnabled: false } || element is MenuItem { IsEnabled: false })
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Runs one command; returns a message for the user when it can't.</summary>
        public string Execute(string line)
        {
            // At most three parts, so text after the number is kept whole: "type 3 hello world"
            // gives "hello world".
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and returns no message.
            if (parts.Length == 0)
            {
                return null;
            }
            // The numbers are those of the page printed last; when another page (or dialog) has come since, it is shown first.
            if (parts.Length > 1 && parts[0] is "tap" or "hold" or "pull" or "type" or "scan"
                && (CurrentPage() != printedPage || dialogs.FirstOrDefault() != printedDialog))
            {
                // The command is not run; the caller prints the current screen after this message.
                return "the screen has changed since it was printed; here it is now:";
            }
            switch (parts[0])
            {
                case "back":
                    // Back answers the top dialog with its last button, which is Cancel whenever
                    // Cancel is set. For an alert with only Accept, that is Accept, so the result
                    // is true.
                    if (dialogs.Count > 0)
                    {
                        var dialog = dialogs.Pop();
                        dialog.Answer(dialog.Buttons.Length - 1);
                        return null;
                    }
                    var root = Application.Current?.MainPage;
                    var modal = root?.Navigation.ModalStack.LastOrDefault();
                    if (modal != null)
                    {
                        // A modal that does not handle back is popped; the pop is started without
                        // awaiting.
                        if (!modal.SendBackButtonPressed())
                        {
                            root.Navigation.PopModalAsync();
                        }
                    }
                    else
                    {
                        // Without modals, the main page gets the back press.
                        root?.SendBackButtonPressed();
                    }
                    return null;
                case "tap" when parts.Length > 1 && int.TryParse(parts[1], out int n) && n >= 1 && n <= items.Count:
                    if (items[n - 1].Tap == null)
                    {
                        return "nothing to tap there";
                    }
                    if (!Enabled(items[n - 1].Element))
                    {
                        return "that is disabled";
                    }
                    items[n - 1].Tap();
                    return null;
                case "hold" when parts.Length > 1 && int.TryParse(parts[1], out int h) && h >= 1 && h <= items.Count:
                    // The nearest card or element with a long-press command wins, climbing from
                    // the item's element to the root.
                    for (var element = items[h - 1].Element; element != null; element = element.Parent)
                    {
                        if (element is FunctionCard card && card.LongPressCommand != null)
                        {
                            // A busy, disabled or non-executable card swallows the hold: nothing
                            // runs, but no message is returned either.
                            if (!card.IsBusy && card.IsEnabled && card.LongPressCommand.CanExecute(null))
                            {
                                card.LongPressCommand.Execute(null);
                            }
                            return null;
                        }
                        if (TouchEffect.GetLongPressCommand(element) != null)
                        {
                            TouchEffect.RaiseLongPress(element);
                            return null;
                        }
                    }
                    return "nothing to hold there";
                case "pull" when parts.Length > 1 && int.TryParse(parts[1], out int r) && r >= 1 && r <= items.Count:
                    for (var element = items[r - 1].Element; element != null; element = element.Parent)
                    {
                        // The nearest enabled refresh view with a command runs it with its
                        // parameter.
                        if (element is RefreshView refreshView && refreshView.IsEnabled && refreshView.Command != null)
                        {
                            refreshView.Command.Execute(refreshView.CommandParameter);
                            return null;
                        }
                    }
                    return "nothing to pull there";
                // Needs text after the number: the scanned content.
                case "scan" when parts.Length > 2 && int.TryParse(parts[1], out int c) && c >= 1 && c <= items.Count:
                    if (!(items[c - 1].Element is ZXing.Net.Mobile.Forms.ZXingScannerView scanner))
                    {
                        return "no camera there";
                    }
                    // The text becomes a QR code result with no raw bytes or points.
                    scanner.RaiseScanResult(new ZXing.Result(parts[2], null, null, ZXing.BarcodeFormat.QR_CODE));
                    return null;
                case "sleep":
                    Application.Current?.SendSleep();
                    return null;
                case "resume":
                    Application.Current?.SendResume();
                    return null;
                case "type" when parts.Length > 1 && int.TryParse(parts[1], out int m) && m >= 1 && m <= items.Count:
                    if (items[m - 1].Type == null)
                    {
                        return "nothing to type into there";
                    }
                    if (!Enabled(items[m - 1].Element))
                    {
                        return "that is disabled";
                    }
                    // Only input views accept an empty text; pickers, time pickers and sliders
                    // need one.
                    if (parts.Length < 3 && !(items[m - 1].Element is InputView))
                    {
                        return "type N text: what to type";
                    }
                    // Without a text, an entry is emptied.
                    items[m - 1].Type(parts.Length > 2 ? parts[2] : string.Empty);
                    return null;
                default:
                    // Shown for unknown commands and for known ones whose number is missing, not
                    // numeric or out of range.
                    return "commands: tap N | hold N | pull N | type N [text] | scan N text | back | sleep | resume | quit";
            }
        }
    }
}
