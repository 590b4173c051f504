/*
 * Builds a server and client pair on port 18181 through WebSocketScene, then checks that a PLC
 * bool output set on the server reaches the client, that a PLC float input set on the client
 * reaches the server, and that closing the client and destroying the server shut both ends down.
 */
using dalnebex;
using Scene;
using UnityEngine;
using Xunit;

namespace Tests.Interfaces;

public class WebSocketTests
{
    [Fact]
    public void WebSocketScene_ValuesCrossTheSocketEachWayAndClosingStopsIt()
    {
        var (server, client) = WebSocketScene.Build(18181);
        // One step is enough for both ends to report themselves connected.
        Host.Step();
        Assert.True(server.serverInstance.IsServerRunning() && client.clientInstance.IsConnected());
        Assert.True(server.IsConnected && client.IsConnected);

        server.GetComponentInChildren<PLCOutputBool>().Value = true;
        Assert.True(WebSocketScene.StepUntil(() => client.GetComponentInChildren<PLCOutputBool>().Value));
        client.GetComponentInChildren<PLCInputFloat>().Value = 12.5f;
        Assert.True(WebSocketScene.StepUntil(() => server.GetComponentInChildren<PLCInputFloat>().Value == 12.5f));
        // Nothing echoes back: the server keeps its own value once the client's has arrived.
        Host.Step(5);
        Assert.True(server.GetComponentInChildren<PLCOutputBool>().Value);

        client.CloseInterface();
        Assert.False(client.clientInstance.IsConnected() || client.IsConnected);
        UnityEngine.Object.Destroy(server.gameObject);
        Host.Step();
        Assert.False(server.serverInstance.IsServerRunning());
    }
}
