/*
 * Adds a bindable Type to Entry, chosen from the nested TypeEntry enum and Default unless set; the
 * class only stores the value and changes no input behaviour for either choice.
 */
using Xamarin.Forms;

namespace App.Controls
{
    public class EntryAdvanced : Entry
    {
        public enum TypeEntry
        {
            Default,
            PhoneCompany
        }

        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(TypeEntry), typeof(EntryAdvanced), TypeEntry.Default);

        public TypeEntry Type
        {
            get => (TypeEntry)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }
    }
}
