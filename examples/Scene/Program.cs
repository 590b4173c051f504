using System;
using System.Globalization;

namespace Scene
{
    /// <summary>
    /// Runs one scene: warehouse [seconds].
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
                default:
                    Console.WriteLine("scenes: warehouse [seconds]");
                    return 2;
            }
        }
    }
}
