// Stand-in for the Tizen platform (Tizen.UI): value types, views with the few layout rules the
// gadget's panel uses, windows with key grabs and touch delivery, the main loop's timer, and a
// plain renderer that writes a window out as text. It draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Tizen.Applications;
using Tizen.UI.Components;
using Tizen.UI.Layouts;

namespace Tizen.UI
{
    public record struct Point(float X, float Y);

    public record struct Size(float Width, float Height);

    public record struct Rect(float X, float Y, float Width, float Height);

    public record struct Thickness(float Left, float Top, float Right, float Bottom)
    {
        public Thickness(float uniform) : this(uniform, uniform, uniform, uniform)
        {
        }
    }

    public record struct Color(float R, float G, float B, float A)
    {
        public static Color White => new Color(1, 1, 1, 1);
        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color FromHex(string hex)
        {
            var rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
            return new Color((rgb >> 16 & 0xFF) / 255f, (rgb >> 8 & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1);
        }
    }

    public record struct OriginPoint(float X, float Y)
    {
        public static OriginPoint CenterLeft => new OriginPoint(0, 0.5f);
    }

    public class Shadow
    {
        public float BlurRadius { get; set; }
        public Color Color { get; set; }
        public Point Offset { get; set; }
    }

    public enum LayoutAlignment
    {
        Fill,
        Start,
        Center,
        End
    }

    public enum ResizePolicy
    {
        Fixed,
        FillToParent
    }

    public enum ClippingMode
    {
        Disabled,
        ClipToBoundingBox
    }

    public enum KeyState
    {
        Down,
        Up
    }

    public enum KeyGrabMode
    {
        Shared
    }

    public enum TouchState
    {
        Down,
        Up,
        Motion,
        Leave,
        Cancel
    }

    public enum KeyDeviceClass
    {
        None,
        Touch
    }

    public enum AccessibilityAction
    {
        Read
    }

    public record Key(string KeyPressedName, KeyState State);

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Key key)
        {
            KeyEvent = key;
        }

