/*
 * Runs a WebSocket server that broadcasts this side's changed signals to every connected client
 * and passes each incoming message to the signal receiver. StartServer registers one SignalService
 * endpoint under Path, and each session gets a back reference to this object. The library's
 * callbacks arrive off the main thread, so connection and message handling are both queued through
 * MainThreadDispatcher before they touch signals. The client builds its URL from the same Path, so
 * the two sides must agree on it.
 */
using System.Net;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace dalnebex
{
    /// <summary>
    /// The server side: broadcasts its signals to every client and applies what clients send,
    /// on the main thread.
    /// </summary>
    public class WebSocketServerInstance
    {
        public const string Path = "/signals";

        public SignalSender signalSender;
        public SignalReceiver signalReceiver;
        public WebsocketRealtimeInterface rtinterface;

        WebSocketServer server;

        class SignalService : WebSocketBehavior
        {
            public WebSocketServerInstance Instance;

            protected override void OnOpen()
            {
                // A new client gets every value once.
                MainThreadDispatcher.Enqueue(() => Instance.signalSender.ResendAll());
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                var data = e.Data;
                MainThreadDispatcher.Enqueue(() => Instance.Receive(data));
            }
        }

        public void StartServer(string address, int port)
        {
            Destroy();
            server = new WebSocketServer(IPAddress.Parse(address), port);
            // The factory runs for every session the library creates; without it Instance would be
            // null in OnOpen and OnMessage.
            server.AddWebSocketService<SignalService>(Path, service => service.Instance = this);
            server.Start();
        }

        public bool IsServerRunning()
        {
            return server != null && server.IsListening;
        }

        public void BroadcastSignalsToClients()
        {
            var json = signalSender.GetChangedSignalsJson();
            // A null result is skipped, so no empty message is broadcast.
            if (json != null)
                server.WebSocketServices[Path].Sessions.Broadcast(json);
        }

        void Receive(string json)
        {
            signalSender.Received(signalReceiver.ApplySignals(json));
            if (rtinterface.DebugMode)
                UnityEngine.Debug.Log(rtinterface.name + " received " + json);
        }

        public void Destroy()
        {
            server?.Stop();
            server = null;
        }
    }
}
