// Stand-in for the handheld (the device, its Android head and the Xamarin.Forms renderer cannot be
// had here): starts App as the Android head does, shows each page that comes to the screen with
// Appearing and Disappearing as the renderer does, prints the screen as text, and takes touches,
// keys, alert answers and scans as method calls that the console and the tests share.
using System.Collections;
using System.Reflection;
using System.Text;
using ALTALIX.Helpers;
using ALTALIX.Updating;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class Handheld
    {
        private static readonly PropertyInfo ms_piPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled");
        private static readonly BindablePropertyKey ms_bpkIsFocused = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private readonly List<AlertArguments> m_lstAlerts = new List<AlertArguments>();
        private readonly List<object> m_lstControls = new List<object>();
        private Page m_pShown;

        public Handheld()
        {
            Ui = new UiThread { AfterWork = Sync, Unhandled = ex => Console.WriteLine("Unhandled exception: " + ex) };
            Zebra = new ZebraScanner();
            Ui.Invoke(() =>
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify));
                Device.PlatformServices = new PlatformServices(Ui, () => { HasQuit = true; Quit?.Invoke(); });
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
                DependencyService.RegisterSingleton<IZebraScanner>(Zebra);
                DependencyService.RegisterSingleton<IAppUpdate>(new AppUpdate());
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                {
                    lock (m_lstAlerts) m_lstAlerts.Add(args);
                    AlertArrived?.Invoke();
                });
                return 0;
            });
        }

        public UiThread Ui { get; }

        public ZebraScanner Zebra { get; }

        /// <summary>Set once the app has called Application.Quit.</summary>
        public bool HasQuit { get; private set; }

        public Action Quit { get; set; }

        /// <summary>Called on the UI thread when an alert comes to the screen.</summary>
        public Action AlertArrived { get; set; }

        /// <summary>When the first app of this process started (its timed update check runs 5 seconds later).</summary>
        public DateTime FirstStart { get; private set; }

        /// <summary>The alert on screen, or null.</summary>
        public AlertArguments Alert
        {
            get { lock (m_lstAlerts) return m_lstAlerts.FirstOrDefault(); }
        }

        /// <summary>The page on screen: the top modal page or the main page, down to a navigation page's current page.</summary>
        public Page Top => Ui.Invoke(() => Innermost(TopLevel));

        private Application Current => Application.Current;

        /// <summary>The top modal page, or the main page.</summary>
        private Page TopLevel => Current?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Current?.MainPage;

        #region Start

        /// <summary>Starts the app as the launcher does: new App(), or new App(extra) with an encrypted launch setting.</summary>
        public void Start(string strExtra = null)
        {
            // A running app closes first: its page leaves the screen, as when the activity stops.
            Ui.Invoke(() => { m_pShown?.SendDisappearing(); return 0; });
            Settle();
            HasQuit = false;
            lock (m_lstAlerts) m_lstAlerts.Clear();
            m_pShown = null;
            if (FirstStart == default) FirstStart = DateTime.Now;
            Application app = Ui.Invoke<Application>(() => strExtra == null ? new ALTALIX.App() : new ALTALIX.App(strExtra));
            app.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) DropModalPages(); };
            Ui.Invoke(() => { Sync(); return 0; });
            Settle();
        }

        #endregion

        #region Renderer

        /// <summary>A new MainPage gets a new platform, which starts with no modal pages: the old ones leave the screen.</summary>
        private void DropModalPages()
        {
            INavigation navigation = Current.MainPage.Navigation;
            while (navigation.ModalStack.Count > 0) _ = navigation.PopModalAsync(false);
        }

        /// <summary>Marks the pages on screen platform-enabled; the page that comes to the screen appears, the one it covers disappears.</summary>
        private void Sync()
        {
            Page root = Current?.MainPage;
            if (root == null) return;
            foreach (Page page in new[] { root }.Concat(root.Navigation.ModalStack))
            {
                Enable(page);
            }
            Page top = Innermost(root.Navigation.ModalStack.LastOrDefault() ?? root);
            if (top != m_pShown)
            {
                Enable(top);
                Page old = m_pShown;
                m_pShown = top;
                old?.SendDisappearing();
                top.SendAppearing();
            }
        }

        private static void Enable(Page page)
        {
            for (Page p = page; p != null; p = (p as NavigationPage)?.CurrentPage)
            {
                if (!p.IsPlatformEnabled) ms_piPlatformEnabled.SetValue(p, true);
            }
        }

        private static Page Innermost(Page page)
        {
            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                page = navigationPage.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// Waits until the app has settled: no UI work for a moment, and no async work of its own
        /// under way but what waits on an alert (or none for 3 seconds, for work that waits on nothing the user does).
        /// </summary>
        public void Settle(int intTimeoutMs = 20000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(intTimeoutMs);
            DateTime dtQuietSince = DateTime.Now, dtIdleSince = DateTime.Now;
            while (DateTime.Now < dtEnd)
            {
                DateTime dtNow = DateTime.Now;
                if (!Ui.IsIdle(true)) dtIdleSince = dtNow;
                if (!Ui.IsIdle(Alert != null || HasQuit || (dtNow - dtIdleSince).TotalMilliseconds >= 3000))
                {
                    dtQuietSince = dtNow;
                }
                else if ((dtNow - dtQuietSince).TotalMilliseconds >= 150)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>Waits until the condition holds on the UI thread (for work the app runs off it).</summary>
        public bool WaitUntil(Func<bool> condition, int intTimeoutMs = 20000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(intTimeoutMs);
            while (DateTime.Now < dtEnd)
            {
                Settle();
                if (Ui.Invoke(condition)) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        #endregion

        #region Screen

        /// <summary>The screen as text; interactive controls are numbered for the commands.</summary>
        public string Screen()
        {
            return Ui.Invoke(() =>
            {
                m_lstControls.Clear();
                var sb = new StringBuilder();
                Page top = Innermost(TopLevel);
                if (top == null) return "(no page)";
                sb.AppendLine((CanGoUp ? "< " : "") + "=== " + top.Title + " ===");
                List<string> menu = top.ToolbarItems.Select(t => t.Text).ToList();
                if (menu.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", menu));
                Render(top, sb, "");
                AlertArguments alert = Alert;
                if (alert != null)
                {
                    sb.AppendLine("*** " + alert.Title + ": " + alert.Message + " [" + string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
                }
                return sb.ToString();
            });
        }

        private int Number(object control)
        {
            m_lstControls.Add(control);
            return m_lstControls.Count;
        }

        private void Render(Element element, StringBuilder sb, string strIndent)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text)) sb.AppendLine(strIndent + label.Text);
                    return;
                case Entry entry:
                    sb.AppendLine($"{strIndent}[{Number(entry)}] entry '{entry.Placeholder}': {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}");
                    return;
                case SearchBar searchBar:
                    sb.AppendLine($"{strIndent}[{Number(searchBar)}] search '{searchBar.Placeholder}': {searchBar.Text}");
                    return;
                case Button button:
                    sb.AppendLine($"{strIndent}[{Number(button)}] <{button.Text}>{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Switch switchView:
                    sb.AppendLine($"{strIndent}[{Number(switchView)}] switch {(switchView.IsToggled ? "on" : "off")}");
                    return;
                case Picker picker:
                    sb.AppendLine($"{strIndent}[{Number(picker)}] picker: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(none)")}  {{{string.Join(" | ", picker.Items)}}}");
                    return;
                case DatePicker datePicker:
                    sb.AppendLine($"{strIndent}[{Number(datePicker)}] date {datePicker.Date:yyyy-MM-dd}");
                    return;
                case ProgressBar progressBar:
                    sb.AppendLine($"{strIndent}progress {progressBar.Progress:P0}");
                    return;
                case TableView tableView:
                    foreach (TableSection section in tableView.Root)
                    {
                        sb.AppendLine(strIndent + "-- " + section.Title + " --");
                        foreach (Cell cell in section)
                        {
                            if (cell is ViewCell viewCell) Render(viewCell.View, sb, strIndent + "  ");
                            else if (cell is TextCell textCell) sb.AppendLine(strIndent + "  " + textCell.Text + " " + textCell.Detail);
                        }
                    }
                    return;
                case SfTabView tabView:
                    foreach (SfTabItem tab in tabView.Items)
                    {
                        sb.AppendLine(strIndent + "-- tab " + tab.Title + " --");
                        if (tab.Content != null) Render(tab.Content, sb, strIndent + "  ");
                    }
                    return;
                case SfListView listView:
                    RenderList(listView, sb, strIndent);
                    return;
                case SfCheckBox checkBox:
                    sb.AppendLine(strIndent + (checkBox.IsChecked == true ? "[x] " : "[ ] ") + checkBox.Text);
                    return;
            }
            if (element is ContentPage page) { if (page.Content != null) Render(page.Content, sb, strIndent); return; }
            if (element is ScrollView scrollView) { if (scrollView.Content != null) Render(scrollView.Content, sb, strIndent); return; }
            if (element is ContentView contentView) { if (contentView.Content != null) Render(contentView.Content, sb, strIndent); return; }
            if (element is Layout<View> layout)
            {
                foreach (View child in layout.Children) Render(child, sb, strIndent);
            }
        }

        private void RenderList(SfListView listView, StringBuilder sb, string strIndent)
        {
            sb.AppendLine($"{strIndent}[{Number(listView)}] list");
            if (listView.HeaderTemplate != null)
            {
                sb.AppendLine(strIndent + "    " + RowText(Template(listView, listView.HeaderTemplate, listView.BindingContext)));
            }
            int intRow = 0;
            foreach (object item in Items(listView))
            {
                intRow++;
                sb.AppendLine($"{strIndent}  {(Equals(item, listView.SelectedItem) ? ">" : " ")}{intRow}. {RowText(Template(listView, listView.ItemTemplate, item))}");
            }
        }

        private static IEnumerable<object> Items(SfListView listView) => (listView.ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        /// <summary>A template's view for the item, placed under the list so its bindings and references resolve.</summary>
        private static View Template(SfListView listView, DataTemplate template, object item)
        {
            var view = (View)template.CreateContent();
            view.Parent = listView;
            view.BindingContext = item;
            return view;
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                foreach (Element descendant in Descendants(child)) yield return descendant;
            }
        }

        private static string RowText(View view) => string.Join(" | ", Descendants(view).Select(e => e switch
        {
            Label label => label.Text,
            SfCheckBox checkBox => checkBox.IsChecked == true ? "[x]" : "[ ]",
            _ => null,
        }).Where(t => !string.IsNullOrEmpty(t)));

        #endregion

        #region Touch, keys and scans

        /// <summary>Finds a control of the last screen by number, by its text or placeholder, or by #x:Name.</summary>
        private T Find<T>(string strTarget) where T : class
        {
            if (int.TryParse(strTarget, out int intNumber) && intNumber >= 1 && intNumber <= m_lstControls.Count)
            {
                return m_lstControls[intNumber - 1] as T ?? throw new InvalidOperationException("[" + strTarget + "] is not a " + typeof(T).Name);
            }
            if (strTarget.StartsWith("#"))
            {
                return (m_pShown as Element)?.FindByName<object>(strTarget.Substring(1)) as T ?? throw new InvalidOperationException("No " + strTarget);
            }
            T found = m_lstControls.OfType<T>().FirstOrDefault(c => c switch
            {
                Button b => string.Equals(b.Text, strTarget, StringComparison.OrdinalIgnoreCase),
                Entry e => string.Equals(e.Placeholder, strTarget, StringComparison.OrdinalIgnoreCase),
                SearchBar s => string.Equals(s.Placeholder, strTarget, StringComparison.OrdinalIgnoreCase),
                _ => false,
            });
            return found ?? throw new InvalidOperationException("No " + typeof(T).Name + " '" + strTarget + "' on the screen");
        }

        /// <summary>Runs a user action on the UI thread against a fresh reading of the screen, then lets the app settle.</summary>
        private void Act(Action action)
        {
            Screen();
            Ui.Invoke(() => { action(); Sync(); return 0; });
            Settle();
        }

        public void Type(string strTarget, string strText) => Act(() =>
        {
            object control = Find<View>(strTarget);
            if (control is Entry entry) entry.Text = strText;
            else if (control is SearchBar searchBar) searchBar.Text = strText;
            else throw new InvalidOperationException("Cannot type into " + strTarget);
        });

        public void Tap(string strTarget) => Act(() => ((IButtonController)Find<Button>(strTarget)).SendClicked());

        public void Search(string strTarget, string strText = null) => Act(() =>
        {
            SearchBar searchBar = Find<SearchBar>(strTarget);
            if (strText != null) searchBar.Text = strText;
            ((ISearchBarController)searchBar).OnSearchButtonPressed();
        });

        public void Pick(string strTarget, string strItem) => Act(() =>
        {
            Picker picker = Find<Picker>(strTarget);
            int intIndex = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, strItem, StringComparison.OrdinalIgnoreCase)));
            picker.SelectedIndex = intIndex >= 0 ? intIndex : throw new InvalidOperationException("No choice '" + strItem + "'");
        });

        public void SetDate(string strTarget, DateTime dtDate) => Act(() =>
        {
            DatePicker datePicker = Find<DatePicker>(strTarget);
            datePicker.SetValueFromRenderer(ms_bpkIsFocused, true);
            datePicker.Date = dtDate;
            datePicker.SetValueFromRenderer(ms_bpkIsFocused, false);
        });

        public void Toggle(string strTarget) => Act(() =>
        {
            Switch switchView = Find<Switch>(strTarget);
            switchView.IsToggled = !switchView.IsToggled;
        });

        private object Row(SfListView listView, int intRow) =>
            Items(listView).ElementAtOrDefault(intRow - 1) ?? throw new InvalidOperationException("No row " + intRow);

        public void Select(string strList, int intRow) => Act(() =>
        {
            SfListView listView = Find<SfListView>(strList);
            listView.SelectedItem = Row(listView, intRow);
        });

        public void TapRow(string strList, int intRow) => Act(() =>
        {
            SfListView listView = Find<SfListView>(strList);
            listView.Tap(Row(listView, intRow));
        });

        /// <summary>Swipes a row and taps one of the buttons its swipe template shows (1 = the first).</summary>
        public void Swipe(string strList, int intRow, int intButton) => Act(() =>
        {
            SfListView listView = Find<SfListView>(strList);
            if (!listView.AllowSwiping) throw new InvalidOperationException("The rows of list " + strList + " cannot be swiped");
            object item = Row(listView, intRow);
            listView.Swipe(item);
            View swipeView = Template(listView, listView.RightSwipeTemplate, item);
            TapGestureRecognizer recognizer = Descendants(swipeView).OfType<View>().SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>()).ElementAtOrDefault(intButton - 1) ?? throw new InvalidOperationException("No swipe button " + intButton);
            if (recognizer.Command?.CanExecute(recognizer.CommandParameter) == true) recognizer.Command.Execute(recognizer.CommandParameter);
        });

        /// <summary>Ticks (or unticks) the check box of a row.</summary>
        public void Tick(string strList, int intRow) => Act(() =>
        {
            SfListView listView = Find<SfListView>(strList);
            View rowView = Template(listView, listView.ItemTemplate, Row(listView, intRow));
            SfCheckBox checkBox = Descendants(rowView).OfType<SfCheckBox>().FirstOrDefault() ?? throw new InvalidOperationException("Row " + intRow + " has no check box");
            checkBox.IsChecked = checkBox.IsChecked != true;
        });

        public void Menu(string strItem) => Act(() =>
        {
            ToolbarItem item = m_pShown.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, strItem, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("No menu item '" + strItem + "'");
            ((IMenuItemController)item).Activate();
        });

        /// <summary>The hardware back button: the page may take it; else the navigation pops, or the app goes to the background.</summary>
        public void Back() => Act(() =>
        {
            if (TopLevel.SendBackButtonPressed()) return;
            if (TopLevel != Current.MainPage) _ = Current.MainPage.Navigation.PopModalAsync();
            else Console.WriteLine("(app sent to the background)");
        });

        /// <summary>The navigation bar shows its back arrow: the page is not the first of its navigation and keeps its back button.</summary>
        private bool CanGoUp => TopLevel is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(navigationPage.CurrentPage);

        /// <summary>The navigation bar's back arrow: pops the page.</summary>
        public void Up() => Act(() =>
        {
            if (!CanGoUp) throw new InvalidOperationException("No back arrow on the screen");
            _ = ((NavigationPage)TopLevel).PopAsync();
        });

        /// <summary>Answers the alert on screen with one of its buttons.</summary>
        public void Answer(string strButton) => Act(() =>
        {
            AlertArguments alert = Alert ?? throw new InvalidOperationException("No alert on the screen");
            bool blnAccept = string.Equals(strButton, alert.Accept, StringComparison.OrdinalIgnoreCase);
            if (!blnAccept && !string.Equals(strButton, alert.Cancel, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The alert has no button '" + strButton + "'");
            }
            lock (m_lstAlerts) m_lstAlerts.Remove(alert);
            alert.SetResult(blnAccept);
        });

        /// <summary>A scan: to the Zebra scanner when the app opened it, else the Honeywell reader's trigger.</summary>
        public void Scan(string strBarcode)
        {
            if (Zebra.IsOpen) Zebra.Scan(strBarcode).Wait();
            else Honeywell.AIDC.CrossPlatform.BarcodeReader.PressTrigger(strBarcode);
            Settle();
        }

        #endregion
    }
}
