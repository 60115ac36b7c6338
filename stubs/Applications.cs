// Stand-in for the Tizen platform: the log, the gadget base class with a host-side loader, and
// one main loop on one thread that runs posted callbacks and timer ticks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tizen.UI;

namespace Tizen
{
    public static class Log
    {
        public static void Debug(string tag, string message) => Console.Error.WriteLine($"{tag}: {message}");

        public static void Error(string tag, string message) => Console.Error.WriteLine($"{tag}: {message}");
    }
}

namespace Tizen.Applications
{
    public enum UIGadgetType
    {
        UI
    }

    public class UIGadgetInfo
    {
        public string ResourcePath { get; internal set; }
    }

    public class AppControlReceivedEventArgs : EventArgs
    {
    }

    public class UIGadget
    {
        public UIGadget(UIGadgetType type)
        {
        }

        public UIGadgetInfo UIGadgetInfo { get; } = new UIGadgetInfo();

        protected internal virtual View OnCreate() => null;

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnAppControlReceived(AppControlReceivedEventArgs e)
        {
        }
    }

    // What the host does with a gadget: load it, hand it app controls, remove it.
    public class UIGadgetLoader
    {
        readonly UIGadget _gadget;

        UIGadgetLoader(UIGadget gadget)
        {
            _gadget = gadget;
        }

        public View View { get; private set; }

        // The gadget's resources are the res/ folder beside its assembly.
        public static UIGadgetLoader Load(UIGadget gadget)
        {
            var folder = System.IO.Path.GetDirectoryName(gadget.GetType().Assembly.Location);
            gadget.UIGadgetInfo.ResourcePath = System.IO.Path.Combine(folder, "res") + "/";
            var loader = new UIGadgetLoader(gadget);
            loader.View = gadget.OnCreate();
            return loader;
        }

        public void SendAppControl() => _gadget.OnAppControlReceived(new AppControlReceivedEventArgs());

        public void Remove()
        {
            _gadget.OnDestroy();
            View?.Dispose();
        }
    }

    public class Application
    {
        public static Application Current { get; } = new Application();

        public DirectoryInfo DirectoryInfo { get; } = new DirectoryInfo();
    }

    public class DirectoryInfo
    {
        public string Resource => AppContext.BaseDirectory + "res/";
    }

    public static class CoreApplication
    {
        static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        internal static readonly HashSet<Timer> Timers = new HashSet<Timer>();
        static bool s_quit;

        // Queues a callback onto the main loop from any thread.
        public static void Post(Action action) => s_queue.Add(action);

        public static void Quit() => s_quit = true;

        // Runs the loop on the calling thread until Quit, or until the given time has passed and
        // nothing is left queued.
        public static void Run(int milliseconds = -1)
        {
            var end = milliseconds < 0 ? long.MaxValue : Environment.TickCount64 + milliseconds;
            s_quit = false;
            while (!s_quit)
            {
                foreach (var timer in Timers.Where(t => t.Due <= Environment.TickCount64).ToList())
                {
                    if (Timers.Contains(timer))
                    {
                        timer.Tick();
                    }
                }

                var next = Timers.Select(t => t.Due).Append(end).Min();
                if (s_queue.TryTake(out var action, (int)Math.Clamp(next - Environment.TickCount64, 0, 1000)))
                {
                    action();
                }
                else if (Environment.TickCount64 >= end)
                {
                    return;
                }
            }
        }
    }
}
