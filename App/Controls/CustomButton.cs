/*
 * Adds two bindable colours to Button for its disabled state, TextColorDisabled and
 * BackgroundColorDisabled, each Color.Default unless set. Each property reads and writes the value
 * held by its static BindableProperty, so bindings, styles and direct sets all change the same
 * stored colour.
 */
using Xamarin.Forms;

namespace App.Controls
{
    public class CustomButton : Button
    {
        public static readonly BindableProperty TextColorDisabledProperty = BindableProperty.Create(nameof(TextColorDisabled), typeof(Color), typeof(CustomButton), Color.Default);
        public static readonly BindableProperty BackgroundColorDisabledProperty = BindableProperty.Create(nameof(BackgroundColorDisabled), typeof(Color), typeof(CustomButton), Color.Default);

        public Color TextColorDisabled
        {
            get => (Color)GetValue(TextColorDisabledProperty);
            set => SetValue(TextColorDisabledProperty, value);
        }

        public Color BackgroundColorDisabled
        {
            get => (Color)GetValue(BackgroundColorDisabledProperty);
            set => SetValue(BackgroundColorDisabledProperty, value);
        }
    }
}
