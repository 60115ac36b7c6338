/*
 * Builds the volume popup: a value label on top, a vertical slider in the middle and a level icon
 * at the bottom, stacked in a three-row grid over a translucent background. The slider is tied
 * both ways to the system media volume. Slider changes write the level to AudioManager. Volume
 * changes from elsewhere are posted to the main loop and set on the slider with that write turned
 * off. Every value change refreshes the label and icon, and the start and end of a slider drag are
 * passed on to the owner as events.
 */
using System;
using Tizen.UI;
using Tizen.UI.Components;
using Tizen.UI.Components.Material;
using Tizen.UI.Layouts;
using VolumeGadget.Common;
using Tizen.Multimedia;

namespace VolumeGadget.Views
{
    class MainView : AbsoluteLayout
    {
        /// <summary>
        /// The maximum media level is read once here. It is the slider's upper bound and the base
        /// for the icon thresholds.
        /// </summary>
        private float MaxVolume;

        private VolumeSlider _slider;
        private Label _volumeValueLabel;
        private ImageView _volumeIcon;

        private Grid _backgroundGrid;
        public event Action SliderSlidingStarted;
        public event Action SliderSlidingFinished;
        private bool _suppressVolumeWrite;

        public MainView()
        {
            MaxVolume = AudioManager.VolumeController.MaxLevel[AudioVolumeType.Media];
            Width = AppCommon.MainViewWidth.Dp();
            Height = AppCommon.MainViewHeight.Dp();
            CornerRadius = 0.5f;

            var iconSize = AppCommon.IconSize.Dp();

            _volumeIcon = new ImageView()
            {
                DesiredWidth = iconSize,
                DesiredHeight = iconSize,
                CornerRadius = iconSize,
                BackgroundColor = Color.FromHex("#49454E"),
            }.Margin(0, AppCommon.IconMargin.Dp(), 0, 0)
             .ImagePadding(new Thickness(AppCommon.IconPadding.Dp()))
             .HorizontalLayoutAlignment(LayoutAlignment.Center)
             .VerticalLayoutAlignment(LayoutAlignment.End)
             .Row(2);

            // The slider is rotated -90 degrees, so its DesiredWidth becomes its height on screen.
            // It is the view height minus two icon sizes, the icon padding and margin, and the top
            // and bottom padding: 220 - 55 - 15.5 - 15 = 134.5 dp.
            _slider = new VolumeSlider(0, MaxVolume)
            {
                TrailColor = Color.White,
                TrackColor = Color.FromHex("#49454E"),
                Focusable = false,
                DesiredWidth = (Height - iconSize * 2 - (AppCommon.IconPadding*2 + AppCommon.IconMargin).Dp() - AppCommon.MainViewPadding.Dp() * 2),
                Value = AudioManager.VolumeController.Level[AudioVolumeType.Media],
                Rotation = -90,
            }.Row(1)
             .Center()
             .FillHorizontal();

            // The "0" format shows the value with no decimals, so 7.6 is shown as 8.
            _volumeValueLabel = new Label()
            {
                Text = $"{_slider.Value:0}",
                TextColor = Color.White,
                FontSize = 17.Dp(),
                DesiredWidth = iconSize,
                DesiredHeight = iconSize,
                BackgroundColor = Color.FromHex("#49454E"),
                CornerRadius = iconSize,

            }.Margin(0, 0, 0, AppCommon.IconMargin.Dp())
             .TextCenter()
             .HorizontalLayoutAlignment(LayoutAlignment.Center)
             .VerticalLayoutAlignment(LayoutAlignment.Start)
             .Row(0);


            _volumeIcon.ResourceUrl = GetVolumeIconPath(_slider.Value);
            // Uses proportional bounds (0, 0, 1, 1) to fill the whole AbsoluteLayout. It is added
            // before the content grid, so it draws underneath.
            _backgroundGrid = new Grid()
            {
                Opacity = 0.8f,
                CornerRadius = 0.5f,
            }.LayoutFlags(AbsoluteLayoutFlags.All)
             .LayoutBounds(0, 0, 1, 1)
             .Self(out _backgroundGrid);
            Add(_backgroundGrid);

            // The middle row is Auto, so the slider's measured size sets its height, and the label
            // and icon rows share what remains.
            Grid containerLayout = new Grid()
            {
                RowDefinitions =
                {
                    GridLength.Star,
                    GridLength.Auto,
                    GridLength.Star,
                },
                Padding = new Thickness(AppCommon.MainViewPadding.Dp()),
                Children =
                {
                    _volumeValueLabel,
                    _slider,
                    _volumeIcon
                }
            }.LayoutFlags(AbsoluteLayoutFlags.All)
             .LayoutBounds(0, 0, 1, 1);
            Add(containerLayout);

            // The handlers are attached after the slider's initial Value was set, so building the
            // view does not write the volume back to the system.
            UpdateTheme();
            _slider.ValueChangeStarted += OnSlidingStarted;
            _slider.ValueChanged += OnSliderValueChanged;
            _slider.ValueChangeFinished += OnSlidingFinished;
            AudioManager.VolumeController.Changed += OnAudioVolumeChanged;
        }

