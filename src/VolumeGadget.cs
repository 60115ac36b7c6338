/*
 * Entry point of the gadget. OnCreate records the instance that Resources reads and creates a
 * transparent window that skips focus. It grabs the volume keys in shared mode, builds the
 * ViewManager, sizes the window to MainView, hides it and returns MainView. App-control requests
 * after the first one restart the hide timer and show and raise the window. OnDestroy then
 * releases the keys, the timer and the window.
 */
using VolumeGadget.Common;
using VolumeGadget.Core;
using Tizen;
using Tizen.UI;
using Tizen.Applications;
using VolumeGadget.Views;

namespace VolumeGadget
{
    public class VolumeGadget : Tizen.Applications.UIGadget
    {
        private bool IsLaunched { get; set; } = false;
        private const int KeyVolumeUp = 200;
        private const int KeyVolumeDown = 201;
        public static Tizen.Applications.UIGadget Instance;
        private Window _window;
        private ViewManager _viewManager;

        public VolumeGadget()
            : base(Tizen.Applications.UIGadgetType.UI)
        {
        }

        protected override View OnCreate()
        {
            Log.Debug(Resources.LogTag, $"On Create called");

            base.OnCreate();
            // This must be set before the ViewManager below is created, because MainView takes its
            // icon paths from Resources, whose initializer reads Instance.
            Instance = this;
            _window = new Window("Volume Gadget Window");
            _window.SetTransparency(true);
            _window.SetBackgroundColor(Color.Transparent);
            _window.SetFocusSkip(true);
            GrabKeys();

            _viewManager = new ViewManager(_window);

            var size = _window.GetSize();
            // Uses the window size from before it is shrunk. The window is placed two view widths
            // in from the right edge and centred vertically. For example, a 1920×1080 window and a
            // 100×550 view give (1720, 265).
            _window.SetPosition(new Point(size.Width - (int)_viewManager.MainView.Width * 2, (size.Height - _viewManager.MainView.Height) / 2));
            _window.SetSize((ushort)_viewManager.MainView.Width, (ushort)_viewManager.MainView.Height);
            // The window starts hidden. ViewManager's key handling or a later app-control request
            // shows it.
            _window.Hide();
            return _viewManager.MainView;
        }

        protected override void OnDestroy()
        {
            Log.Debug(Resources.LogTag, $"On Terminate called");

            base.OnDestroy();
            // Releases the keys taken by GrabKeys in OnCreate, then the timer and the window.
            UnGrabKeys();
            _viewManager?.StopTimer();
            _window.Dispose();
            _viewManager = null;
        }

        protected override void OnAppControlReceived(AppControlReceivedEventArgs e)
        {
            Log.Debug(Resources.LogTag, $"On AppControlReceived ");

            base.OnAppControlReceived(e);
            // The first request only marks the gadget as launched. Later requests start the hide
            // timer and bring the window forward.
            if (IsLaunched)
            {
                _viewManager?.StartTimer();
                _window.Show();
                _window.Raise();
            }
            IsLaunched = true;
        }

        /// <summary>
        /// Grabbing the volume up/volume down keys to convert into
        /// shared ones
        /// </summary>
        private void GrabKeys()
        {
            _window.GrabKey(KeyVolumeUp, KeyGrabMode.Shared);
            _window.GrabKey(KeyVolumeDown, KeyGrabMode.Shared);
        }

        private void UnGrabKeys()
        {
            _window.UngrabKey(KeyVolumeUp);
            _window.UngrabKey(KeyVolumeDown);
        }


    }
}
