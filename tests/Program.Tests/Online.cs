using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Both games started by Management against the server stand-in on loopback ports of their own.</summary>
public abstract class Online : Sandbox
{
    protected readonly World world1 = new World(Path.Combine(AppContext.BaseDirectory, "data.json"), false);
    protected readonly World world2 = new World(Path.Combine(AppContext.BaseDirectory, "data.json"), true);
    readonly TcpListener listener1, listener2;

    protected Online()
    {
        listener1 = GameServer.Program.Listen(world1, 0, "Game1");
        listener2 = GameServer.Program.Listen(world2, 0, "Game2");
        ReleaseCacheStore.SetString("game1.server", "127.0.0.1:" + ((IPEndPoint)listener1.LocalEndpoint).Port);
        ReleaseCacheStore.SetString("game2.server", "127.0.0.1:" + ((IPEndPoint)listener2.LocalEndpoint).Port);
        Play.ResetGames();
        new GameObject("Management").AddComponent<Management>();
        Assert.True(Play.WaitFor("Thợ săn"));
    }

    /// <summary>Opens the main menu with X and clicks the cell with the label.</summary>
    protected static void Menu(string cell)
    {
        Play.Tap(KeyCode.X);
        Play.Click(cell);
    }

    protected static int BagCount(short id)
    {
        int count = 0;
        foreach (Item item in Game1.Char.myCharz().arrItemBag) if (item != null && item.template.id == id) count += item.quantity;
        return count;
    }

    /// <summary>Stops the servers, which ends their connections.</summary>
    protected void StopServers()
    {
        listener1.Stop();
        listener2.Stop();
    }

    public override void Dispose()
    {
        Game1.Session_ME.gI().close();
        Game2.Session_ME.gI().close();
        StopServers();
        base.Dispose();
    }
}
