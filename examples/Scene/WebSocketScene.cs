/*
 * Builds a scene with a WebSocket server and client on one local port and runs a round trip
 * between them: the server sets a bool that the client must see, then the client sets a float that
 * the server must see. Build creates both objects inside Host.LoadScene. Run steps the host once,
 * finds each side's signals by type, and uses StepUntil to pump frames until each value arrives or
 * the timeout passes. Both objects are then destroyed, and one more frame is stepped before their
 * state is printed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using dalnebex;
using UnityEngine;
using static Scene.SceneKit;

namespace Scene
{
    /// <summary>
    /// Two WebSocket interfaces, a server and a client on 127.0.0.1, each with the signals Start and
    /// Speed under it.
    /// </summary>
    public static class WebSocketScene
    {
        public static (WebsocketRealtimeInterface server, WebsocketRealtimeInterface client) Build(int port)
        {
            // Only the lambda assigns these, so the returned pair is filled only if Host.LoadScene
            // runs it before returning.
            WebsocketRealtimeInterface server = null, client = null;
            Host.LoadScene(() =>
            {
                server = Make("Server", true, port);
                client = Make("Client", false, port);
            });
            return (server, client);
        }

        static WebsocketRealtimeInterface Make(string name, bool isServer, int port)
        {
            var rt = Add<WebsocketRealtimeInterface>(name);
            rt.name = name;
            rt.isServer = isServer;
            rt.port = port;
            Add<PLCOutputBool>("Start", rt.gameObject);
            Add<PLCInputFloat>("Speed", rt.gameObject);
            return rt;
        }

        /// <summary>
        /// Steps frames, letting the sockets work between them, until the condition holds; false
        /// after timeout seconds of real time.
        /// </summary>
        public static bool StepUntil(Func<bool> condition, double timeout = 5)
        {
            var watch = Stopwatch.StartNew();
            // The condition is tested before the clock and before any step, so a condition that
            // already holds returns true without stepping a frame.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > timeout)
                    return false;
                Host.Step();
                // Each pass sleeps at least 2 ms, so the default 5 s timeout is reached after no
                // more than about 2500 passes.
                Thread.Sleep(2);
            }
            return true;
        }

        public static void Run(int port)
        {
            var (server, client) = Build(port);
            Host.Step();
            Console.WriteLine($"server running on 127.0.0.1:{port}: {server.serverInstance.IsServerRunning()}, client connected: {client.clientInstance.IsConnected()}");
            var serverStart = server.GetComponentInChildren<PLCOutputBool>();
            var clientStart = client.GetComponentInChildren<PLCOutputBool>();
            var serverSpeed = server.GetComponentInChildren<PLCInputFloat>();
            var clientSpeed = client.GetComponentInChildren<PLCInputFloat>();

            serverStart.Value = true;
            Console.WriteLine("server sets Start = True");
            Console.WriteLine(StepUntil(() => clientStart.Value) ? $"client has Start = {clientStart.Value}" : "client did not receive Start");
            clientSpeed.Value = 12.5f;
            Console.WriteLine("client sets Speed = 12.5");
            // 12.5 is exact as a float, so this exact comparison can succeed once the value has
            // come through unchanged.
            Console.WriteLine(StepUntil(() => serverSpeed.Value == 12.5f) ? $"server has Speed = {serverSpeed.Value}" : "server did not receive Speed");
            UnityEngine.Object.Destroy(client);
            UnityEngine.Object.Destroy(server);
            Host.Step();
            Console.WriteLine($"closed: server running {server.serverInstance.IsServerRunning()}, client connected {client.clientInstance.IsConnected()}");
        }
    }
}
