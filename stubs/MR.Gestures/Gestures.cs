// Stand-in for MR.Gestures: Xamarin.Forms elements that raise tap, long-press, pan and pinch events.
// The host raises them for `tap`, `press`, `drag` and `pinch`.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class BaseGestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        /// <summary>
        /// Touches starts as one point at (0, 0) in this stub, whereas MR.Gestures fills it with
        /// the actual finger positions.
        /// </summary>
        public Point[] Touches { get; set; } = new Point[] { new Point(0, 0) };
    }

    public class TapEventArgs : BaseGestureEventArgs
    {
    }

    public class LongPressEventArgs : TapEventArgs
    {
    }

    public class PanEventArgs : BaseGestureEventArgs
    {
        public Point DeltaDistance { get; set; }
        public Point TotalDistance { get; set; }
    }

    public class PinchEventArgs : BaseGestureEventArgs
    {
        public double TotalScale { get; set; } = 1;
    }

    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressing;
        public event EventHandler<LongPressEventArgs> LongPressed;
        public event EventHandler<PanEventArgs> Panning;
        public event EventHandler<PanEventArgs> Panned;
        public event EventHandler<PinchEventArgs> Pinched;
    }

    public class Label : Xamarin.Forms.Label
    {
        public event EventHandler<TapEventArgs> Tapped;
    }

    public class Frame : Xamarin.Forms.Frame
    {
        public event EventHandler<TapEventArgs> Tapped;
    }
}
