/*
 * Lets the player join a multiplayer session either through a Steam friend playing the same app or
 * by typing an address. The constructor builds a header with a Steam enable toggle and status
 * label, then a scrolling friends list with a refresh button, then a direct-connect row. Show
 * refreshes the status and the list each time the panel opens. Toggling Steam writes and saves the
 * setting, reveals a restart notice and refreshes both views, but the friends list follows
 * SteamManagerStatic.initialized rather than the setting. Both join paths pass a bare address
 * string to PiperMain.p.goToJoinGame.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Steamworks;

public class JoinGamePanel : MenuViewPanel
{
    VisualElement _friendList;
    TextField _ipField;
    Label _errorLabel;
    Label _steamStatus;
    /// <summary>
    /// Hidden until the toggle changes; shown by adding the join-restart-notice--visible class,
    /// which nothing in this panel removes.
    /// </summary>
    Label _restartNotice;

    public JoinGamePanel()
    {
        AddToClassList("menu-view-panel--join-game");

        var header = new VisualElement();
        header.AddToClassList("join-header");
        Add(header);

        var title = new Label("Join Game");
        title.AddToClassList("load-game-title");
        header.Add(title);

        var steamControls = new VisualElement();
        steamControls.AddToClassList("join-steam-controls");
        header.Add(steamControls);

        var steamLabel = new Label("Enable Steam");
        steamLabel.AddToClassList("join-steam-toggle-label");
        steamControls.Add(steamLabel);

        // The toggle shows the inverse of the stored disableSteam setting.
        var steamToggle = new Toggle { value = !PiperMain.p.settings.disableSteam };
        steamToggle.AddToClassList("join-steam-toggle");
        steamToggle.RegisterValueChangedCallback(evt =>
        {
            PiperMain.p.settings.disableSteam = !evt.newValue;
            PiperMain.p.settings.save();
            // The class is only ever added, so the notice stays visible even after the toggle is
            // switched back.
            _restartNotice.EnableInClassList("join-restart-notice--visible", true);
            RefreshSteamStatus();
            RefreshFriendsList();
        });
        steamControls.Add(steamToggle);

        _steamStatus = new Label();
        _steamStatus.AddToClassList("join-steam-status");
        steamControls.Add(_steamStatus);

        _restartNotice = new Label("Restart required for Steam changes to take effect.");
        _restartNotice.AddToClassList("join-restart-notice");
        Add(_restartNotice);

        // Friends section
        var friendsTitleRow = new VisualElement();
        friendsTitleRow.AddToClassList("join-friends-title-row");
        Add(friendsTitleRow);

        var friendsTitle = new Label("Friends playing Piperspace");
        friendsTitle.AddToClassList("join-section-title");
        friendsTitleRow.Add(friendsTitle);

        var refreshBtn = new Button(RefreshFriendsList) { text = "Refresh" };
        refreshBtn.AddToClassList("join-refresh-btn");
        friendsTitleRow.Add(refreshBtn);

        var friendScroll = new ScrollView(ScrollViewMode.Vertical);
        friendScroll.AddToClassList("load-game-list");
        friendScroll.AddToClassList("join-friend-list");
        Add(friendScroll);
        // Rows go into the content container, so the Clear at the start of each refresh removes
        // only rows.
        _friendList = friendScroll.contentContainer;

        // Connect section
        var connectSection = new VisualElement();
        connectSection.AddToClassList("join-connect-section");
        Add(connectSection);

        var divider = new VisualElement();
        divider.AddToClassList("menu-divider-tight");
        connectSection.Add(divider);

        var connectTitle = new Label("Direct Connect");
        connectTitle.AddToClassList("join-section-title");
        connectSection.Add(connectTitle);

        var inputRow = new VisualElement();
        inputRow.AddToClassList("menu-join-row");
        connectSection.Add(inputRow);

        // Pre-filled with the last saved server address, with null shown as an empty field.
        _ipField = new TextField { value = PiperMain.p.settings.lastServerAddress ?? "" };
        inputRow.Add(_ipField);

        var joinBtn = new Button(OnDirectJoin) { text = "Join" };
        inputRow.Add(joinBtn);

        _errorLabel = new Label();
        _errorLabel.AddToClassList("join-error-label");
        connectSection.Add(_errorLabel);
    }

    public override void Show()
    {
        base.Show();
        RefreshSteamStatus();
        RefreshFriendsList();
    }

    void RefreshSteamStatus()
    {
        // All three state classes are removed first so exactly one remains after the branch below.
        _steamStatus.RemoveFromClassList("join-steam-status--connected");
        _steamStatus.RemoveFromClassList("join-steam-status--unavailable");
        _steamStatus.RemoveFromClassList("join-steam-status--disabled");

        // disableSteam is checked first, so the label reads disabled even if Steam is initialized
        // for this session.
        if (PiperMain.p.settings.disableSteam)
        {
            _steamStatus.text = "Steam disabled";
            _steamStatus.AddToClassList("join-steam-status--disabled");
        }
        else if (SteamManagerStatic.initialized)
        {
            _steamStatus.text = "Steam connected";
            _steamStatus.AddToClassList("join-steam-status--connected");
        }
        else
        {
            _steamStatus.text = "Steam unavailable";
            _steamStatus.AddToClassList("join-steam-status--unavailable");
        }
    }

    void RefreshFriendsList()
    {
        // Each refresh rebuilds every row from scratch, including reloading avatars.
        _friendList.Clear();

        if (!SteamManagerStatic.initialized)
        {
            AddMessage("Steam not available.");
            return;
        }

        AppId_t ourApp = SteamUtils.GetAppID();
        // The immediate flag limits the count and the index lookup below to the same set of
        // regular friends.
        int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        var found = false;

        for (int i = 0; i < friendCount; i++)
        {
            CSteamID friendId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
            // Friends not in any game are skipped, and so are friends playing another app.
            if (!SteamFriends.GetFriendGamePlayed(friendId, out FriendGameInfo_t gameInfo))
                continue;
            if (gameInfo.m_gameID.AppID() != ourApp)
                continue;

            string name = SteamFriends.GetFriendPersonaName(friendId);
            // The connect rich presence value is empty when the friend is not hosting, which
            // AddFriendItem shows as a Not hosting label.
            string connectStr = SteamFriends.GetFriendRichPresence(friendId, "connect");

            AddFriendItem(friendId, name, connectStr);
            found = true;
        }

        // Also shown when the friend count is zero.
        if (!found)
            AddMessage("No friends currently playing.");
    }

    void AddMessage(string text)
    {
        var label = new Label(text);
        label.AddToClassList("load-game-empty");
        _friendList.Add(label);
    }

    void AddFriendItem(CSteamID friendId, string name, string connectStr)
    {
        var item = new VisualElement();
        item.AddToClassList("load-game-item");
        item.AddToClassList("join-friend-item");

        var avatarEl = MakeAvatar(friendId);
        item.Add(avatarEl);

        var nameLabel = new Label(name);
        nameLabel.AddToClassList("load-game-item-name");
        nameLabel.AddToClassList("join-friend-name");
        item.Add(nameLabel);

        if (!string.IsNullOrEmpty(connectStr))
        {
            // The lambda captures this friend's connect string, so each Join button targets its
            // own row.
            var joinBtn = new Button(() => OnJoinFriend(connectStr)) { text = "Join" };
            joinBtn.AddToClassList("join-friend-btn");
            item.Add(joinBtn);
        }
        else
        {
            var statusLabel = new Label("Not hosting");
            statusLabel.AddToClassList("join-friend-status");
            item.Add(statusLabel);
        }

        _friendList.Add(item);
    }

    static VisualElement MakeAvatar(CSteamID friendId)
    {
        var avatarEl = new VisualElement();
        avatarEl.AddToClassList("join-friend-avatar");

        var tex = LoadSteamAvatar(friendId);
        if (tex != null)
            avatarEl.style.backgroundImage = new StyleBackground(tex);

        return avatarEl;
    }

    /// <summary>
    /// Gets the small (64x64) Steam avatar for a user and converts it to a Texture2D.
    /// Returns null if the avatar isn't cached yet (Steam downloads it asynchronously).
    /// </summary>
    static Texture2D LoadSteamAvatar(CSteamID friendId)
    {
        int avatarHandle = SteamFriends.GetSmallFriendAvatar(friendId);
        // A handle of zero or less is treated as no avatar, and the avatar element is left blank.
        if (avatarHandle <= 0) return null;

        if (!SteamUtils.GetImageSize(avatarHandle, out uint width, out uint height))
            return null;

        // RGBA uses 4 bytes per pixel; for a 64x64 avatar that is 256 bytes per row and 16384
        // bytes in total.
        int bytesPerRow = (int)(width * 4);
        var rawData = new byte[bytesPerRow * (int)height];
        if (!SteamUtils.GetImageRGBA(avatarHandle, rawData, rawData.Length))
            return null;

        // Steam returns top-to-bottom rows; Texture2D expects bottom-to-top, so flip
        var flipped = new byte[rawData.Length];
        for (int row = 0; row < (int)height; row++)
        {
            // Source row r lands at row height-1-r; for 64 rows, row 0 is copied to byte offset 63
            // × 256 = 16128.
            System.Array.Copy(rawData, row * bytesPerRow,
                flipped, ((int)height - 1 - row) * bytesPerRow, bytesPerRow);
        }

        // Created without mipmaps, with a format matching the 4-byte RGBA layout copied above.
        var tex = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false);
        tex.LoadRawTextureData(flipped);
        tex.Apply();
        return tex;
    }

    static void OnJoinFriend(string connectStr)
    {
        // Strip the +connect prefix if present
        string addr = connectStr.StartsWith("+connect ") ? connectStr.Substring("+connect ".Length) : connectStr;
        PiperMain.p.goToJoinGame(addr);
    }

    void OnDirectJoin()
    {
        // A null field value becomes empty, and trimming means a whitespace-only entry is
        // rejected.
        string addr = (_ipField.value ?? "").Trim();
        if (string.IsNullOrEmpty(addr))
        {
            _errorLabel.text = "Please enter an address.";
            return;
        }
        // Clears any earlier error before joining; the address is passed on but not saved to
        // settings here.
        _errorLabel.text = "";
        PiperMain.p.goToJoinGame(addr);
    }
}
