/*
 * A Picker with no added members; it acts as Picker but is a distinct type.
 */
using Xamarin.Forms;

namespace App.Controls
{
    public class PickerAdvanced : Picker
    {
    }
}
