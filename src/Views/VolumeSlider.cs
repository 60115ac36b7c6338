/*
 * Draws a horizontal track inside a grid, with a clipped trail and a round handle, and keeps them
 * in step with the ratio of the base InteractiveProgress. OnRelayout watches the track container's
 * size. When the width changes, it resizes the trail and rebuilds a Bezier easing curve.
 * UpdateTrail then sets the clipper width from the eased ratio and moves the handle by the raw
 * ratio. Touch motion scales the handle up and a release scales it back, both using one reused
 * Animation. Protected virtual hooks let subclasses react when parts are added or when the trail
 * moves.
 */
using System;
using System.Diagnostics;
using Tizen.UI;
using Tizen.UI.Components;
using Tizen.UI.Components.Animations;
using Tizen.UI.Components.Material;
using Tizen.UI.Layouts;

namespace VolumeGadget.Views
{
    /// <summary>
    /// A slider that increases or decreases its value by approximately a constant step.
    /// </summary>
    internal class VolumeSlider : InteractiveProgress
    {
        /// <summary>
        /// _trail is kept at the full track width inside _trailClipper, whose width grows with the
        /// value. Only the part of the trail inside the clipper shows.
        /// </summary>
        View _track, _trackContainer, _trailClipper, _trail, _handle;
        /// <summary>
        /// These are the last sizes read from _trackContainer in OnRelayout. _trackWidth stays 0
        /// until the first layout, and until then UpdateTrail puts the trail and handle at zero.
        /// </summary>
        float
            _trackHeight,
            _trackWidth;
        /// <summary>
        /// Null until the track is wider than the handle. While it is null, EaseTrailRatio returns
        /// the ratio unchanged.
        /// </summary>
        Bezier _trailEasing;

        private static readonly AlphaFunction s_scaleAlpha = new AlphaFunction(BuiltinAlphaFunctions.EaseInOut);

        /// <summary>
        /// Creates an instance of <see cref="Slider" /> with default variables.
        /// </summary>
        public VolumeSlider(float minimumValue, float maximumValue) : this(minimumValue, maximumValue, SliderVariables.Default)
        {
        }
        /// <summary>
        /// The previous touch state, used by OnTouch to detect when a drag starts and ends.
        /// </summary>
        TouchState _lastTouchState = TouchState.Up;
        Animation _animation;
        Color _handleColor = Color.White;

        /// <summary>
        /// Creates an instance of <see cref="Slider" />.
        /// </summary>
        public VolumeSlider(float minimumValue, float maximumValue, SliderVariables variables) : base(minimumValue, maximumValue)
        {
            Construct(variables);
        }
        /// <summary>
        /// <inheritdoc cref="Slider.TrackThickness"/><br/><br/>
        /// Units for height are always dp.
        /// </summary>
        public float TrackThickness
        {
            get => _trackHeight;
            // The setter only changes the container's desired height. The getter returns
            // _trackHeight, which takes the new value once OnRelayout runs.
            set => _trackContainer.DesiredHeight = value;
        }
        /// <summary>
        /// Field initializers run before the constructor bodies, so this value is ready when
        /// Construct copies it into _trackHeight.
        /// </summary>
        float _trackThickness = 5.Dp();

        /// <inheritdoc cref="Slider.TrackColor" />
        public Color TrackColor
        {
            get => _track.BackgroundColor;
            set => _track.BackgroundColor = value;
        }

        /// <inheritdoc cref="Slider.TrailColor" />
        public Color TrailColor
        {
            get => _trail.BackgroundColor;
            set => _trail.BackgroundColor = value;
        }

        /// <inheritdoc cref="Slider.KeyStep" />
        public float KeyStep
        {
            get;
            set;
        }

        /// <summary>
        /// A callback for generating value text on demand.
        /// </summary>
        public Func<VolumeSlider, string> AccessibilityValueTextGenerator
        {
            get;
            set;
        }

        /// <inheritdoc cref="Slider.Padding" />
        public Thickness Padding
        {
            get => Layout.Padding;
            set => Layout.Padding = value;
        }

        /// <summary>
        /// Reports the track area, using the width cached by OnRelayout.
        /// </summary>
        protected override Rect GetVisualRangeBounds() => new Rect(_track.X, _track.Y, _trackWidth, _track.Height);

        Grid Layout
        {
            get
            {
                // Construct sets Body to a Grid, so the cast succeeds after construction.
                // Debug.Assert checks this only in debug builds.
                var layout = Body as Grid;
                Debug.Assert(layout != null);

                return layout;
            }
        }

