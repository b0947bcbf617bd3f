// Stand-in for Steamworks.NET (Steam client API): Steam is not running here, so SteamAPI.Init() answers false and every call gives an empty or invalid result.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Steamworks
{
    public static class SteamAPI
    {
        // No Steam client: the game runs without Steam, as it does when Steam isn't running.
        public static bool Init() => false;
        /// <summary>
        /// Both do nothing here. In Steamworks.NET, Shutdown releases the Steam API and
        /// RunCallbacks dispatches queued callbacks, and this stub never queues any.
        /// </summary>
        public static void Shutdown() { }
        public static void RunCallbacks() { }
    }

    public static class Packsize
    {
        /// <summary>
        /// This always returns true without checking. Steamworks.NET compares the marshalled sizes
        /// of some of its structs to tell whether the build uses the packing Steam expects.
        /// </summary>
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamClient
    {
        /// <summary>
        /// The hook is dropped here, so no Steam warning text ever reaches it. Steamworks.NET hands
        /// the hook to the Steam client.
        /// </summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
    }

    public static class InteropHelp
    {
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => "";
        public static bool SetRichPresence(string pchKey, string pchValue) => false;
        public static int GetFriendCount(EFriendFlags iFriendFlags) => 0;
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => CSteamID.Nil;
        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = default;
            return false;
        }
        public static string GetFriendPersonaName(CSteamID steamIDFriend) => "";
        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey) => "";
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend) => 0;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => CSteamID.Nil;
    }

    public static class SteamApps
    {
        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine)
        {
            pszCommandLine = "";
            return 0;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => AppId_t.Invalid;
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) => false;
    }

    // Callbacks registered here are kept but never dispatched: there is no Steam client to send them.
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T> { func = func };

        public void Dispose()
        {
            func = null;
        }
    }

    public static class SteamNetworkingSockets
    {
        public static HSteamListenSocket CreateListenSocketIP(ref SteamNetworkingIPAddr localAddress, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamListenSocket.Invalid;
        public static HSteamListenSocket CreateListenSocketP2P(int nLocalVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamListenSocket.Invalid;
        public static HSteamNetConnection ConnectByIPAddress(ref SteamNetworkingIPAddr address, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamNetConnection.Invalid;
        public static HSteamNetConnection ConnectP2P(ref SteamNetworkingIdentity identityRemote, int nRemoteVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions) => HSteamNetConnection.Invalid;
        public static EResult AcceptConnection(HSteamNetConnection hConn) => EResult.k_EResultInvalidParam;
        public static bool CloseConnection(HSteamNetConnection hPeer, int nReason, string pszDebug, bool bEnableLinger) => false;
        public static bool CloseListenSocket(HSteamListenSocket hSocket) => false;
        public static HSteamNetPollGroup CreatePollGroup() => HSteamNetPollGroup.Invalid;
        public static bool DestroyPollGroup(HSteamNetPollGroup hPollGroup) => false;
        public static bool SetConnectionPollGroup(HSteamNetConnection hConn, HSteamNetPollGroup hPollGroup) => false;
        public static EResult ConfigureConnectionLanes(HSteamNetConnection hConn, int nNumLanes, int[] pLanePriorities, ushort[] pLaneWeights) => EResult.k_EResultNoConnection;
        public static int ReceiveMessagesOnPollGroup(HSteamNetPollGroup hPollGroup, IntPtr[] ppOutMessages, int nMaxMessages) => -1;
        public static int ReceiveMessagesOnConnection(HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages) => -1;

        // Takes ownership of the messages, as Steam does, and reports each as not sent.
        public static void SendMessages(int nMessages, IntPtr[] pMessages, long[] pOutMessageNumberOrResult)
        {
            for (int i = 0; i < nMessages; i++)
            {
                SteamNetworkingMessage_t.Release(pMessages[i]);
                if (pOutMessageNumberOrResult != null)
                    pOutMessageNumberOrResult[i] = -(long)EResult.k_EResultNoConnection;
            }
        }
    }

    public static class SteamNetworkingUtils
    {
        public static void InitRelayNetworkAccess() { }
        public static bool SetGlobalConfigValueInt32(ESteamNetworkingConfigValue eValue, int val) => false;

        // A real message block (header and data) in native memory, released by SteamNetworkingMessage_t.Release.
        public static unsafe IntPtr AllocateMessage(int cbAllocateBuffer)
        {
            IntPtr block = Marshal.AllocHGlobal(sizeof(SteamNetworkingMessage_t) + Math.Max(cbAllocateBuffer, 0));
            SteamNetworkingMessage_t* msg = (SteamNetworkingMessage_t*)block;
            *msg = default;
            msg->m_pData = cbAllocateBuffer > 0 ? block + sizeof(SteamNetworkingMessage_t) : IntPtr.Zero;
            msg->m_cbSize = cbAllocateBuffer;
            return block;
        }
    }
}
