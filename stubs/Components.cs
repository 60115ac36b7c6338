// Stand-in for the Tizen platform (Tizen.UI.Components and its Material and Animations parts):
// label, image, the interactive progress control that the slider builds on, slider defaults,
// and animations that take effect when played, as there are no frames to draw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Tizen.UI.Components
{
    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public float FontSize { get; set; }

        internal override string Describe() => $" text \"{Text}\"";
    }

    public class ImageView : View
    {
        internal Thickness Padding;

        /// <summary>
        /// ResourceUrl is only stored in this stub, and Describe checks whether the file exists;
        /// unlike the platform's image view, no image is loaded or shown.
        /// </summary>
        public string ResourceUrl { get; set; }

        internal override string Describe() =>
            $" image {Path.GetRelativePath(AppContext.BaseDirectory, ResourceUrl ?? "")}{(File.Exists(ResourceUrl) ? "" : " (missing)")}";
    }

    // A value within minimum..maximum that code or a touch along the visual range sets.
    public class InteractiveProgress : View
    {
        readonly float _minimum, _maximum;
        float _value;
        View _body;
        bool _sliding;

        public InteractiveProgress(float minimum, float maximum)
        {
            _minimum = minimum;
            _maximum = maximum;
            _value = minimum;
            TouchEvent += OnTouch;
        }

        public event EventHandler<InputEventArgs> ValueChangeStarted;
        public event EventHandler<InputEventArgs> ValueChanged;
        public event EventHandler<InputEventArgs> ValueChangeFinished;
        public float Value { get => _value; set => SetValue(value, null, KeyDeviceClass.None); }
        public float ValueRatio => (_value - _minimum) / (_maximum - _minimum);
        public float PointRatio { get; private set; }
        public bool IsEnabled { get; set; } = true;
        public string AccessibilityValue { get; set; }

        protected View Body
        {
            get => _body;
            set
            {
                _body = value;
                Add(value);
            }
        }

        protected virtual Rect GetVisualRangeBounds() => new Rect(0, 0, Width, Height);

        protected virtual void OnPointRatioChanged(bool valueUpdated, KeyDeviceClass device)
        {
        }

        protected virtual float GetKeyStep() => 1;

        protected virtual string GetAccessibilityValueText() => Value.ToString(CultureInfo.InvariantCulture);

        protected internal virtual bool OnAccessibilityActionReceived(AccessibilityAction actionType) => true;

        // A press changes nothing; each motion and the release set the value from the point's x
        // within the visual range. A release or cancel ends a drag that a motion began.
        protected virtual void OnTouch(object sender, TouchEventArgs e)
        {
            var touch = e.Touch[0];
            if (touch.State == TouchState.Motion && !_sliding)
            {
                _sliding = true;
                ValueChangeStarted?.Invoke(this, new InputEventArgs());
            }

            if (touch.State is TouchState.Motion or TouchState.Up)
            {
                var bounds = GetVisualRangeBounds();
                var ratio = Math.Clamp((touch.Position.X - bounds.X) / bounds.Width, 0, 1);
                SetValue(_minimum + ratio * (_maximum - _minimum), ratio, KeyDeviceClass.Touch);
            }

            if (_sliding && touch.State is TouchState.Up or TouchState.Cancel)
            {
                _sliding = false;
                ValueChangeFinished?.Invoke(this, new InputEventArgs());
            }
        }

        void SetValue(float value, float? ratio, KeyDeviceClass device)
        {
            value = Math.Clamp(value, _minimum, _maximum);
            var updated = value != _value;
            _value = value;
            PointRatio = ratio ?? ValueRatio;
            if (updated || ratio != null)
            {
                OnPointRatioChanged(updated, device);
            }

            if (updated)
            {
                ValueChanged?.Invoke(this, new InputEventArgs());
            }
        }

        // The body fills the control.
        internal override Size Natural() => _body?.Measured() ?? new Size(0, 0);

        internal override void PlaceChild(View child) => child.Place(0, 0, Width, Height);

        internal override string Describe() => FormattableString.Invariant($" value {Value:0.##}");
    }
}

namespace Tizen.UI.Components.Material
{
    public class SliderVariables
    {
        public static SliderVariables Default => new SliderVariables();

        public Thickness Padding { get; }
        public Color TrackColor { get; } = Color.FromHex("#49454E");
        public Color TrailColor { get; } = Color.White;
    }
}

namespace Tizen.UI.Components.Animations
{
    public enum BuiltinAlphaFunctions
    {
        EaseInOut
    }

    public enum AnimationEndAction
    {
        Stop
    }

    public class AlphaFunction
    {
        // Scales take effect when played, so the curve is not used.
        public AlphaFunction(BuiltinAlphaFunctions function)
        {
        }
    }

    public class Animation
    {
        readonly List<(View View, Size Scale)> _scales = new List<(View View, Size Scale)>();

        public AnimationEndAction EndAction { get; set; }

        public AnimatedView Animate(View view) => new AnimatedView(_scales, view);

        /// <summary>
        /// Play sets each recorded scale at once and then empties the list, so a second Play
        /// changes nothing; the platform's animation moves the view toward the scale over the given
        /// duration instead.
        /// </summary>
        public void Play()
        {
            foreach (var (view, scale) in _scales)
            {
                view.Scale = scale;
            }

            _scales.Clear();
        }

        public void Clear() => _scales.Clear();
    }

    public class AnimatedView
    {
        readonly List<(View View, Size Scale)> _scales;
        readonly View _view;

        internal AnimatedView(List<(View View, Size Scale)> scales, View view)
        {
            _scales = scales;
            _view = view;
        }

        /// <summary>
        /// The duration and alpha function are ignored in this stub; only the view and its target
        /// scale are recorded for Play.
        /// </summary>
        public AnimatedView ScaleTo(Size scale, int duration, AlphaFunction alpha)
        {
            _scales.Add((_view, scale));
            return this;
        }
    }

    // The cubic Bezier from (0, 0) to (1, 1) with two control points.
    public class Bezier
    {
        readonly Point _first, _second;

        public Bezier(Point first, Point second)
        {
            _first = first;
            _second = second;
        }

        // Finds the curve's parameter for x by bisection, then returns y there.
        public float Ease(float x)
        {
            float low = 0, high = 1, t = x;
            for (var i = 0; i < 32; i++)
            {
                t = (low + high) / 2;
                if (Coordinate(t, _first.X, _second.X) < x)
                {
                    low = t;
                }
                else
                {
                    high = t;
                }
            }

            return Coordinate(t, _first.Y, _second.Y);
        }

        static float Coordinate(float t, float first, float second) =>
            3 * (1 - t) * (1 - t) * t * first + 3 * (1 - t) * t * t * second + t * t * t;
    }
}
