/*
 * Unity component that runs either a WebSocket server or a WebSocket client, depending on
 * isServer, and wires the active one to a signal sender and receiver built on this GameObject.
 * Start calls OpenInterface, which first ensures the instance for the current role exists via
 * CheckInit and then, if connectOnPlay is set, starts the server or connects the client. On every
 * FixedUpdate, queued main-thread work is dispatched first and then signals are pushed: a running
 * server broadcasts to its clients, and a connected client sends to the server. Closing or
 * destroying the component destroys whichever instance exists.
 */
using System;
using Object = UnityEngine.Object;
using Newtonsoft.Json;

using System.Dynamic;
using NaughtyAttributes;

namespace dalnebex
{
    public class WebsocketRealtimeInterface : InterfaceBaseClass
    {
        public string name = "Client";
        public string address = "127.0.0.1";
        public int port = 8080;
        public bool connectOnPlay = true;
        /// <summary>
        /// Selects which role CheckInit builds; InitAsServer and InitAsClient rewrite it to match
        /// the instance they create.
        /// </summary>
        public bool isServer = true;


        public bool DebugMode;

        public WebSocketClientInstance clientInstance;
        public WebSocketServerInstance serverInstance;

        private bool isSending = false;

        public override void OpenInterface()
        {

            CheckInit();
            if (connectOnPlay)
            {
                if (isServer)
                {
                    serverInstance.StartServer(this.address, this.port);
                    OnConnected();
                }
                else
                {
                    clientInstance.Connect(this.name, this.address, this.port);
                    OnConnected();
                }
            }
            base.OpenInterface();
        }

        public override void CloseInterface()
        {
            OnDisconnected();
            OnDestroy();
            base.CloseInterface();
        }

        public void CheckInit()
        {
            // Only a missing instance for the current role is created, so repeated calls keep an
            // existing server or client.
            if (isServer && serverInstance == null)
            {
                InitAsServer();
            }
            if (!isServer && clientInstance == null)
            {
                InitAsClient();
            }

        }
        /// <summary>
        /// Server and client are exclusive: any client instance is destroyed and cleared before the
        /// server is built.
        /// </summary>
        public void InitAsServer()
        {
            // Prüfen, ob eine Client-Instanz vorhanden ist, und diese entfernen
            if (clientInstance != null)
            {
                clientInstance.Destroy();
                clientInstance = null;
            }

            this.serverInstance = new WebSocketServerInstance();
            this.serverInstance.signalSender = new SignalSender(this.gameObject);
            this.serverInstance.signalReceiver = new SignalReceiver(this.gameObject);
            this.serverInstance.rtinterface = this;
            this.isServer = true;
            
        }

        /// <summary>
        /// Mirror of InitAsServer: any server instance is torn down first.
        /// </summary>
        public void InitAsClient()
        {
            // Prüfen, ob eine Server-Instanz vorhanden ist, und diese entfernen
            if (serverInstance != null)
            {
                serverInstance.Destroy();
                serverInstance = null;
            }

            this.clientInstance = new WebSocketClientInstance();
            this.clientInstance.signalSender = new SignalSender(this.gameObject);
            this.clientInstance.signalReceiver = new SignalReceiver(this.gameObject);
            this.clientInstance.rtinterface = this;
            this.isServer = false;
        }

        void Start()
        {
            OpenInterface();
        }

        /// <summary>
        /// Unity calls this when inspector values change, so switching isServer in the editor swaps
        /// the instance there too.
        /// </summary>
        void OnValidate()
        {
            CheckInit();
        }

        private void OnDestroy()
        {
            if (serverInstance != null)
            {
                serverInstance.Destroy();
            }
            if (clientInstance != null)
            {
                clientInstance.Destroy();
            }

        }

        private void FixedUpdate()
        {

            // Dispatching before sending lets queued work run on the main thread before this
            // physics step sends any signals.
            MainThreadDispatcher.DispatchAll();


            // Sending is gated on a running server or a live connection, so nothing is pushed
            // while stopped or disconnected.
            if (isServer && serverInstance != null && serverInstance.IsServerRunning())
            {
                

                serverInstance.BroadcastSignalsToClients();
            }
            else if (!isServer && clientInstance != null && clientInstance.IsConnected())
            {
                clientInstance.SendSignalsToServer();
            }
        }
        
        
    }
}
