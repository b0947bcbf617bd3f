/*
 * Builds an in-game pause menu with UI Toolkit and runs it each frame. Setup builds the element
 * tree once and hides it, and doUpdate toggles the menu on Escape and, while it is open, refreshes
 * button visibility and the mode label. Buttons act through PiperMain.p.game. Load Game and
 * Settings open a side panel through OpenPanel and ClosePanel, which share activePanel,
 * activePanelBtn and the saved button text. While a panel is open, every other button in
 * allButtons is disabled and the panel's own button reads "Back". Setup must run before doUpdate
 * or SetMenuState, since both use the container it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class EscapeMenu : MonoBehaviour
{
    VisualElement uiRoot;

    public StyleSheet styleSheet;

    bool menuOpen;
    VisualElement container;
    VisualElement contentRow;
    VisualElement panelArea;
    LoadGamePanel loadGamePanel;
    SettingsPanel settingsPanel;
    Button loadBtn;
    Button settingsBtn;
    /// <summary>
    /// These three fields are set together by OpenPanel and cleared by ClosePanel, and a null
    /// activePanel means no side panel is shown.
    /// </summary>
    MenuViewPanel activePanel;
    Button activePanelBtn;
    string activePanelOriginalText;
    /// <summary>
    /// ClosePanel sets this so that a reveal OpenPanel scheduled 16 ms earlier does not add the
    /// visible class after the panel has closed. OpenPanel clears it again.
    /// </summary>
    bool pendingShowCancelled;
    Label saveNotice;
    /// <summary>
    /// This counter lets only the newest save notice timer hide the label; see ShowSavedNotice.
    /// </summary>
    int saveNoticeGeneration;

    /// <summary>
    /// Setup needs a UIDocument on the same GameObject. It appends the stylesheet to that
    /// document's root and adds the menu container under it.
    /// </summary>
    public void Setup()
    {
        this.uiRoot = this.GetComponent<UIDocument>().rootVisualElement;
        this.uiRoot.styleSheets.Add(this.styleSheet);

        this.container = new VisualElement();
        this.uiRoot.Add(this.container);
        this.container.AddToClassList("menu");
        this.container.AddToClassList("blackout");
        this.container.AddToClassList("escape-menu");

        var title = new Label();
        title.text = "PIPERSPACE";
        title.AddToClassList("menu-logo");
        this.container.Add(title);

        var divider = new VisualElement();
        divider.AddToClassList("menu-divider-tight");
        this.container.Add(divider);

        this.contentRow = new VisualElement();
        this.contentRow.AddToClassList("escape-menu-content");
        this.container.Add(contentRow);

        var buttonGroup = new VisualElement();
        buttonGroup.AddToClassList("menu-button-group");
        this.contentRow.Add(buttonGroup);

        this.panelArea = new VisualElement();
        this.panelArea.AddToClassList("escape-menu-panel-area");
        this.contentRow.Add(this.panelArea);

        this.loadGamePanel = new LoadGamePanel();
        this.panelArea.Add(this.loadGamePanel);

        this.settingsPanel = new SettingsPanel();
        this.panelArea.Add(this.settingsPanel);

        var resumeButton = new Button();
        resumeButton.text = "Resume";
        resumeButton.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                this.SetMenuState(false);
            }
        );
        buttonGroup.Add(resumeButton);
        // Each button is registered in allButtons so that OpenPanel can disable all but the active
        // one and ClosePanel can re-enable them.
        this.allButtons.Add(resumeButton);

        var unstuckButton = new Button();
        unstuckButton.text = "Unstuck";
        unstuckButton.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                this.SetMenuState(false);
                // The respawn object is looked up at click time. The transform's position and
                // rotation are read only when the callback given to respawnWithWakeupEffect runs.
                Transform respawn = UnityEngine.Object.FindObjectOfType<RespawnTransform>().transform;
                PiperMain.p.game.playerObject.respawnWithWakeupEffect(() =>
                {
                    PiperMain.p.game.inputActionManager.add(new RespawnData
                    {
                        respawnPosition = (Vec3f)respawn.position,
                        respawnRotation = (Vec3f)respawn.rotation.eulerAngles,
                        wasted = true
                    });
                });
            }
        );
        buttonGroup.Add(unstuckButton);
        this.allButtons.Add(unstuckButton);

        // doUpdate looks up the buttons named "save", "load", "host" and "stophosting" by name
        // with Q. Renaming one here stops its visibility or enabled state from updating.
        var saveButton = new Button { name = "save" };
        saveButton.text = "Save Game";
        saveButton.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                // The notice appears only when the deferred save calls back.
                PiperMain.p.game.SaveGameDeferred(() => this.ShowSavedNotice());
            }
        );
        buttonGroup.Add(saveButton);
        this.allButtons.Add(saveButton);

        this.loadBtn = new Button { name = "load" };
        this.loadBtn.text = "Load Game";
        this.loadBtn.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                // Pressing this button again while its panel is open acts as Back, since OpenPanel
                // relabels it.
                if (this.activePanel == this.loadGamePanel)
                {
                    this.ClosePanel();
                }
                else
                {
                    // RefreshList runs inside OpenPanel after the other buttons are disabled and
                    // before the panel's reveal is scheduled.
                    this.OpenPanel(this.loadGamePanel, this.loadBtn, () =>
                    {
                        this.loadGamePanel.RefreshList();
                    });
                }
            }
        );
        buttonGroup.Add(this.loadBtn);
        this.allButtons.Add(this.loadBtn);

        this.settingsBtn = new Button();
        this.settingsBtn.text = "Settings";
        this.settingsBtn.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                if (this.activePanel == this.settingsPanel)
                {
                    this.ClosePanel();
                }
                else
                {
                    this.OpenPanel(this.settingsPanel, this.settingsBtn);
                }
            }
        );
        buttonGroup.Add(this.settingsBtn);
        this.allButtons.Add(this.settingsBtn);

        var hostButton = new Button { name = "host" };
        hostButton.text = "Begin Hosting";
        hostButton.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                PiperMain.p.game.StartHostingDeferred();
            }
        );
        buttonGroup.Add(hostButton);
        this.allButtons.Add(hostButton);

        var stophostButton = new Button { name = "stophosting" };
        stophostButton.text = "End Hosting";
        stophostButton.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                PiperMain.p.game.GoSingleplayerDeferred();
            }
        );
        buttonGroup.Add(stophostButton);
        this.allButtons.Add(stophostButton);

        var divider2 = new VisualElement();
        divider2.AddToClassList("menu-divider");
        buttonGroup.Add(divider2);

        var mainMenuButton = new Button();
        mainMenuButton.text = "Quit to Menu";
        mainMenuButton.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                PiperMain.p.goToMainMenu();
            }
        );
        buttonGroup.Add(mainMenuButton);
        this.allButtons.Add(mainMenuButton);

        var quitButton = new Button();
        quitButton.text = "Quit to Desktop";
        quitButton.RegisterCallback<MouseUpEvent>(
            (ev) =>
            {
                Application.Quit();
            }
        );
        buttonGroup.Add(quitButton);
        this.allButtons.Add(quitButton);

        var footer = new VisualElement();
        footer.AddToClassList("menu-footer");
        this.container.Add(footer);

        var footerLeft = new VisualElement();
        footerLeft.AddToClassList("menu-footer-left");
        footer.Add(footerLeft);
        footerLeft.Add(MakeSteamWishlistButton("https://store.steampowered.com/app/4057260/Piperspace/"));

        this.saveNotice = new Label("Game Saved");
        this.saveNotice.AddToClassList("escape-menu-save-notice");
        footer.Add(this.saveNotice);

        var footerRight = new VisualElement();
        footerRight.AddToClassList("menu-footer-right");
        footer.Add(footerRight);

        var statusRow = new VisualElement();
        statusRow.AddToClassList("menu-status");
        statusRow.AddToClassList("escape-menu-status");
        statusRow.Add(new Label { name = "status-key", text = "Mode:" });
        statusRow.Add(new Label { name = "status-value" });
        footerRight.Add(statusRow);

        // The menu starts hidden; SetMenuState switches it between Flex and None.
        this.container.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Any open panel is closed first, so its button text and enabled states are restored before
    /// this button's text is saved. The visible class is added 16 ms after the layout classes, and
    /// the flag check skips it if ClosePanel ran in between.
    /// </summary>
    void OpenPanel(MenuViewPanel panel, Button btn, Action preShow = null)
    {
        if (activePanel != null) ClosePanel();
        pendingShowCancelled = false;
        activePanel = panel;
        activePanelBtn = btn;
        // This keeps the label that "Back" replaces, so ClosePanel can put it back.
        activePanelOriginalText = btn.text;
        contentRow.AddToClassList("has-panel");
        panelArea.AddToClassList("open");
        btn.AddToClassList("menu-button--active");
        btn.text = "Back";
        foreach (var b in allButtons)
        {
            if (b != btn) b.SetEnabled(false);
        }
        preShow?.Invoke();
        panel.pickingMode = PickingMode.Position;
        panelArea.schedule.Execute(() =>
        {
            if (!pendingShowCancelled)
                panel.AddToClassList("visible");
        }).StartingIn(16);
    }

    /// <summary>
    /// ClosePanel returns at once when no panel is open, so SetMenuState and doUpdate can call it
    /// unconditionally.
    /// </summary>
    void ClosePanel()
    {
        if (activePanel == null) return;
        pendingShowCancelled = true;
        contentRow.RemoveFromClassList("has-panel");
        panelArea.RemoveFromClassList("open");
        activePanel.Hide();
        activePanelBtn.RemoveFromClassList("menu-button--active");
        activePanelBtn.text = activePanelOriginalText;
        foreach (var b in allButtons)
        {
            // This also enables Save and Load regardless of saveLoadEnabled. doUpdate applies that
            // flag again on the next frame while no panel is open.
            b.SetEnabled(true);
        }
        activePanel = null;
        activePanelBtn = null;
    }

    /// <summary>
    /// Builds a clickable box that opens the given URL. If the sprite is not found under Resources,
    /// the icon element keeps no background image.
    /// </summary>
    static VisualElement MakeSteamWishlistButton(string url)
    {
        var box = new VisualElement();
        box.AddToClassList("menu-steam-wishlist");
        box.RegisterCallback<ClickEvent>((ev) =>
        {
            Application.OpenURL(url);
        });
        var icon = new VisualElement();
        icon.AddToClassList("steam-icon");
        var sprite = Resources.Load<Sprite>("Sprites/icon-steam");
        if (sprite != null)
        {
            icon.style.backgroundImage = new StyleBackground(sprite);
        }
        box.Add(icon);
        var label = new Label("Wishlist on Steam");
        label.AddToClassList("steam-label");
        box.Add(label);
        return box;
    }

    void ShowSavedNotice()
    {
        // Each call bumps the counter and captures the new value. After 3000 ms the timer hides
        // the label only if no later call has bumped it again. For example, saves at 0 s and 2 s
        // get generations 1 and 2, so the first timer at 3 s does nothing and the label hides at 5
        // s.
        int generation = ++saveNoticeGeneration;
        saveNotice.AddToClassList("visible");
        saveNotice.schedule.Execute(() =>
        {
            if (saveNoticeGeneration == generation)
            {
                saveNotice.RemoveFromClassList("visible");
            }
        }).StartingIn(3000);
    }

    public void doUpdate()
    {
        // Escape closes an open side panel first, and it toggles the whole menu only when no panel
        // is open.
        if (InputFixed.GetKeyDown(KeyCode.Escape))
        {
            if (activePanel != null)
            {
                ClosePanel();
            }
            else
            {
                this.SetMenuState(!this.menuOpen);
            }
        }

        if (!menuOpen)
        {
            return;
        }

        // These checks are read again every frame while the menu is open, so the buttons follow
        // mode changes such as starting to host.
        bool isSingleplayer = PiperMain.p.game.IsSinglePlayer();
        bool isHosting = PiperMain.p.game.IsHostingMP();
        bool isClient = PiperMain.p.game.IsClientInMP();

        this.container.Q<Button>("host").style.display = isSingleplayer ? DisplayStyle.Flex : DisplayStyle.None;
        this.container.Q<Button>("stophosting").style.display = isHosting ? DisplayStyle.Flex : DisplayStyle.None;
        // Loading is offered only in singleplayer or while hosting. If the mode changes to one
        // without loading while the load panel is open, that panel is closed.
        bool canLoad = isSingleplayer || isHosting;
        this.container.Q<Button>("load").style.display = canLoad ? DisplayStyle.Flex : DisplayStyle.None;
        if (!canLoad && activePanel == loadGamePanel)
        {
            ClosePanel();
        }

        // The enabled state is set only with no panel open, because OpenPanel has disabled the
        // other buttons and this would re-enable them.
        if (activePanel == null)
        {
            this.container.Q<Button>("save").SetEnabled(saveLoadEnabled);
            this.container.Q<Button>("load").SetEnabled(saveLoadEnabled);
        }

        var statusVal = this.container.Q<Label>("status-value");
        statusVal.EnableInClassList("status-single", isSingleplayer);
        statusVal.EnableInClassList("status-hosting", isHosting);
        statusVal.EnableInClassList("status-client", isClient);
        // Each class follows its own check. If several checks were true, the last assignment wins,
        // so the client text beats hosting, which beats singleplayer.
        if (isSingleplayer)
        {
            statusVal.text = "Singleplayer";
        }
        if (isHosting)
        {
            statusVal.text = "Hosting server";
        }
        if (isClient)
        {
            statusVal.text = "Client joined";
        }
    }

    /// <summary>
    /// Closing the menu also closes any side panel. The FirstPersonController found in the scene
    /// receives the same state whether the menu opens or closes.
    /// </summary>
    public void SetMenuState(bool state)
    {
        this.menuOpen = state;
        if (!state)
        {
            ClosePanel();
        }
        this.container.style.display = this.menuOpen
            ? DisplayStyle.Flex
            : DisplayStyle.None;
        UnityEngine.Object.FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }

    /// <summary>
    /// doUpdate reads this each frame to enable or disable Save and Load while no panel is open.
    /// </summary>
    public bool saveLoadEnabled = true;

    /// <summary>
    /// Setup fills this with the nine buttons it creates. OpenPanel and ClosePanel change their
    /// enabled state as a group.
    /// </summary>
    private readonly List<Button> allButtons = new List<Button>();
}
