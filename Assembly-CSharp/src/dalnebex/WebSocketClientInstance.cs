using WebSocketSharp;

namespace dalnebex
{
    /// <summary>
    /// The client side: sends its signals to the server and applies what the server broadcasts,
    /// on the main thread.
    /// </summary>
    public class WebSocketClientInstance
    {
        public SignalSender signalSender;
        public SignalReceiver signalReceiver;
        public WebsocketRealtimeInterface rtinterface;

        WebSocket socket;

        public void Connect(string name, string address, int port)
        {
            Destroy();
            socket = new WebSocket("ws://" + address + ":" + port + WebSocketServerInstance.Path);
            socket.OnMessage += (sender, e) =>
            {
                var data = e.Data;
                MainThreadDispatcher.Enqueue(() => Receive(data));
            };
            socket.Connect();
            // The server's values count at the start: the client's own are not sent until they
            // change.
            signalSender.GetChangedSignalsJson();
            if (rtinterface.DebugMode)
                UnityEngine.Debug.Log(name + " connected: " + IsConnected());
        }

        public bool IsConnected()
        {
            return socket != null && socket.ReadyState == WebSocketState.Open;
        }

        public void SendSignalsToServer()
        {
            var json = signalSender.GetChangedSignalsJson();
            if (json != null)
                socket.Send(json);
        }

        void Receive(string json)
        {
            signalSender.Received(signalReceiver.ApplySignals(json));
            if (rtinterface.DebugMode)
                UnityEngine.Debug.Log(rtinterface.name + " received " + json);
        }

        public void Destroy()
        {
            socket?.Close();
            socket = null;
        }
    }
}