        public Key KeyEvent { get; }
    }

    public record TouchPoint(TouchState State, Point Position);

    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(TouchState state, Point position)
        {
            Touch = new[] { new TouchPoint(state, position) };
        }

        public TouchPoint[] Touch { get; }
        public bool Handled { get; set; }
    }

    public class InputEventArgs : EventArgs
    {
    }

    public class Timer
    {
        readonly int _interval;
        internal long Due;

        public Timer(int interval)
        {
            _interval = interval;
        }

        public event Func<bool> TickHandler;

        // Starts the countdown, or starts it again from now.
        public void Start()
        {
            Due = Environment.TickCount64 + _interval;
            CoreApplication.Timers.Add(this);
        }

        public void Stop() => CoreApplication.Timers.Remove(this);

        // Called by the main loop. The timer runs again unless the handler returned false, or
        // stopped or restarted it.
        internal void Tick()
        {
            var due = Due;
            if (TickHandler?.Invoke() != true)
            {
                Stop();
            }
            else if (Due == due)
            {
                Due += _interval;
            }
        }
    }

    class ViewCollection : Collection<View>
    {
        readonly View _owner;

        public ViewCollection(View owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, View item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }
    }

    public class View : IDisposable
    {
        float _width, _height, _desiredHeight = -1;
        bool _widthSet, _heightSet;
        internal Thickness LayoutMargin;
        internal LayoutAlignment HorizontalAlignment, VerticalAlignment;
        internal int GridRow;
        internal AbsoluteLayoutFlags AbsoluteFlags;
        internal Rect AbsoluteBounds;

        public View()
        {
            Children = new ViewCollection(this);
        }

        public IList<View> Children { get; }
        public View Parent { get; internal set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get => _width; set { _width = value; _widthSet = true; } }
        public float Height { get => _height; set { _height = value; _heightSet = true; } }
        public float DesiredWidth { get; set; } = -1;
        // A new desired height places the view again in its parent, as a relayout would.
        public float DesiredHeight { get => _desiredHeight; set { _desiredHeight = value; Parent?.PlaceChild(this); } }
        public ResizePolicy WidthResizePolicy { get; set; }
        public OriginPoint ParentOrigin { get; set; }
        public OriginPoint PivotPoint { get; set; }
        public bool PositionUsesPivotPoint { get; set; }
        public float Rotation { get; set; }
        public Size Scale { get; set; } = new Size(1, 1);
        /// <summary>
        /// BackgroundColor, BorderlineColor, CornerRadius, Opacity, ClippingMode and the shadow are
        /// only stored in this stub, and Render prints none of them; the platform paints them on
        /// screen.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public Color BorderlineColor { get; set; }
        public float CornerRadius { get; set; }
        public float Opacity { get; set; } = 1;
        public bool Focusable { get; set; }
        public bool AccessibilityHidden { get; set; }
        public ClippingMode ClippingMode { get; set; }
        public Shadow Shadow { get; private set; }
        public bool IsDisposed { get; private set; }
        public event EventHandler<TouchEventArgs> TouchEvent;
        public event EventHandler Relayout;

        public void SetShadow(Shadow shadow) => Shadow = shadow;

        public virtual void Add(View child) => Children.Add(child);

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Disposing only sets IsDisposed in this stub, whereas the platform's view also releases
        /// the native object behind it.
        /// </summary>
        protected virtual void Dispose(bool disposing) => IsDisposed = true;

        // Top left corner in the parent's coordinates, before rotation.
        internal Point Origin => PositionUsesPivotPoint && Parent != null
            ? new Point(X + ParentOrigin.X * Parent.Width - PivotPoint.X * Width, Y + ParentOrigin.Y * Parent.Height - PivotPoint.Y * Height)
            : new Point(X, Y);

        // The set size, else the desired size, else the natural size.
        internal Size Measured()
        {
            var natural = Natural();
            return new Size(_widthSet ? _width : DesiredWidth >= 0 ? DesiredWidth : natural.Width,
                _heightSet ? _height : DesiredHeight >= 0 ? DesiredHeight : natural.Height);
        }

        internal virtual Size Natural() => new Size(0, 0);

        internal void Place(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            if (width != _width || height != _height)
            {
                _width = width;
                _height = height;
                Relayout?.Invoke(this, EventArgs.Empty);
            }

            foreach (var child in Children)
            {
                PlaceChild(child);
            }
        }

        // A plain view places its children by their own X and Y.
        internal virtual void PlaceChild(View child)
        {
            var size = child.Measured();
            child.Place(child.X, child.Y, child.WidthResizePolicy == ResizePolicy.FillToParent ? Width : size.Width, size.Height);
        }

        // Places this view in a layout cell, inside its margin. Fill stretches it only where it has
        // no size of its own; otherwise Fill centres it like Center.
        internal void PlaceIn(Rect cell)
        {
            var size = Measured();
            var m = LayoutMargin;
            float roomWidth = cell.Width - m.Left - m.Right, roomHeight = cell.Height - m.Top - m.Bottom;
            var width = !_widthSet && DesiredWidth < 0 && HorizontalAlignment == LayoutAlignment.Fill ? roomWidth : size.Width;
            var height = !_heightSet && DesiredHeight < 0 && VerticalAlignment == LayoutAlignment.Fill ? roomHeight : size.Height;
            Place(Align(HorizontalAlignment, cell.X + m.Left, roomWidth, width), Align(VerticalAlignment, cell.Y + m.Top, roomHeight, height), width, height);
        }

        static float Align(LayoutAlignment alignment, float start, float room, float size) => alignment switch
        {
            LayoutAlignment.Start => start,
            LayoutAlignment.End => start + room - size,
            _ => start + (room - size) / 2,
        };

        // Maps a point from the parent's coordinates into this view's, undoing its rotation about
        // its centre.
        internal Point ToLocal(Point point)
        {
            var origin = Origin;
            float dx = point.X - origin.X - Width / 2, dy = point.Y - origin.Y - Height / 2;
            var angle = -Rotation * MathF.PI / 180;
            float cos = MathF.Cos(angle), sin = MathF.Sin(angle);
            return new Point(dx * cos - dy * sin + Width / 2, dx * sin + dy * cos + Height / 2);
        }

        internal Point FromWindow(Point point) => ToLocal(Parent == null ? point : Parent.FromWindow(point));

        // The topmost view whose frame holds the point, given in the parent's coordinates.
        internal View HitTest(Point point)
        {
            // ToLocal undoes rotation only, so Scale plays no part in hit testing here: a view
            // scaled to 1.5 is still hit within its unscaled Width and Height, unlike the
            // platform, which tests against the view's full transform.
            var local = ToLocal(point);
            foreach (var child in Children.Reverse())
            {
                var hit = child.HitTest(local);
                if (hit != null)
                {
                    return hit;
                }
            }

            return local.X >= 0 && local.Y >= 0 && local.X < Width && local.Y < Height ? this : null;
        }

        internal bool OnTouch(TouchEventArgs e)
        {
            TouchEvent?.Invoke(this, e);
            return e.Handled;
        }

        internal virtual string Describe() => "";

        internal void Render(StringBuilder text, string indent)
        {
            var origin = Origin;
            text.AppendLine().Append(indent).Append(FormattableString.Invariant($"{GetType().Name} ({origin.X:0.##}, {origin.Y:0.##}) {Width:0.##}x{Height:0.##}"));
            if (Rotation != 0)
            {
                text.Append(FormattableString.Invariant($" rotated {Rotation:0.##}"));
            }

            if (Scale != new Size(1, 1))
            {
                text.Append(FormattableString.Invariant($" scale {Scale.Width:0.##}"));
            }

            text.Append(Describe());
            foreach (var child in Children)
            {
                child.Render(text, indent + "  ");
            }
        }
    }

    public class ViewGroup : View
    {
    }

    // A window's layer lays out each view added to it.
    public class Layer : View
    {
        /// <summary>
        /// The child is laid out at once, inside Add, in this stub, where the platform lays views
        /// out in its next layout pass.
        /// </summary>
        public override void Add(View child)
        {
            base.Add(child);
            PlaceChild(child);
        }
    }

    public class Window : IDisposable
    {
        static readonly List<Window> s_windows = new List<Window>();
        static readonly Dictionary<string, int> s_keyCodes = new Dictionary<string, int>
        {
            ["XF86AudioRaiseVolume"] = 200,
            ["XF86AudioLowerVolume"] = 201,
        };
        static Window s_default;
        readonly SortedSet<int> _grabbedKeys = new SortedSet<int>();
        bool _transparent, _focusSkip;
        Color _backgroundColor = Color.White;
        Point _position;
        /// <summary>
        /// A new window starts at a fixed 1920x1080 at (0, 0) in this stub; SetSize and SetPosition
        /// only store numbers that Render prints, where the platform sizes and moves a real window.
        /// </summary>
        Size _size = new Size(1920, 1080);
        View _touchedView;

        public Window(string name)
        {
            Name = name;
            s_windows.Add(this);
        }

        public static Window Default => s_default ??= new Window("Default Window");
        public static IReadOnlyList<Window> All => s_windows;
        public string Name { get; }
        public Layer DefaultLayer { get; } = new Layer();
        public bool IsVisible { get; private set; } = true;
        public bool IsLowered { get; private set; }
        public bool IsDisposed { get; private set; }
        public event EventHandler<KeyEventArgs> KeyEvent;
        public event EventHandler<TouchEventArgs> TouchEvent;

        /// <summary>
        /// Show, Hide, Raise and Lower only set flags that FeedTouch and Render read in this stub;
        /// the platform maps, hides and restacks the real window.
        /// </summary>
        public void Show() => IsVisible = true;

        public void Hide() => IsVisible = false;

        public void Raise() => IsLowered = false;

        public void Lower() => IsLowered = true;

        public void Dispose()
        {
            IsDisposed = true;
            s_windows.Remove(this);
        }

        /// <summary>
        /// Transparency, background colour and focus skip are only kept for Render in this stub,
        /// where the platform applies them to the window.
        /// </summary>
        public void SetTransparency(bool transparent) => _transparent = transparent;

        public void SetBackgroundColor(Color color) => _backgroundColor = color;

        public void SetFocusSkip(bool skip) => _focusSkip = skip;

        public void SetPosition(Point position) => _position = position;

        public void SetSize(int width, int height) => _size = new Size(width, height);

        public Size GetSize() => _size;

        /// <summary>
        /// The grab mode is ignored in this stub and every grab takes effect, whereas the platform
        /// decides by the mode which grabbing windows receive a key.
        /// </summary>
        public void GrabKey(int keyCode, KeyGrabMode mode) => _grabbedKeys.Add(keyCode);

        public void UngrabKey(int keyCode) => _grabbedKeys.Remove(keyCode);

        // A key goes to every window that grabbed its code, shown or hidden.
        public static void FeedKey(string keyName, KeyState state)
        {
            if (!s_keyCodes.TryGetValue(keyName, out var code))
            {
                return;
            }

            foreach (var window in s_windows.Where(w => w._grabbedKeys.Contains(code)).ToList())
            {
                window.KeyEvent?.Invoke(window, new KeyEventArgs(new Key(keyName, state)));
            }
        }

        // The view under the point and then its parents get the touch until one handles it; the
        // view that handled a press gets the rest of that touch. What no view handles reaches
        // the window.
        public void FeedTouch(Point point, TouchState state)
        {
            if (!IsVisible || IsLowered)
            {
                return;
            }

            var views = _touchedView != null ? new[] { _touchedView } : ViewsAt(point);
            var handler = views.FirstOrDefault(view => view.OnTouch(new TouchEventArgs(state, view.FromWindow(point))));
            if (state == TouchState.Down)
            {
                _touchedView = handler;
            }
            else if (state is TouchState.Up or TouchState.Cancel)
            {
                _touchedView = null;
            }

            if (handler == null)
            {
                TouchEvent?.Invoke(this, new TouchEventArgs(state, point));
            }
        }

        // A screen reader action on the control at the point; returns what it reads out.
        public string ReadAccessibility(Point point, AccessibilityAction action)
        {
            var control = ViewsAt(point).OfType<InteractiveProgress>().FirstOrDefault();
            control?.OnAccessibilityActionReceived(action);
            return control?.AccessibilityValue;
        }

        IEnumerable<View> ViewsAt(Point point)
        {
            for (var view = DefaultLayer.HitTest(point); view != null; view = view.Parent)
            {
                yield return view;
            }
        }

        public string Render()
        {
            var text = new StringBuilder(FormattableString.Invariant(
                $"{Name}: {(IsVisible ? "shown" : "hidden")}, {(IsLowered ? "lowered" : "raised")}, at ({_position.X:0.##}, {_position.Y:0.##}), {_size.Width:0.##}x{_size.Height:0.##}"));
            text.Append(_transparent ? ", transparent" : "").Append(_backgroundColor.A == 0 ? ", clear background" : "").Append(_focusSkip ? ", focus skip" : "");
            text.Append(", keys [").AppendJoin(' ', _grabbedKeys).Append(']').Append(IsDisposed ? ", disposed" : "");
            foreach (var view in DefaultLayer.Children)
            {
                view.Render(text, "  ");
            }

            return text.ToString();
        }
    }

    public static class ViewExtensions
    {
        // 1 dp is 1 px on the stand-in screen.
        public static float Dp(this float value) => value;

        public static float Dp(this int value) => value;

        public static T Self<T>(this T view, out T self) where T : View
        {
            self = view;
            return view;
        }

        public static T Margin<T>(this T view, float left, float top, float right, float bottom) where T : View
        {
            view.LayoutMargin = new Thickness(left, top, right, bottom);
            return view;
        }

        public static T HorizontalLayoutAlignment<T>(this T view, LayoutAlignment alignment) where T : View
        {
            view.HorizontalAlignment = alignment;
            return view;
        }

        public static T VerticalLayoutAlignment<T>(this T view, LayoutAlignment alignment) where T : View
        {
            view.VerticalAlignment = alignment;
            return view;
        }

        public static T Center<T>(this T view) where T : View => view.HorizontalLayoutAlignment(LayoutAlignment.Center).VerticalLayoutAlignment(LayoutAlignment.Center);

        public static T Fill<T>(this T view) where T : View => view.HorizontalLayoutAlignment(LayoutAlignment.Fill).VerticalLayoutAlignment(LayoutAlignment.Fill);

        public static T FillHorizontal<T>(this T view) where T : View => view.HorizontalLayoutAlignment(LayoutAlignment.Fill);

        public static T StartVertical<T>(this T view) where T : View => view.VerticalLayoutAlignment(LayoutAlignment.Start);

        public static T Row<T>(this T view, int row) where T : View
        {
            view.GridRow = row;
            return view;
        }

        public static T LayoutFlags<T>(this T view, AbsoluteLayoutFlags flags) where T : View
        {
            view.AbsoluteFlags = flags;
            return view;
        }

        public static T LayoutBounds<T>(this T view, float x, float y, float width, float height) where T : View
        {
            view.AbsoluteBounds = new Rect(x, y, width, height);
            return view;
        }

        // The plain renderer lays out no text, so the alignment is not kept.
        public static Label TextCenter(this Label label) => label;

        public static ImageView ImagePadding(this ImageView image, Thickness padding)
        {
            image.Padding = padding;
            return image;
        }
    }
}
