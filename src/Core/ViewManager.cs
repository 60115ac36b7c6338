/*
 * Shows and hides the gadget window that holds the volume popup. A volume key press changes the
 * slider, brings the window up and pauses the two-second auto-hide timer, and releasing the key
 * restarts the timer. Touches on MainView and slider drags pause the timer until the touch or drag
 * ends. A press reaching the window lowers it at once. When the timer fires it stops itself and
 * lowers the window, so it runs again only after StartTimer.
 */
using Tizen.Applications;
using Tizen.Multimedia;
using Tizen.UI;
using VolumeGadget.Common;
using VolumeGadget.Views;

namespace VolumeGadget.Core
{
    public class ViewManager
    {
        MainView _mainView;
        internal MainView MainView => _mainView;

        Timer _autoHideTimer;
        Window _window;

        public ViewManager(Window window)
        {
            _mainView = new MainView();
            // If window is null, Window.Default is used, so MainView is always added to some
            // window's default layer.
            _window = window ?? Window.Default;
            _window.DefaultLayer.Add(_mainView);

            // The timer starts right away with a 2000 ms interval, so a window shown after
            // construction lowers itself in about two seconds unless something stops the timer.
            _autoHideTimer = new Timer(2000);
            _autoHideTimer.Start();
            _autoHideTimer.TickHandler += OnTimerTick;

            _mainView.TouchEvent += OnMainViewTouched;
            _mainView.SliderSlidingStarted += OnSliderSlidingStarted;
            _mainView.SliderSlidingFinished += OnSliderSlidingFinished;
            _window.KeyEvent += OnKeyEvent;
            _window.TouchEvent += OnTouched;
        }

        public void StartTimer()
        {
            _autoHideTimer?.Start();
        }

        public void StopTimer()
        {
            _autoHideTimer?.Stop();
        }

        private void OnKeyEvent(object sender, KeyEventArgs e)
        {
            if (e.KeyEvent.KeyPressedName == "XF86AudioLowerVolume")
            {
                if (e.KeyEvent.State == KeyState.Down)
                {
                    _mainView.DecreaseSliderValue();
                    _autoHideTimer.Stop();
                    ShowWindow();
                }
                else if (e.KeyEvent.State == KeyState.Up)
                {
                    _autoHideTimer.Start();
                }
            }
            else if (e.KeyEvent.KeyPressedName == "XF86AudioRaiseVolume")
            {
                if (e.KeyEvent.State == KeyState.Down)
                {
                    MainView.IncreaseSliderValue();
                    _autoHideTimer.Stop();
                    ShowWindow();
                }
                else if (e.KeyEvent.State == KeyState.Up)
                {
                    _autoHideTimer.Start();
                }
            }
        }

        private void ShowWindow()
        { 
            _window.Raise();
            _window.Show();

            var windowSize = _window.GetSize();
            // Window size is an integer while the view size is a float, so the view size is
            // truncated before comparing. SetSize runs only when the two differ, so repeated key
            // presses do not resize the window again.
            if (windowSize.Width != (int)_mainView.Width || windowSize.Height != (int)_mainView.Height)
            {
                _window.SetSize((ushort)_mainView.Width, (ushort)_mainView.Height);
            }
        }

        private void OnTouched(object sender, TouchEventArgs e)
        {
            // Only the first touch point is checked. A Down stops the timer and lowers the window
            // immediately, without waiting for the timer.
            if (e.Touch[0].State == TouchState.Down)
            {
                StopTimer();
                _window.Lower();
            }
        }
        private void OnSliderSlidingFinished()
        {
            StartTimer();
        }
        private void OnSliderSlidingStarted()
        {
            StopTimer();
        }

        private void OnMainViewTouched(object source, TouchEventArgs e)
        {
            if (e.Touch[0].State == TouchState.Up || e.Touch[0].State == TouchState.Cancel)
            {
                StartTimer();
            }
            else
            {
                StopTimer();
            }

            // MainView consumes its own touches here, after setting the timer's state.
            e.Handled = true;
        }

        private bool OnTimerTick()
        {
            StopTimer();
            _window.Lower();
            // Returns true, but StopTimer above has already halted the timer, so the next hide
            // needs StartTimer first.
            return true;
        }
    }
}
