// Stand-in for Syncfusion's SfCheckBox for Xamarin.Forms (not served by any registry here).
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>A check box with a caption; IsChecked binds two-way.</summary>
    public class SfCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false, BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfCheckBox));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }
}
