/*
 * Chooses a scene by the first argument, with warehouse as the default, and passes the optional
 * later arguments. Defaults are 120 or 20 seconds, port 8080, and symbols.txt beside the
 * executable with the name RFSuiteExample. Seconds are parsed with the invariant culture so that
 * 1.5 reads the same everywhere. An unknown scene name prints the usage and returns 2.
 */
using System;
using System.Globalization;

namespace Scene
{
    /// <summary>
    /// Runs one scene: warehouse [seconds], rfsuite [symbolTable] [shmName], websocket [port], hmi [seconds].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var scene = args.Length > 0 ? args[0] : "warehouse";
            switch (scene)
            {
                case "warehouse":
                    WarehouseScene.Run(args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 120f);
                    return 0;
                case "rfsuite":
                    RFSuiteScene.Run(args.Length > 1 ? args[1] : System.IO.Path.Combine(AppContext.BaseDirectory, "symbols.txt"),
                        args.Length > 2 ? args[2] : "RFSuiteExample");
                    return 0;
                case "websocket":
                    WebSocketScene.Run(args.Length > 1 ? int.Parse(args[1]) : 8080);
                    return 0;
                case "hmi":
                    HMIScene.Run(args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 20f);
                    return 0;
                default:
                    Console.WriteLine("scenes: warehouse [seconds] | rfsuite [symbolTable] [shmName] | websocket [port] | hmi [seconds]");
                    return 2;
            }
        }
    }
}
