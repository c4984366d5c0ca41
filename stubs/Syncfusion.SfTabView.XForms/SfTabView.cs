// Stand-in for Syncfusion's SfTabView for Xamarin.Forms (not served by any registry here): a view
// holding tab items, each with a title and content, and the look settings the app sets.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode { Text, Image, ImageWithText }

    public enum OverflowMode { Scroll, DropDown }

    public enum TabHeaderPosition { Top, Bottom }

    public enum SelectionIndicatorPosition { Top, Bottom, Fill }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
        public SelectionIndicatorPosition Position { get; set; }
    }

    /// <summary>One tab: its header look and the view shown when it is selected.</summary>
    public class SfTabItem
    {
        public string Title { get; set; }
        public Color SelectionColor { get; set; }
        public Color TitleFontColor { get; set; }
        public Color FontIconFontColor { get; set; }
        public double TitleFontSize { get; set; }
        public string FontIconFontFamily { get; set; }
        public string IconFont { get; set; }
        public View Content { get; set; }
    }

    public class SfTabView : View
    {
        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();
        public TabDisplayMode DisplayMode { get; set; }
        public bool EnableSwiping { get; set; }
        public OverflowMode OverflowMode { get; set; }
        public TabHeaderPosition TabHeaderPosition { get; set; }
        public int VisibleHeaderCount { get; set; }
        public Color TabHeaderBackgroundColor { get; set; }
        public double TabHeight { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }
    }
}
