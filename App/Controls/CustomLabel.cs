/*
 * Adds a bindable JustifyText flag to Label, false unless set; the class only stores it through
 * its BindableProperty and lays out no text itself.
 */
using Xamarin.Forms;

namespace App.Controls
{
    public class CustomLabel : Label
    {
        public static readonly BindableProperty JustifyTextProperty = BindableProperty.Create(nameof(JustifyText), typeof(bool), typeof(CustomLabel), false);

        public bool JustifyText
        {
            get => (bool)GetValue(JustifyTextProperty);
            set => SetValue(JustifyTextProperty, value);
        }
    }
}
