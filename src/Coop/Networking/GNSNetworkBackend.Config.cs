/*
 * Sets one integer GameNetworkingSockets option at global scope, through the native utils
 * interface.
 */
namespace Piper;

public partial class GNSNetworkBackend
{
    void setGlobalConfigInt(GameNetworkingSockets.ESteamNetworkingConfigValue key, int value)
    {
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingUtils_SetGlobalConfigValueInt32(utils, key, value);
    }
}
