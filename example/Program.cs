// Stand-in for the gadget's host application: loads VolumeGadget through the Tizen stand-in's
// loader, runs the main loop and posts typed commands to it (see README.md). After each command
// it prints the gadget window's text rendering and the system media volume.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Tizen.Applications;
using Tizen.Multimedia;
using Tizen.UI;

var loader = UIGadgetLoader.Load(new VolumeGadget.VolumeGadget());
loader.SendAppControl();
var window = Window.All[^1];
Console.WriteLine("> launch");
Print();

var printed = new AutoResetEvent(false);
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            continue;
        }

        // The loop runs on while this thread waits, so timers can fire.
        if (words[0] == "wait")
        {
            Thread.Sleep(int.TryParse(words.ElementAtOrDefault(1), out var milliseconds) ? milliseconds : 0);
        }

        // The window is printed after what the command posted in turn has run.
        CoreApplication.Post(() =>
        {
            Console.WriteLine($"> {string.Join(' ', words)}");
            Execute(words);
            CoreApplication.Post(() =>
            {
                Print();
                printed.Set();
            });
        });
        printed.WaitOne();
    }

    CoreApplication.Post(() =>
    {
        Console.WriteLine("> quit");
        loader.Remove();
        Print();
        CoreApplication.Quit();
    });
}).Start();
CoreApplication.Run();

void Execute(string[] words)
{
    try
    {
        switch (words[0])
        {
            case "wait":
                break;
            case "appcontrol":
                loader.SendAppControl();
                break;
            case "key":
                Window.FeedKey(words[1], Enum.Parse<KeyState>(words[2], true));
                break;
            case "touch":
                window.FeedTouch(ParsePoint(words), Enum.Parse<TouchState>(words[3], true));
                break;
            case "volume":
                var type = words.Length > 2 ? Enum.Parse<AudioVolumeType>(words[2], true) : AudioVolumeType.Media;
                AudioManager.VolumeController.Level[type] = int.Parse(words[1]);
                break;
            case "read":
                Console.WriteLine($"screen reader: {window.ReadAccessibility(ParsePoint(words), AccessibilityAction.Read)}");
                break;
            default:
                Console.WriteLine($"unknown command: {words[0]}");
                break;
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException)
    {
        Console.WriteLine($"error: {e.Message}");
    }
}

Point ParsePoint(string[] words) =>
    new Point(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));

void Print()
{
    Console.WriteLine(window.Render());
    Console.WriteLine($"media volume: {AudioManager.VolumeController.Level[AudioVolumeType.Media]}");
}
