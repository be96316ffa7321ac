/*
 * Resolves server endpoints once at static initialisation, taking the base and asset server from
 * environment variables when set and fixed defaults otherwise.
 */
using UnityEngine;


public static class IPConsts
{
    static string IP_SERVER = System.Environment.GetEnvironmentVariable("DSTORE_SERVER") ?? "https://dstore.game-server.example/";
    /// <summary>
    /// Static initialisers run in textual order, so IP_SERVER must stay above these derived fields.
    /// </summary>
    public static string IP_LOGIN_SERVER = IP_SERVER;
    public static string IP_GAME_SERVER = IP_SERVER + "game/";
    public static string WEBSOCKET_SERVER = "wss://dstore.game-server.example";
    public static string ASSET_SERVER = System.Environment.GetEnvironmentVariable("DSTORE_ASSET_SERVER") ?? "https://asset.game-server.example/";

    public static void SaveAddress()
    {
    }
}
