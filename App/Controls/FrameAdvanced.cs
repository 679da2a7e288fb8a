/*
 * Lets code raise Clicked and LongPressed on a Frame by calling Click and LongPress; each passes
 * EventArgs.Empty and does nothing when no handler is attached.
 */
using System;
using Xamarin.Forms;

namespace App.Controls
{
    public class FrameAdvanced : Frame
    {
        public event EventHandler Clicked;
        public event EventHandler LongPressed;

        public void Click()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public void LongPress()
        {
            LongPressed?.Invoke(this, EventArgs.Empty);
        }
    }
}
