/*
 * Checks that the app's custom Xamarin.Forms controls give their native Android views the expected
 * colours, padding, margins, justification, font size and touch events. Each test launches the app
 * afresh with Droid.Launch, puts one control on the page with Droid.Show so its renderer is
 * created and laid out, and then reads the native view through the renderer or Droid.ControlOf.
 * Launch must come first in every test, since Show writes into the current application's main
 * page.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Color = Xamarin.Forms.Color;

namespace App.Droid.Tests
{
    public class RendererTests
    {
        /// <summary>
        /// Works only while the view's background is a plain ColorDrawable; any other drawable
        /// makes the cast throw and fails the test.
        /// </summary>
        private static int BackgroundOf(Android.Views.View view) => ((ColorDrawable)view.Background).Color.ToArgb();

        [Fact]
        public void CustomButtonShowsTheColoursOfItsState()
        {
            Droid.Launch();
            // The button starts disabled, so the first checks see the disabled colours and the
            // later ones the normal colours.
            var button = Droid.Show(new CustomButton
            {
                IsEnabled = false,
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                TextColorDisabled = Color.Gray,
                BackgroundColorDisabled = Color.Silver
            }, new Rectangle(0, 0, 100, 40));
            var control = Droid.ControlOf<Android.Widget.Button>(button);
            Assert.Equal(Color.Gray.ToAndroid().ToArgb(), control.CurrentTextColor);
            Assert.Equal(Color.Silver.ToAndroid().ToArgb(), BackgroundOf(control));

            // No second Show follows, so the same native control has to follow the property
            // change: the renderer is expected to recolour it in place.
            button.IsEnabled = true;

            Assert.Equal(Color.Black.ToAndroid().ToArgb(), control.CurrentTextColor);
            Assert.Equal(Color.White.ToAndroid().ToArgb(), BackgroundOf(control));
        }

        /// <summary>
        /// The third case asks for justification on API 25, one below 26, and still expects None,
        /// so the SDK level rules over the JustifyText flag.
        /// </summary>
        [Theory]
        [InlineData(true, BuildVersionCodes.UpsideDownCake, JustificationMode.InterWord)]
        [InlineData(false, BuildVersionCodes.UpsideDownCake, JustificationMode.None)]
        [InlineData(true, (BuildVersionCodes)25, JustificationMode.None)]
        public void CustomLabelJustifiesFromApi26WhenAsked(bool justify, BuildVersionCodes sdk, JustificationMode expected)
        {
            Droid.Launch(sdk: sdk);

            var label = Droid.Show(new CustomLabel { Text = "Some words to justify", JustifyText = justify }, new Rectangle(0, 0, 100, 40));

            Assert.Equal(expected, Droid.ControlOf<Android.Widget.TextView>(label).JustificationMode);
        }

        /// <summary>
        /// PhoneCompany entries get 5 dp left and right and no top or bottom padding, while the
        /// default type gets 12 on every side; both keep a white background.
        /// </summary>
        [Theory]
        [InlineData(EntryAdvanced.TypeEntry.PhoneCompany, 5, 0)]
        [InlineData(EntryAdvanced.TypeEntry.Default, 12, 12)]
        public void EntryAdvancedIsWhiteAndPhoneCompanyIsInset(EntryAdvanced.TypeEntry type, int horizontal, int vertical)
        {
            Droid.Launch();

            var control = Droid.ControlOf<Android.Widget.EditText>(Droid.Show(new EntryAdvanced { Type = type }, new Rectangle(0, 0, 200, 40)));

            Assert.Equal(Android.Graphics.Color.White.ToArgb(), BackgroundOf(control));
            Assert.Equal((horizontal, vertical, horizontal, vertical), (control.PaddingLeft, control.PaddingTop, control.PaddingRight, control.PaddingBottom));
        }

        [Fact]
        public void FrameAdvancedRaisesClickAndLongPress()
        {
            Droid.Launch();
            var frame = Droid.Show(new FrameAdvanced(), new Rectangle(0, 0, 100, 100));
            int clicks = 0, longPresses = 0;
            frame.Clicked += (s, e) => clicks++;
            frame.LongPressed += (s, e) => longPresses++;
            var view = Platform.GetRenderer(frame).View;

            view.PerformClick();
            view.PerformLongClick();
            // A plain Down generic motion event must count as neither a click nor a long press, so
            // each counter stays at one.
            view.DispatchGenericMotionEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 5, 5, 0));

            Assert.Equal((1, 1), (clicks, longPresses));
        }

        /// <summary>
        /// Each row traces the clamp of the computed 25.5: within 8 to 40 it gives 25, a maximum of
        /// 20 caps it at 20, and a minimum of 30 raises it to 30.
        /// </summary>
        [Theory]
        [InlineData(8, 40, 25)]
        [InlineData(8, 20, 20)]
        [InlineData(30, 40, 30)]
        public void LabelAdvancedFitsItsFontSizeToItsAreaWithinMinAndMax(double min, double max, double expected)
        {
            Droid.Launch();

            // 200 x 60 dp and 11 characters: sqrt(200 * 60 / (11 * 1.2 * 1.4)) = 25.5.
            var label = Droid.Show(new LabelAdvanced { Text = "Hello world", MinFontSize = min, MaxFontSize = max }, new Rectangle(0, 0, 200, 60));

            Assert.Equal(expected, label.FontSize);
        }

        [Fact]
        public void PickerAdvancedHasNoMarginsPaddingOrBackground()
        {
            Droid.Launch();
            var picker = Droid.Show(new PickerAdvanced { ItemsSource = new[] { "A", "B" } }, new Rectangle(0, 0, 200, 40));
            var renderer = Platform.GetRenderer(picker).View;
            var control = Droid.ControlOf<Android.Widget.EditText>(picker);

            var margins = (ViewGroup.MarginLayoutParams)control.LayoutParameters;
            Assert.Equal((0, 0, 0, 0), (margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin));
            // The renderer and its inner EditText share one LayoutParams object, so clearing the
            // margins of one clears the other.
            Assert.Same(margins, renderer.LayoutParameters);
            Assert.Equal((0, 0, 0, 0), (control.PaddingLeft, control.PaddingTop, control.PaddingRight, control.PaddingBottom));
            Assert.Equal((0, 0), (renderer.PaddingLeft, renderer.PaddingBottom));
            Assert.Null(control.Background);
        }
    }
}
