/*
 * Initializes Steamworks.NET once and tears it down on request, keeping a shared initialized flag
 * that both calls check. A successful start forwards Steam warnings to the Unity log and creates
 * and sets up the Steam networking backend; tryShutdown cleans that backend up before shutting the
 * API down.
 */
using AOT;
using Steamworks;
using System.Text;
using UnityEngine;

public static class SteamManagerStatic
{
    #region helpers
    private static SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
    public static void tryInitialize()
    {
        Debug.Log("SteamManagerStatic.tryInitialize()");
        if (initialized)
        {
            Debug.Log("Steam already initialized");
            return;
        }
        // first do a sanity check!
        if (!Packsize.Test())
        {
            Debug.Log("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
        }

        // second do a DLL check!
        if (!DllCheck.Test())
        {
            Debug.Log("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
        }

        // When Init fails the flag stays false, so a later call retries and tryShutdown does
        // nothing.
        initialized = SteamAPI.Init();
        if (!initialized)
        {
            Debug.Log("[Steamworks.NET] SteamAPI_Init() failed.");
            return;
        }

        // The static field keeps this delegate referenced while native code may call it.
        m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
        SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);

        NetworkingBackend.steam = new SteamNetworkingBackend();
        NetworkingBackend.steam.setup();
    }

    public static bool initialized { get; private set; }

    public static void tryShutdown()
    {
        Debug.Log("SteamManagerStatic.tryShutdown()");
        if (initialized)
        {
            NetworkingBackend.steam.cleanup();
            NetworkingBackend.steam = null;
            SteamAPI.Shutdown();
            initialized = false;
        }
    }

    [MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
    private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }
    #endregion
}
