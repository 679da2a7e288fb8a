/*
 * Android renderer for FrameAdvanced that passes native click and long-click events on the frame
 * to the element's Click and LongPress methods. OnElementChanged attaches the handlers when the
 * renderer gets its first element and detaches them when it loses its element. Generic motion
 * events are fed to a GestureDetector built around a plain SimpleOnGestureListener, so detected
 * gestures produce no extra calls to the element.
 */
using Android.Content;
using System;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using App.Controls;

[assembly: ExportRenderer(typeof(global::App.Controls.FrameAdvanced), typeof(App.Droid.FrameAdvancedRenderer))]
namespace App.Droid
{
    public class FrameAdvancedRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        /// <summary>
        /// The listener overrides nothing, so the detector's gesture callbacks do only the default
        /// work.
        /// </summary>
        private readonly GestureDetector.SimpleOnGestureListener Listener;
        private readonly GestureDetector Detector;

        /// <summary>
        /// The GestureDetector constructor that takes no Context is deprecated on Android, so this
        /// constructor is marked the same way.
        /// </summary>
        [Obsolete]
        public FrameAdvancedRenderer(Context context) : base(context)
        {
            try
            {
                Listener = new GestureDetector.SimpleOnGestureListener();
                Detector = new GestureDetector(Listener);

                Detector.IsLongpressEnabled = true;
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            try
            {
                base.OnElementChanged(e);

                InitGestureEvents(e.OldElement, e.NewElement);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        private void InitGestureEvents(Frame oldElement, Frame newElement)
        {
            try
            {
                // A null new element means the renderer is being detached, so all three handlers
                // are removed.
                if (newElement == null)
                {
                    this.GenericMotion -= HandleGenericMotion;
                    this.LongClick -= HandleLongPress;
                    this.Click -= HandleClick;
                }

                // A null old element means the first attach. When the renderer moves from one
                // element to another, neither branch runs and the handlers stay attached.
                if (oldElement == null)
                {
                    this.GenericMotion += HandleGenericMotion;
                    this.LongClick += HandleLongPress;
                    this.Click += HandleClick;
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        /// <summary>
        /// The ?. guards only against a missing element. An element of another type would throw at
        /// the cast, and the exception would go to App.ManageException.
        /// </summary>
        private void HandleClick(object sender, EventArgs e)
        {
            try
            {
                ((FrameAdvanced)Element)?.Click();
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        private void HandleLongPress(object sender, LongClickEventArgs e)
        {
            try
            {
                ((FrameAdvanced)Element)?.LongPress();
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        private void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            try
            {
                // Only generic motion, such as pointer hover or scroll, reaches the detector.
                // Touch events are not routed here.
                Detector.OnTouchEvent(e.Event);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }
    }
}
