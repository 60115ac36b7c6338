/*
 * Drives the volume gadget end to end through xUnit facts. Each fact builds a GadgetHost, which
 * sets the media level, loads the gadget and sends the first app control. The fact then feeds
 * keys, touches and volume changes, and advances the main loop with CoreApplication.Run so that
 * timers and queued callbacks fire. Assertions read back the media level, the panel's label and
 * slider, and the window's rendered text. The Media property and the Key helper act on state
 * shared by all facts.
 */
using System;
using System.Linq;
using Tizen.Applications;
using Tizen.Multimedia;
using Tizen.UI;
using Tizen.UI.Components;
using VolumeGadget.Views;
using Xunit;

// The stand-in platform is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VolumeGadget.Tests
{
    // Loads the gadget as the example host does, with the media volume at the given level.
    sealed class GadgetHost : IDisposable
    {
        /// <summary>
        /// The level is set before Load because the launch test expects the panel to show that
        /// level at once. Window.All[^1] takes the most recently created window as the gadget's
        /// window.
        /// </summary>
        public GadgetHost(int mediaLevel)
        {
            AudioManager.VolumeController.Level[AudioVolumeType.Media] = mediaLevel;
            Loader = UIGadgetLoader.Load(new VolumeGadget());
            Loader.SendAppControl();
            Window = Window.All[^1];
        }

        public UIGadgetLoader Loader { get; }
        public Window Window { get; }
        /// <summary>
        /// Child 1 of the gadget's view holds the label at index 0 and exactly one VolumeSlider;
        /// Single throws if that layout changes.
        /// </summary>
        public VolumeSlider Slider => Loader.View.Children[1].Children.OfType<VolumeSlider>().Single();
        public string Label => ((Label)Loader.View.Children[1].Children[0]).Text;
        /// <summary>
        /// Picks the one rendered line that mentions ImageView; the facts match only its end
        /// against the image path.
        /// </summary>
        public string Icon => Window.Render().Split('\n').Single(line => line.Contains("ImageView")).Trim();

        /// <summary>
        /// Removing the loader also disposes the view and releases the keys, as the removal fact
        /// checks.
        /// </summary>
        public void Dispose() => Loader.Remove();
    }

    public class GadgetTests
    {
        static int Media
        {
            get => AudioManager.VolumeController.Level[AudioVolumeType.Media];
            set => AudioManager.VolumeController.Level[AudioVolumeType.Media] = value;
        }

        /// <summary>
        /// Keys go to the static Window.FeedKey rather than to a particular host's window.
        /// </summary>
        static void Key(string name, KeyState state) => Window.FeedKey(name, state);

        [Fact]
        public void LaunchOpensAHiddenWindowWithThePanelAtTheMediaLevel()
        {
            using var host = new GadgetHost(6);

            var lines = host.Window.Render().Split(Environment.NewLine);
            // The first rendered line describes the window itself, and later lines list its views
            // indented beneath it.
            Assert.Equal("Volume Gadget Window: hidden, raised, at (1840, 430), 40x220, transparent, clear background, focus skip, keys [200 201]", lines[0]);
            Assert.Equal("  MainView (0, 0) 40x220", lines[1]);
            Assert.Equal("6", host.Label);
            Assert.Equal(6, host.Slider.Value);
            Assert.EndsWith("res/Images/Volume_34-66.png", host.Icon);
        }

        [Fact]
        public void EachLaterAppControlShowsTheWindowAndRestartsTheAutoHideTimer()
        {
            using var host = new GadgetHost(6);
            CoreApplication.Run(1200);

            // Auto-hide happens between 1500 and 2200 ms after this app control, so the 1200 ms
            // already run before it do not count.
            host.Loader.SendAppControl();
            Assert.True(host.Window.IsVisible);
            CoreApplication.Run(1500);
            Assert.False(host.Window.IsLowered);
            CoreApplication.Run(700);
            Assert.True(host.Window.IsLowered);
        }

        [Fact]
        public void VolumeKeysStepTheLevelWithinItsRangeAndShowTheHiddenWindow()
        {
            using var host = new GadgetHost(14);
            // Shrinking the window first shows that the key press restores the 40x220 size.
            host.Window.SetSize(100, 100);
            CoreApplication.Run(1500);

            Key("XF86AudioRaiseVolume", KeyState.Down);
            Assert.Equal((15, "15"), (Media, host.Label));
            Assert.True(host.Window.IsVisible && !host.Window.IsLowered);
            Assert.Equal(new Size(40, 220), host.Window.GetSize());
            // At 15 a further raise leaves the level at 15, its upper bound.
            Key("XF86AudioRaiseVolume", KeyState.Down);
            Assert.Equal(15, host.Slider.Value);
            // While the key is still down, 1000 ms pass without the window lowering.
            CoreApplication.Run(1000);
            Assert.False(host.Window.IsLowered);

            Key("XF86AudioRaiseVolume", KeyState.Up);
            CoreApplication.Run(2100);
            Assert.True(host.Window.IsLowered);

            Media = 1;
            // Run(0) delivers the outside change before the keys act on level 1.
            CoreApplication.Run(0);
            Key("XF86AudioLowerVolume", KeyState.Down);
            // Two lowers from 1 stop at 0 rather than going negative.
            Key("XF86AudioLowerVolume", KeyState.Down);
            Assert.Equal((0, "0", 0f), (Media, host.Label, host.Slider.Value));
        }

        [Fact]
        public void AnotherAppsMediaChangeMovesThePanelOnTheMainLoopUntilItIsDisposed()
        {
            using var host = new GadgetHost(8);

            Media = 3;
            // The change reaches the panel only on the main loop, so the label still shows 8 until
            // Run(0).
            Assert.Equal("8", host.Label);
            CoreApplication.Run(0);
            Assert.Equal(("3", 3f), (host.Label, host.Slider.Value));

            // A System volume change leaves the media panel untouched.
            AudioManager.VolumeController.Level[AudioVolumeType.System] = 9;
            CoreApplication.Run(0);
            Assert.Equal("3", host.Label);

            Media = 5;
            // Once the view is disposed, a later media change no longer updates it.
            host.Loader.View.Dispose();
            CoreApplication.Run(0);
            Assert.Equal(("3", 3f), (host.Label, host.Slider.Value));
        }

        [Fact]
        public void TheIconFollowsTheLevelAtTheEdgesOfEachRange()
        {
            using var host = new GadgetHost(8);

            // Each pair sits at an edge of a range: 0 is mute, 4 and 5 straddle the first
            // boundary, and 9 and 10 the second.
            foreach (var (level, icon) in new[] { (0, "Mute_icon"), (4, "Volume_1-33"), (5, "Volume_34-66"), (9, "Volume_34-66"), (10, "Volume_67-100"), (15, "Volume_67-100") })
            {
                Media = level;
                CoreApplication.Run(0);
                Assert.EndsWith($" image res/Images/{icon}.png", host.Icon);
            }
        }

        [Fact]
        public void DraggingTheSliderUpSetsTheVolumeAndHoldsTheWindowUntilRelease()
        {
            using var host = new GadgetHost(2);
            // The handle's parent is the track, as the thickness check at the end shows.
            var handle = host.Slider.Children[0].Children[0].Children[0].Children[1];
            host.Loader.SendAppControl();

            host.Window.FeedTouch(new Point(20, 170), TouchState.Down);
            // Dragging enlarges the handle to 1.2 until release.
            host.Window.FeedTouch(new Point(20, 110), TouchState.Motion);
            Assert.Equal(new Size(1.2f, 1.2f), handle.Scale);
            // A held touch keeps the window up past the 2100 ms wait.
            CoreApplication.Run(2100);
            host.Window.FeedTouch(new Point(20, 60), TouchState.Motion);
            host.Window.FeedTouch(new Point(20, 60), TouchState.Up);

            // y 60 is 117.25 of the 134.5 long track from the bottom end.
            var ratio = 117.25f / 134.5f;
            // Worked numbers: ratio ≈ 0.8717, so the value ≈ 13.08, the media level 13 and
            // handle.X ≈ 122.5 × 0.8717 ≈ 106.79.
            Assert.Equal(15 * ratio, host.Slider.Value, 3);
            Assert.Equal((13, "13"), (Media, host.Label));
            Assert.Equal((134.5f - 12) * ratio, handle.X, 3);
            Assert.Equal(new Size(1, 1), handle.Scale);
            Assert.False(host.Window.IsLowered);
            // After release the window lowers between 1800 and 2200 ms.
            CoreApplication.Run(1800);
            Assert.False(host.Window.IsLowered);
            CoreApplication.Run(400);
            Assert.True(host.Window.IsLowered);

            // A new thickness reaches the track, the trail's clipper and the trail.
            host.Slider.TrackThickness = 8;
            Assert.Equal((8f, 8f, 8f), (handle.Parent.Height, handle.Parent.Children[0].Height, handle.Parent.Children[0].Children[0].Height));
        }

        [Fact]
        public void APanelTouchHoldsTheWindowUpAndATouchOutsideLowersIt()
        {
            using var host = new GadgetHost(8);
            host.Loader.SendAppControl();

            host.Window.FeedTouch(new Point(10, 20), TouchState.Down);
            CoreApplication.Run(2100);
            Assert.False(host.Window.IsLowered);
            host.Window.FeedTouch(new Point(10, 20), TouchState.Up);
            CoreApplication.Run(2100);
            Assert.True(host.Window.IsLowered);

            host.Loader.SendAppControl();
            // (100, 100) lies outside the 40-wide window, and a touch there lowers it at once.
            host.Window.FeedTouch(new Point(100, 100), TouchState.Down);
            Assert.True(host.Window.IsLowered);
        }

        [Fact]
        public void TheScreenReaderReadsTheSlidersCurrentValue()
        {
            using var host = new GadgetHost(8);

            // (20, 110) falls on the slider, and the reader reads the level as text.
            Assert.Equal("8", host.Window.ReadAccessibility(new Point(20, 110), AccessibilityAction.Read));
            Key("XF86AudioRaiseVolume", KeyState.Down);
            Assert.Equal("9", host.Window.ReadAccessibility(new Point(20, 110), AccessibilityAction.Read));
        }

        [Fact]
        public void RemovalReleasesTheKeysAndTheSystemVolume()
        {
            // There is no using here because the fact removes the loader itself.
            var host = new GadgetHost(8);

            host.Loader.Remove();
            Assert.EndsWith("keys [], disposed", host.Window.Render().Split(Environment.NewLine)[0]);
            Assert.True(host.Loader.View.IsDisposed);
            // After removal neither the key nor the media change reaches the label, which stays at
            // 8.
            Key("XF86AudioRaiseVolume", KeyState.Down);
            Media = 4;
            CoreApplication.Run(0);
            Assert.Equal((4, "8"), (Media, host.Label));
            // No auto-hide fires once the gadget is removed.
            CoreApplication.Run(2100);
            Assert.False(host.Window.IsLowered);
        }
    }
}
