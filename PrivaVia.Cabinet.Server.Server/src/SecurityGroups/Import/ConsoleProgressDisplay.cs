using System;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Import;

/// <summary>
/// A one-line progress count on the console, redrawn in place as items are handled, e.g.
/// "Importing security groups: 3/10 (30%)"; the line ends when the last item is handled.
/// </summary>
internal sealed class ConsoleProgressDisplay
{
    private readonly string title;
    private readonly int total;
    private int handled;

    public ConsoleProgressDisplay(string title, int total)
    {
        this.title = title;
        this.total = total;
        Draw();
    }

    public void ItemHandled()
    {
        handled++;
        Draw();
        if (handled == total)
            Console.WriteLine();
    }

    private void Draw()
    {
        var percent = total == 0 ? 100 : handled * 100 / total;
        Console.Write($"\r{title}: {handled}/{total} ({percent}%)");
    }
}
