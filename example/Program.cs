// The start: does the host's part and no more. Opens the page's URL in the Silverlight stand-in,
// creates App, raises Startup and runs the page's load script; then takes one step a line from
// standard input (a button's x:Name; after a Browse, the file's path, or an empty line to
// cancel) and prints the page after each step and each reply from the device.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IEEE8021xUploader;
using SilverlightHost;

static class Program
{
    static Plugin page;

    static void Main(string[] args)
    {
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        page = new Plugin(new Uri(args[0]));
        page.ChooseFile = filter =>
        {
            Console.WriteLine("File dialog (" + filter + "): a path, or an empty line to cancel");
            return lines.TryTake(out string path, Timeout.Infinite) && path != "" ? path : null;
        };
        page.Start(() => new App());
        try { PageScript.Load(page); }
        catch (Exception e) { Console.WriteLine("Page script error: " + e.GetBaseException().Message); }
        Print();

        // At the end of input, replies still on their way get a few seconds.
        for (DateTime end = DateTime.MaxValue; DateTime.Now < end;)
        {
            if (lines.TryTake(out string step))
            {
                Console.WriteLine("> " + step);
                if (!page.Click(step)) Console.WriteLine(step + ": no enabled button of that name, nothing happens");
                Print();
            }
            else if (lines.IsCompleted && end == DateTime.MaxValue) end = DateTime.Now.AddSeconds(3);
            if (page.Pump(100) > 0) Print();
        }
    }

    /// <summary>Each row: its label, file name, enabled buttons and status with its colour.</summary>
    static void Print()
    {
        string[] row = page.Names.Where(name => name != "LayoutRoot").ToArray();
        for (int i = 0; i < row.Length; i += 6)
            Console.WriteLine(page.State(row[i]) + " | file: " + page.State(row[i + 1]) + " | enabled: "
                + string.Join(" ", row.Skip(i + 2).Take(3).Where(button => page.State(button) == "enabled"))
                + " | " + page.State(row[i + 5]));
        foreach (string message in page.Messages) Console.WriteLine("Message box: " + message);
        foreach (string error in page.Errors) Console.WriteLine("Page error: " + error);
        page.Messages.Clear();
        page.Errors.Clear();
    }
}
