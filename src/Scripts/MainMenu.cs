/*
 * Builds a UI Toolkit main menu under the UIDocument root, with a button column, a panel area
 * holding four view panels, and a footer with link buttons and the build version. Setup must run
 * before SetMenuState or doUpdate, because it creates the container and save buttons they use.
 * Buttons that own a panel behave as an accordion: opening one relabels it "Back", shows its panel
 * and disables every other column button. It stays that way until a second click, Escape through
 * doUpdate, or SetMenuState(false) closes it. Each time the menu is shown, the newest save file
 * decides whether Continue and Load Game appear, and up/down navigation cycles through the
 * visible, enabled column buttons in the order they were added.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class MainMenu : MonoBehaviour
{
    private VisualElement uiRoot;
    public StyleSheet styleSheet;
    private bool menuOpen;

    private VisualElement container;
    private Button activeButton;       // null = nothing expanded
    /// <summary>
    /// Column buttons in insertion order; navigation, FocusFirst and the accordion's enable/disable
    /// pass all walk this list, and footer link buttons are never added to it.
    /// </summary>
    private readonly List<Button> allButtons = new List<Button>();
    /// <summary>
    /// Maps each panel-owning button to the panel it toggles and to its original label, which
    /// ClosePanel restores after OpenPanel has replaced it with "Back".
    /// </summary>
    private readonly Dictionary<Button, (string label, MenuViewPanel panel)> panelButtons = new Dictionary<Button, (string, MenuViewPanel)>();

    private SettingsPanel settingsPanel;
    private JoinGamePanel joinGamePanel;
    private LoadGamePanel loadGamePanel;
    private CreditsPanel creditsPanel;
    private Button continueButton;
    private Button loadGameButton;

    const string discordUrl = "https://chat.example/invite";

    public void Setup()
    {
        // Requires a UIDocument on the same GameObject; everything built here hangs under its
        // root.
        uiRoot = GetComponent<UIDocument>().rootVisualElement;
        uiRoot.styleSheets.Add(styleSheet);
        container = new VisualElement();
        container.AddToClassList("menu");
        container.AddToClassList("main-menu");
        uiRoot.Add(container);

        VisualElement content = new VisualElement();
        content.AddToClassList("menu-main-content");
        container.Add(content);

        VisualElement col = new VisualElement();
        col.AddToClassList("menu-button-column");
        content.Add(col);

        VisualElement panelArea = new VisualElement();
        panelArea.AddToClassList("menu-panel-area");
        content.Add(panelArea);

        // Discord CTA
        VisualElement discordCTA = new VisualElement();
        discordCTA.AddToClassList("menu-discord-cta");
        panelArea.Add(discordCTA);

        Label ctaHeading = new Label("Testers! Join us on Discord");
        ctaHeading.AddToClassList("menu-discord-cta-heading");
        discordCTA.Add(ctaHeading);

        Label ctaText = new Label("Found a bug? Post it in our Discord, or just come to share what you have made.");
        ctaText.AddToClassList("menu-discord-cta-text");
        discordCTA.Add(ctaText);

        Button ctaDiscordBtn = MakeSocialButton("icon-discord", discordUrl);
        ctaDiscordBtn.AddToClassList("menu-social-icon-btn--discord");
        ctaDiscordBtn.AddToClassList("menu-discord-cta-icon-btn");
        discordCTA.Add(ctaDiscordBtn);

        // The four panels sit side by side in the panel area; OpenPanel and ClosePanel call their
        // Show and Hide.
        settingsPanel = new SettingsPanel();
        joinGamePanel = new JoinGamePanel();
        loadGamePanel = new LoadGamePanel();
        creditsPanel = new CreditsPanel();
        panelArea.Add(settingsPanel);
        panelArea.Add(joinGamePanel);
        panelArea.Add(loadGamePanel);
        panelArea.Add(creditsPanel);

        // New Game
        Button newGame = MakeButton("New Game", "newGame");
        newGame.RegisterCallback<ClickEvent>((x) => { PiperMain.p.goToNewGame("LoadingScene", null); });
        col.Add(newGame);

        // Continue — hidden until a compatible save exists
        continueButton = MakeButton("Continue", "continueGame");
        // The newest save is looked up again when clicked rather than cached from the last
        // refresh.
        continueButton.RegisterCallback<ClickEvent>((x) => ContinueMostRecentSave());
        col.Add(continueButton);

        // Load Game — hidden until a save exists
        loadGameButton = MakeMenuButton("Load Game", loadGamePanel);
        col.Add(loadGameButton);

        col.Add(MakeMenuButton("Join Game", joinGamePanel));
        col.Add(MakeDivider());

        col.Add(MakeMenuButton("Settings", settingsPanel));
        col.Add(MakeMenuButton("Credits", creditsPanel));
        col.Add(MakeDivider());

        Button quit = MakeButton("Quit", null);
        quit.RegisterCallback<ClickEvent>((x) => Application.Quit());
        col.Add(quit);

        // Gamepad navigation support
        container.RegisterCallback<NavigationMoveEvent>(OnNavigationMove);

        // Footer — social icons left
        VisualElement footer = new VisualElement();
        footer.AddToClassList("menu-footer");
        container.Add(footer);

        VisualElement footerLeft = new VisualElement();
        footerLeft.AddToClassList("menu-footer-left");
        footer.Add(footerLeft);

        Button redditBtn = MakeSocialButton("icon-reddit", "https://forum.example/r/game");
        redditBtn.AddToClassList("menu-social-icon-btn--reddit");
        footerLeft.Add(redditBtn);

        Button discordBtn = MakeSocialButton("icon-discord", discordUrl);
        discordBtn.AddToClassList("menu-social-icon-btn--discord");
        footerLeft.Add(discordBtn);

        footerLeft.Add(MakeSteamWishlistButton("https://store.example/app/game/"));

        // Version — right
        VisualElement footerRight = new VisualElement();
        footerRight.AddToClassList("menu-footer-right");
        footer.Add(footerRight);

        Label version = new Label("v" + Application.version);
        version.AddToClassList("menu-version-label");
        footerRight.Add(version);

        // SetMenuState later toggles this same inline display style.
        container.style.display = DisplayStyle.Flex;
    }

    /// <summary>
    /// Adding to allButtons makes the button reachable by navigation and subject to disabling; a
    /// null name leaves the element's name unset.
    /// </summary>
    private Button MakeButton(string text, string name)
    {
        Button btn = new Button();
        btn.text = text;
        if (name != null) btn.name = name;
        allButtons.Add(btn);
        return btn;
    }

    private Button MakeMenuButton(string text, MenuViewPanel panel)
    {
        Button btn = new Button();
        btn.text = text;
        panelButtons[btn] = (text, panel);
        // The handler captures btn, so clicking the already active button closes its panel instead
        // of reopening it.
        btn.RegisterCallback<ClickEvent>((evt) =>
        {
            if (activeButton == btn)
            {
                ClosePanel();
            }
            else
            {
                OpenPanel(btn);
            }
        });
        allButtons.Add(btn);
        return btn;
    }

    private static Button MakeSocialButton(string iconName, string url)
    {
        // The click action is passed to the Button constructor; if the sprite is missing from
        // Resources/Sprites the button just has no background image.
        Button btn = new Button(() => Application.OpenURL(url));
        btn.AddToClassList("menu-social-icon-btn");
        Sprite sprite = Resources.Load<Sprite>("Sprites/" + iconName);
        if (sprite != null)
            btn.style.backgroundImage = new StyleBackground(sprite);
        return btn;
    }

    private static VisualElement MakeSteamWishlistButton(string url)
    {
        // A plain VisualElement with a ClickEvent and not in allButtons, so up/down navigation
        // here never lands on it.
        VisualElement btn = new VisualElement();
        btn.AddToClassList("menu-steam-wishlist");
        btn.RegisterCallback<ClickEvent>((x) => Application.OpenURL(url));

        VisualElement icon = new VisualElement();
        icon.AddToClassList("steam-icon");
        Sprite sprite = Resources.Load<Sprite>("Sprites/icon-steam");
        if (sprite != null)
            icon.style.backgroundImage = new StyleBackground(sprite);
        btn.Add(icon);

        Label label = new Label("Wishlist on Steam");
        label.AddToClassList("steam-label");
        btn.Add(label);

        return btn;
    }

    private static VisualElement MakeDivider()
    {
        VisualElement div = new VisualElement();
        div.AddToClassList("menu-divider");
        return div;
    }

    /// <summary>Focus the first visible enabled button (for keyboard/gamepad).</summary>
    private void FocusFirst()
    {
        foreach (Button b in allButtons)
        {
            // Only the inline display style is checked, which is what RefreshSaveButtonVisibility
            // sets, so a hidden Continue or Load Game is skipped.
            if (b.enabledSelf && b.style.display != DisplayStyle.None)
            {
                b.Focus();
                break;
            }
        }
    }

    /// <summary>
    /// Intercept gamepad/keyboard navigation so up = previous, down = next.
    /// Wraps around at the ends.
    /// </summary>
    private void OnNavigationMove(NavigationMoveEvent evt)
    {
        int delta;
        // Left, right and other directions return without stopping the event, leaving them to
        // default handling.
        switch (evt.direction)
        {
            case NavigationMoveEvent.Direction.Down:
                delta = 1;
                break;
            case NavigationMoveEvent.Direction.Up:
                delta = -1;
                break;
            default:
                return;
        }

        // Find currently focused button index
        VisualElement focused = container.panel?.focusController?.focusedElement as VisualElement;
        // Stays -1 when focus is outside the column, such as inside a panel; the search below then
        // starts just before index 0 going down or just after the last index going up.
        int current = -1;
        for (int i = 0; i < allButtons.Count; i++)
        {
            if (allButtons[i] == focused) { current = i; break; }
        }

        // Search for next visible/enabled button in the delta direction, wrapping around
        for (int attempt = 1; attempt <= allButtons.Count; attempt++)
        {
            // C# % keeps the sign, hence adding Count. With the seven column buttons, current 0
            // and delta -1 gives (-1 % 7 + 7) % 7 = 6, the last button; current -1 and delta -1
            // gives (-2 % 7 + 7) % 7 = 5.
            int next = ((current + attempt * delta) % allButtons.Count + allButtons.Count) % allButtons.Count;
            // While a panel is open only its button is enabled, so any up/down event reaching here
            // focuses that button; if nothing qualifies, the event is not stopped.
            if (allButtons[next].enabledSelf && allButtons[next].style.display != DisplayStyle.None)
            {
                allButtons[next].Focus();
                evt.StopPropagation();
                break;
            }
        }
    }

    // ── Accordion logic ─────────────────────────────────────────────────────

    private void OpenPanel(Button btn)
    {
        // Guarantees at most one expanded panel, restoring the previous button before this one
        // takes over.
        if (activeButton != null) ClosePanel();

        activeButton = btn;
        btn.text = "Back";
        btn.AddToClassList("menu-button--active");

        // Only buttons made by MakeMenuButton are keys here, and only their click handlers call
        // OpenPanel.
        MenuViewPanel panel = panelButtons[btn].panel;
        panel.Show();
        panel.FocusFirst();

        foreach (Button b in allButtons)
        {
            // The active button stays enabled so it can be clicked again to close its panel.
            if (b != btn) b.SetEnabled(false);
        }
    }

    private void ClosePanel()
    {
        // Makes the call harmless when nothing is open, which SetMenuState(false) relies on.
        if (activeButton == null) return;

        var (label, panel) = panelButtons[activeButton];
        Button btn = activeButton;
        btn.text = label;
        btn.RemoveFromClassList("menu-button--active");
        panel.Hide();

        // Hidden save buttons are re-enabled too, but navigation still skips them by their display
        // style.
        foreach (Button b in allButtons) b.SetEnabled(true);

        activeButton = null;
        // Focus returns to the button that was active so keyboard navigation resumes from it.
        btn.Focus();
    }

    public void doUpdate()
    {
        // Meant to be called from outside every frame; Escape is ignored while the menu is hidden.
        if (!menuOpen) return;

        // Escape closes the expanded panel
        if (activeButton != null && InputFixed.GetKeyDown(KeyCode.Escape))
        {
            ClosePanel();
        }
    }

    public void SetMenuState(bool state)
    {
        menuOpen = state;
        // Closing before hiding means the menu reopens with no panel expanded and all buttons
        // enabled.
        if (!state) ClosePanel();
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;

        if (menuOpen)
        {
            RefreshSaveButtonVisibility();
            // Focus is deferred 50 ms on the container's scheduler, after the visibility refresh
            // above, so FocusFirst chooses among the final set of shown buttons.
            container.schedule.Execute(FocusFirst).StartingIn(50);
        }

        // Requires a FirstPersonController in the scene, which receives the same open or closed
        // state.
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }

    private void RefreshSaveButtonVisibility()
    {
        string save = GetMostRecentSave();
        // No save folder or no .bin file hides both buttons; a newest save with a different
        // version shows only Load Game.
        bool hasCompatibleSave = save != null && IsSaveCompatible(Path.Join(Constants.saveGameFolder, save));
        continueButton.style.display = hasCompatibleSave ? DisplayStyle.Flex : DisplayStyle.None;
        loadGameButton.style.display = save != null ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private static string GetMostRecentSave()
    {
        string dir = Constants.saveGameFolder;
        if (!Directory.Exists(dir)) return null;
        // Only the single newest .bin by last write time counts, so an older compatible save does
        // not reveal Continue. Only the file name is returned; callers join it with saveGameFolder
        // or pass it to goToLoadGame.
        return new DirectoryInfo(dir)
            .GetFiles("*.bin")
            .OrderByDescending(f => f.LastWriteTime)
            .FirstOrDefault()?.Name; // just the file name
    }

    private static bool IsSaveCompatible(string path)
    {
        try
        {
            // Only the version out value decides compatibility, and any exception while reading
            // counts as incompatible.
            World.TryReadSaveVersion(File.ReadAllBytes(path), out int version, out _);
            return version == Constants.saveVersion;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    private static void ContinueMostRecentSave()
    {
        // Loads whatever save is newest at click time; compatibility was checked when the menu was
        // last shown.
        string save = GetMostRecentSave();
        if (save != null)
            PiperMain.p.goToLoadGame(save, false, 0.5f, -1, false, false);
    }
}
