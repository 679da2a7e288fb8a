// Stand-in for Android.Views, Android.Widget and Android.Text: views that keep what the code sets,
// measure, lay out and draw themselves and their children, and raise the events that the host's
// Perform*/Dispatch* calls stand for.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum LayerType
    {
        None,
        Software,
        Hardware
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }

        /// <summary>
        /// The down time, event time and meta state are dropped, unlike Android's MotionEvent,
        /// which keeps them for GetDownTime, EventTime and MetaState.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { Action = action, X = x, Y = y };
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public ViewGroup Parent { get; internal set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public LayerType LayerType { get; private set; }
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<GenericMotionEventArgs> GenericMotion;
        public event EventHandler<TouchEventArgs> Touch;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>As Android's default: the spec's size, or no size when unspecified.</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(DefaultSize(widthMeasureSpec), DefaultSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        private static int DefaultSize(int measureSpec) =>
            MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(measureSpec);

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r - l != Width || b - t != Height;
            (Left, Top, Width, Height) = (l, t, r - l, b - t);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>Fills the background, then draws the children at their offsets.</summary>
        public virtual void Draw(Canvas canvas)
        {
            Background?.Draw(canvas);
        }

        /// <summary>
        /// The location is the sum of Left and Top up the parent chain, with no scroll offsets and
        /// no window position, both of which Android takes into account.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            location[0] = location[1] = 0;
            for (var view = this; view != null; view = view.Parent)
            {
                location[0] += view.Left;
                location[1] += view.Top;
            }
        }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        public bool DispatchGenericMotionEvent(MotionEvent e)
        {
            var args = new GenericMotionEventArgs(true, e);
            GenericMotion?.Invoke(this, args);
            return GenericMotion != null && args.Handled;
        }

        /// <summary>
        /// Only this view's Touch event is raised: unlike Android, a ViewGroup passes nothing on to
        /// its children, and nothing falls back to the view's own touch handling when no handler
        /// took the event.
        /// </summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(false, e);
            Touch?.Invoke(this, args);
            return args.Handled;
        }

        public enum MeasureSpecMode
        {
            Unspecified = 0,
            Exactly = 1 << 30,
            AtMost = 2 << 30
        }

        public static class MeasureSpec
        {
            private const int ModeMask = 3 << 30;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class GenericMotionEventArgs : EventArgs
        {
            public GenericMotionEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        /// <summary>
        /// No check is made that the child has no parent yet, unlike Android, which throws
        /// IllegalStateException for such a child; no new layout is requested either.
        /// </summary>
        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var child in children)
            {
                canvas.SKCanvas.Save();
                canvas.SKCanvas.Translate(child.Left, child.Top);
                canvas.SKCanvas.ClipRect(new SkiaSharp.SKRect(0, 0, child.Width, child.Height));
                child.Draw(canvas);
                canvas.SKCanvas.Restore();
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source.Width, source.Height)
            {
            }

            public int LeftMargin { get; private set; }
            public int TopMargin { get; private set; }
            public int RightMargin { get; private set; }
            public int BottomMargin { get; private set; }

            public void SetMargins(int left, int top, int right, int bottom) =>
                (LeftMargin, TopMargin, RightMargin, BottomMargin) = (left, top, right, bottom);
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        private readonly SimpleOnGestureListener listener;

        public GestureDetector(SimpleOnGestureListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// The stub keeps this value without reading it, and it never detects a long press, where
        /// Android, with it set, calls OnLongPress after a held down.
        /// </summary>
        public bool IsLongpressEnabled { get; set; }

        /// <summary>Hands a down to OnDown and an up to OnSingleTapUp.</summary>
        public bool OnTouchEvent(MotionEvent e) => e.Action switch
        {
            MotionEventActions.Down => listener.OnDown(e),
            MotionEventActions.Up => listener.OnSingleTapUp(e),
            _ => false
        };

        public class SimpleOnGestureListener : Java.Lang.Object
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }
}

namespace Android.Text
{
    public enum JustificationMode
    {
        None = 0,
        InterWord = 1
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) =>
            Android.OS.Looper.MyLooper() == null
                ? throw new Java.Lang.RuntimeException("Can't toast on a thread that has not called Looper.prepare()")
                : new Toast { text = text };

        /// <summary>
        /// Nothing is shown on a screen: the text goes to the console and into
        /// ActivityThread.LastToast, where Android would display it for the chosen length.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("Toast: " + text);
            Android.App.ActivityThread.LastToast = text;
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public float TextSize { get; set; }
        public int CurrentTextColor { get; private set; }
        public Android.Text.JustificationMode JustificationMode { get; set; }

        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    /// <summary>An EditText: an underline background and padding, as Android's default style gives it.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            var inset = (int)(4 * context.Resources.DisplayMetrics.Density);
            Background = new Drawable();
            SetPadding(inset, inset, inset, inset);
        }
    }

    public class ListView : View
    {
        public ListView(Context context) : base(context)
        {
        }

        public int Count { get; set; }
        public int RowHeight { get; set; }

        /// <summary>The row under a point of this view, -1 off the rows.</summary>
        public int PointToPosition(int x, int y)
        {
            // Rows are taken to start at the top, all RowHeight tall, with no scrolling or
            // dividers, unlike Android's ListView, which finds the row from its laid-out child
            // views and first visible position.
            if (x < 0 || x >= Width || y < 0 || RowHeight <= 0)
                return -1;
            var row = y / RowHeight;
            return row < Count ? row : -1;
        }
    }
}
