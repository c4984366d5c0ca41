// Stand-in for Syncfusion's SfListView for Xamarin.Forms (not served by any registry here): the
// bindable members and events the app uses. A host's renderer draws it and calls Tap and Swipe.
using System;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// Imitates the bindable surface of a list control, each property backed by a BindableProperty
    /// with the defaults shown; the host drives it through Tap and Swipe, which set SelectedItem or
    /// SwipingItem before raising ItemTapped or SwipeEnded, so handlers already read the new value,
    /// and nothing here lays out or draws rows.
    /// </summary>
    public enum AutoFitMode { None, Height, DynamicHeight }

    public enum SelectionMode { None, Single, Multiple }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    /// <summary>A list of rows drawn from ItemTemplate, with a header and a swipe template.</summary>
    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        public static readonly BindableProperty SwipingItemProperty = BindableProperty.Create(nameof(SwipingItem), typeof(object), typeof(SfListView));

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SwipingItem { get => GetValue(SwipingItemProperty); set => SetValue(SwipingItemProperty, value); }

        /// <summary>A touch on a row: selects it (unless selection is off) and raises ItemTapped.</summary>
        public void Tap(object item)
        {
            if (SelectionMode != SelectionMode.None)
            {
                SelectedItem = item;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
        }

        /// <summary>A swipe on a row: it becomes the swiping item and SwipeEnded is raised.</summary>
        public void Swipe(object item)
        {
            if (!AllowSwiping)
            {
                return;
            }
            SwipingItem = item;
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemData = item });
        }
    }
}
