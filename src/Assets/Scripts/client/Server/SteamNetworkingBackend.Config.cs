using Steamworks;

public partial class SteamNetworkingBackend
{
    // Global scope: applies to every connection made afterwards.
    void SetConfigValue(ESteamNetworkingConfigValue key, int value)
    {
        // The success flag returned by the setter is not checked.
        SteamNetworkingUtils.SetGlobalConfigValueInt32(key, value);
    }
}