        /// <summary>
        /// Redraws the trail at PointRatio every time the base reports a change, whether or not the
        /// value itself was updated.
        /// </summary>
        protected override void OnPointRatioChanged(bool valueUpdated, KeyDeviceClass device) => UpdateTrail(PointRatio);

        protected override void OnTouch(object sender, TouchEventArgs e)
        {
            base.OnTouch(sender, e);

            // A drag starts on the first Motion after any other state. It ends on Up, Cancel or
            // Leave right after a Motion. A tap with no Motion plays neither effect.
            var state = e.Touch[0].State;
            if (_lastTouchState == TouchState.Motion)
            {
                if (e.Touch[0].State is (TouchState.Up or TouchState.Cancel or TouchState.Leave))
                {
                    PlayInteractionFinishedEffect(KeyDeviceClass.Touch);
                }
            }
            else if (state == TouchState.Motion)
            {
                PlayInteractionStartedEffect(KeyDeviceClass.Touch);
            }

            _lastTouchState = state;
            // Every touch is marked handled, including touches that trigger no effect.
            e.Handled = true;
        }

        protected override string GetAccessibilityValueText()
        {
            if (AccessibilityValueTextGenerator != null)
                return AccessibilityValueTextGenerator(this);
            else
                return base.GetAccessibilityValueText();
        }

        protected override bool OnAccessibilityActionReceived(AccessibilityAction actionType)
        {
            // Refreshes AccessibilityValue before the base handles the action, so the value
            // reported is current. It comes from the generator when one is set.
            AccessibilityValue = GetAccessibilityValueText();
            return base.OnAccessibilityActionReceived(actionType);
        }

        protected virtual void OnTrackAdded(View track)
        {
        }

        protected virtual void OnTrailAdded(View trail)
        {
        }

        /// <summary>
        /// <see cref="Relayout"/> doesn't need handled. X and Y are relative to the container.
        /// </summary>
        protected virtual void OnTrailUpdated(float x, float y)
        {
        }

        protected virtual void OnHandleAdded(View handle)
        {
        }

        /// <summary>
        /// Rebuilds the easing for the new width first, then redraws at ValueRatio, so the trail
        /// matches the value after a resize.
        /// </summary>
        protected virtual void OnTrackLengthChanged(float trackLength)
        {
            UpdateTrailEasing(_trackWidth, _handle.Width);
            UpdateTrail(ValueRatio);
        }

        protected virtual void PlayInteractionStartedEffect(KeyDeviceClass device)
        {
            if (device != KeyDeviceClass.Touch)
            {
                return;
            }

            // Both effects use the one Animation from GetEmptyAnimation, so starting one effect
            // clears whatever the other had set up.
            var animation = GetEmptyAnimation();

            // The handle grows to 1.2 times its size over 150 ms with ease-in-out. The finish
            // effect returns it to 1.0 over 200 ms.
            animation.Animate(_handle).ScaleTo(new Size(1.2f, 1.2f), 150, s_scaleAlpha);
            animation.Play();
        }

        protected virtual void PlayInteractionFinishedEffect(KeyDeviceClass device)
        {
            if (device != KeyDeviceClass.Touch)
            {
                return;
            }

            var animation = GetEmptyAnimation();

            animation.Animate(_handle).ScaleTo(new Size(1f, 1f), 200, s_scaleAlpha);
            animation.Play();
        }

        protected virtual float EaseTrailRatio(float ratio)
        {
            return _trailEasing?.Ease(ratio) ?? ratio;
        }

        protected override float GetKeyStep()
        {
            // A KeyStep of zero or less falls back to the base step.
            return KeyStep > 0 ? KeyStep : base.GetKeyStep();
        }