        /// <summary>
        /// Steps one volume level up, only while the slider is enabled and below MaxVolume.
        /// OnSliderValueChanged then passes the new level to the system.
        /// </summary>
        public void IncreaseSliderValue()
        {
            if (_slider.IsEnabled && _slider.Value < MaxVolume)
            {
                _slider.Value += 1;
            }
        }

        /// <summary>
        /// Steps one level down, and stops at 0.
        /// </summary>
        public void DecreaseSliderValue()
        {
            if (_slider.IsEnabled && _slider.Value > 0)
            {
                _slider.Value -= 1;
            }
        }

        /// <summary>
        /// Only media volume changes are mirrored. The level is copied into a local and applied
        /// later through CoreApplication.Post on the application's main loop.
        /// </summary>
        private void OnAudioVolumeChanged(object sender, VolumeChangedEventArgs e)
        {
            if (e.Type != AudioVolumeType.Media)
            {
                return;
            }

            var level = e.Level;
            Tizen.Applications.CoreApplication.Post(() => ApplyExternalVolume(level));
        }

        private void ApplyExternalVolume(int level)
        {
            // The posted call can run after this view was disposed, so a disposed view or slider
            // is ignored.
            if (IsDisposed || _slider == null || _slider.IsDisposed)
            {
                return;
            }

            // Matching levels are skipped. The comparison truncates the slider value, so 7.9
            // counts as level 7.
            if ((int)_slider.Value == level)
            {
                return;
            }

            // While the flag is set, OnSliderValueChanged does not write the level back to
            // AudioManager, so an external change is not echoed back. The finally block clears the
            // flag even if the setter throws.
            _suppressVolumeWrite = true;
            try
            {
                _slider.Value = level;
            }
            finally
            {
                _suppressVolumeWrite = false;
            }
        }


        private void OnSlidingStarted(object sender, InputEventArgs e)
        {
            SliderSlidingStarted?.Invoke();
        }

        private void OnSlidingFinished(object sender, InputEventArgs e)
        {
            SliderSlidingFinished?.Invoke();
        }

        private void OnSliderValueChanged(object sender, InputEventArgs e)
        {
            // Writes the truncated slider value as the media level, unless the change came from
            // ApplyExternalVolume. A failure from the volume controller is only logged, and the
            // label and icon still update.
            if (!_suppressVolumeWrite)
            {
                try
                {
                    AudioManager.VolumeController.Level[AudioVolumeType.Media] = (int)_slider.Value;
                }
                catch (Exception ex)
                {
                    Tizen.Log.Error(Resources.LogTag, "Exception thrown is : " + ex.Message);
                }
            }

            _volumeValueLabel.Text = $"{_slider.Value:0}";
            _volumeIcon.ResourceUrl = GetVolumeIconPath(_slider.Value);
        }

        /// <summary>
        /// Picks an icon from the value's share of MaxVolume. With MaxVolume 15: 0 shows the mute
        /// icon, up to 4.95 the 1-33 icon, up to 9.9 the 34-66 icon, and anything higher the 67-100
        /// icon, even above MaxVolume.
        /// </summary>
        private string GetVolumeIconPath(float currentVolume)
        {
            if (currentVolume == 0)
            {
                return Resources.MuteIconPath;
            }
            else if (currentVolume <= 0.33 * MaxVolume)
            {
                return Resources.Volume1_33IconPath;
            }
            else if (currentVolume <= 0.66 * MaxVolume)
            {
                return Resources.Volume34_66IconPath;
            }
            else if (currentVolume <= MaxVolume)
            {
                return Resources.Volume67_100IconPath;
            }
            else
            {
                return Resources.Volume67_100IconPath;
            }
        }

        private void UpdateTheme()
        {
            _backgroundGrid.BackgroundColor = ThemeColor.AppBackgroundColor;
            SetShadow(ThemeColor.PopupBoxShadow);
        }

        /// <summary>
        /// Unsubscribes from the static VolumeController first, because that event holds a delegate
        /// to this view. It then clears the owner's events and detaches the slider handlers, and
        /// only after that disposes the slider and the icon.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                AudioManager.VolumeController.Changed -= OnAudioVolumeChanged;
                SliderSlidingStarted = null;
                SliderSlidingFinished = null;
                if (_slider != null)
                {
                    _slider.ValueChangeStarted -= OnSlidingStarted;
                    _slider.ValueChanged -= OnSliderValueChanged;
                    _slider.ValueChangeFinished -= OnSlidingFinished;
                    _slider.Dispose();
                }
                _volumeIcon?.Dispose();
            }

            base.Dispose(disposing);
        }


    }
}
