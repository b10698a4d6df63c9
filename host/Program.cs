// The start: does the engine's part for the game's scripts. It builds "Scene Load" and "Scene Main", runs
// frames in game time, reads typed commands (standard input or --script FILE) and prints the screen as
// text after each. See README.md for the options and the commands.
using System;
using System.IO;

public static class Program
{
    const string Usage =
        "usage: dotnet run --project host -- [--data DIR] [--platform desktop|android|ios|mac] [--server URL|none] [--size WxH] [--script FILE] [--log]";

    static bool Prompt()
    {
        Console.Write("> ");
        return true;
    }

    public static int Main(string[] args)
    {
        var options = new HostOptions { ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") };
        string script = null;
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--data": options.DataPath = Next(); break;
                    case "--platform": options.Platform = Next(); GameSession.PlatformOf(options.Platform); break;
                    case "--server": options.ServerUrl = Next(); if (options.ServerUrl == "none") options.ServerUrl = null; break;
                    case "--size":
                        string[] wh = Next().ToLowerInvariant().Split('x');
                        if (wh.Length != 2 || !int.TryParse(wh[0], out options.Width) || !int.TryParse(wh[1], out options.Height))
                            throw new ArgumentException("--size takes WxH, e.g. 640x960");
                        break;
                    case "--script": script = Next(); break;
                    case "--log": options.LogTo = Console.Error; break;
                    case "-h": case "--help": Console.WriteLine(Usage); Console.WriteLine(GameSession.Help); return 0;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine(Usage);
            return 2;
        }

        GameSession session = GameSession.Start(options);
        Console.WriteLine(session.Screen());

        TextReader input = script != null ? File.OpenText(script) : Console.In;
        bool echo = script != null || Console.IsInputRedirected;
        string line;
        while (!session.HasQuit && (echo || Prompt()) && (line = input.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            if (echo) Console.WriteLine("> " + line);
            Console.WriteLine(session.Run(line));
        }
        // The end of the input closes the window: the game gets OnApplicationQuit and saves.
        if (!session.HasQuit)
        {
            session.Quit();
            Console.WriteLine("[the game has quit]");
        }
        // What the game sent on quitting (its save to the account server) goes out before the process ends.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (UnityEngine.EngineHost.PendingRequests > 0 && clock.Elapsed.TotalSeconds < 5) System.Threading.Thread.Sleep(15);
        return 0;
    }
}