        private void Construct(SliderVariables variables)
        {
            _trackHeight = _trackThickness;

            this.Fill();

            // The nesting is: grid, then the fixed-height track container, then the full-width
            // rounded track. The track holds the clipper, which contains the trail, and the handle
            // beside the clipper.
            Body = new Grid()
            {
                Padding = variables.Padding,
                Children =
                {
                    new ViewGroup()
                    {
                        DesiredHeight = _trackHeight,
                        Children =
                        {
                            new ViewGroup()
                            {
                                AccessibilityHidden = true,
                                WidthResizePolicy = ResizePolicy.FillToParent,
                                Height = _trackHeight,
                                PivotPoint = OriginPoint.CenterLeft,
                                ParentOrigin = OriginPoint.CenterLeft,
                                PositionUsesPivotPoint = true,
                                CornerRadius = 0.5f,
                                BackgroundColor = variables.TrackColor,
                                Children =
                                {
                                    new ViewGroup()
                                    {
                                        // The clipper starts at zero width, so no trail shows
                                        // until UpdateTrail sets it.
                                        Width = 0,
                                        Height = _trackHeight,
                                        ClippingMode = ClippingMode.ClipToBoundingBox,

                                        Children =
                                        {
                                            new View()
                                            {
                                                Height = _trackHeight,
                                                CornerRadius = 0.5f,
                                                BackgroundColor = variables.TrailColor
                                            }.Self(out _trail)
                                        },
                                    }.Self<View>(out _trailClipper),
                                    new View()
                                    {
                                        Width = 12.Dp(),
                                        Height = 12.Dp(),
                                        CornerRadius = 0.5f,
                                        BackgroundColor = _handleColor,
                                        BorderlineColor = variables.TrailColor,
                                        PivotPoint = OriginPoint.CenterLeft,
                                        ParentOrigin = OriginPoint.CenterLeft,
                                        PositionUsesPivotPoint = true
                                    }.Self(out _handle)
                                }
                            }.Self<View>(out _track)
                             .FillHorizontal()
                             .StartVertical()
                        }
                    }.FillHorizontal()
                     .Self<View>(out _trackContainer)
                }
            };

            // The widths and heights that depend on size are known only after layout, so they are
            // applied in OnRelayout.
            _trackContainer.Relayout += OnRelayout;

            // The hooks run only after every part exists and its field is assigned.
            OnTrackAdded(_track);
            OnTrailAdded(_trail);
            OnHandleAdded(_handle);
        }

        void OnRelayout(object sender, EventArgs e)
        {
            var trackWidth = _trackContainer.Width;
            var trackHeight = _trackContainer.Height;

            if (_trackWidth != trackWidth)
            {
                _trackWidth = trackWidth;
                // The trail always spans the full track, so the clipper alone decides how much of
                // it shows.
                _trail.Width = _trackWidth;

                OnTrackLengthChanged(_trackWidth);
            }

            if (_trackHeight != trackHeight)
            {
                _trackHeight = trackHeight;
                // Keeps the clipper, the trail and the track at the container's measured height.
                _trailClipper.Height = _trail.Height = _track.Height = trackHeight;
            }
        }

        void UpdateTrail(float ratio)
        {
            // This guard makes calls that arrive before Construct has assigned the parts do
            // nothing.
            if (_trailClipper != null)
            {
                // Example: with a 100 px track and a 12 px handle at ratio 0.5, the easing curve
                // is point-symmetric, so eased(0.5) is 0.5 and the clipper is 50 px wide. The
                // handle X is (100 - 12) × 0.5 = 44, and at ratio 1 it is 88, which keeps the
                // handle inside the track.
                var width = _trackWidth * EaseTrailRatio(ratio);
                _trailClipper.Width = width;
                _handle.X = (_trackWidth - _handle.Width) * ratio;
                // Passes the trail's end point: its right edge in x and the track's vertical
                // middle in y.
                OnTrailUpdated(_track.X + width, _trackContainer.Y + _trackHeight / 2);
            }
        }

        Animation GetEmptyAnimation()
        {
            _animation?.Clear();

            // The animation is created once, with EndAction Stop, and reused on later calls.
            return _animation ?? (_animation = new Animation() { EndAction = AnimationEndAction.Stop });
        }

        void UpdateTrailEasing(float trackWidth, float handleWidth)
        {
            // Example: with a 100 px track and a 12 px handle, normalHandleOffset is 0.12 and the
            // control points are (0, 0.12) and (1, 0.88). The curve leaves 0 and nears 1 steeply,
            // so the eased ratio runs ahead of the raw ratio below 0.5 and behind it above 0.5. A
            // zero width, or a track no wider than the handle, removes the easing.
            if (trackWidth != 0 && handleWidth != 0 && trackWidth > handleWidth)
            {
                var normalHandleOffset = handleWidth / trackWidth;
                _trailEasing = new Bezier(new Point(0, normalHandleOffset), new Point(1, 1 - normalHandleOffset));
            }
            else
            {
                _trailEasing = null;
            }
        }
    }
}
