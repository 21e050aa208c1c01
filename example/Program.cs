using System;

/// <summary>
/// Starts the two devices and reads one command a line from standard input (see README.md).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host host = new Host();
        Console.WriteLine("alice (menu and online) and bob (online) are running; one command a line.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
            {
                Console.Write(host.Execute(line));
            }
        }
    }
}
