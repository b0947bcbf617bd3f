/*
 * Builds a settings panel with three tabs that share one parent and are switched only by toggling
 * CSS classes. Each tab builder reads its starting values from PiperMain.p.settings and adds rows
 * whose change callbacks write the new value back, push it to the live system (audio, display or
 * player) and save. Defaults come from a freshly constructed Settings. Each builder also collects
 * reset actions, and its "Reset to Defaults" bar runs them; every reset only assigns a control's
 * value, so the control's own change callback does the storing and saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Full-screen settings panel with Audio, Graphics and Controls tabs.
/// </summary>
public class SettingsPanel : MenuViewPanel
{
    /// <summary>
    /// Tabs and contents are paired by index, so the order in the tabs and contents arrays must
    /// stay the same. Tab 0 must match the Audio content.
    /// </summary>
    public SettingsPanel()
    {
        AddToClassList("menu-view-panel--settings");

        var title = new Label("Settings");
        title.AddToClassList("load-game-title");
        Add(title);

        var tabBar = new VisualElement();
        tabBar.AddToClassList("settings-tab-bar");
        Add(tabBar);

        var audioContent    = MakeContent();
        var graphicsContent = MakeContent();
        var controlsContent = MakeContent();

        Add(audioContent);
        Add(graphicsContent);
        Add(controlsContent);

        var audioTab    = MakeTab("Audio");
        var graphicsTab = MakeTab("Graphics");
        var controlsTab = MakeTab("Controls");
        tabBar.Add(audioTab);
        tabBar.Add(graphicsTab);
        tabBar.Add(controlsTab);

        Button[] tabs    = { audioTab, graphicsTab, controlsTab };
        VisualElement[] contents = { audioContent, graphicsContent, controlsContent };

        // Marks exactly one tab "selected" and one content "active" and clears the class on the
        // rest. Any visual hiding of the inactive contents comes from the stylesheet's rules for
        // these classes.
        void ShowTab(int index)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i].EnableInClassList("selected", i == index);
                contents[i].EnableInClassList("active",  i == index);
            }
        }

        audioTab.RegisterCallback<ClickEvent>(_    => ShowTab(0));
        graphicsTab.RegisterCallback<ClickEvent>(_ => ShowTab(1));
        controlsTab.RegisterCallback<ClickEvent>(_ => ShowTab(2));

        BuildAudio(audioContent);
        BuildGraphics(graphicsContent);
        BuildControls(controlsContent);

        // Without this call no content carries "active" until the first click, so the panel opens
        // on Audio.
        ShowTab(0);
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    static Button MakeTab(string text)
    {
        var btn = new Button { text = text };
        btn.AddToClassList("settings-tab");
        return btn;
    }

    static VisualElement MakeContent()
    {
        var el = new VisualElement();
        el.AddToClassList("settings-content");
        return el;
    }

    // ── Audio tab ─────────────────────────────────────────────────────────────

    static void BuildAudio(VisualElement content)
    {
        // s is read only for the starting slider values. The callbacks read PiperMain.p.settings
        // again at the moment of change.
        var s = PiperMain.p.settings;
        // The Settings constructor's field values act as the defaults for the reset buttons.
        var defaults = new Settings();
        var resets = new List<Action>();

        resets.Add(AddSliderRow(content, "Master Volume", 0f, 1f, s.masterVolume, defaults.masterVolume,
            v => Mathf.RoundToInt(v * 100) + "%",
            v => {
                PiperMain.p.settings.masterVolume = v;
                // Sets the global listener volume, so the change is heard at once even outside a
                // game.
                AudioListener.volume = v;
                PiperMain.p.settings.save();
            }));

        resets.Add(AddSliderRow(content, "Music Volume", 0f, 1f, s.musicVolume, defaults.musicVolume,
            v => Mathf.RoundToInt(v * 100) + "%",
            v => {
                PiperMain.p.settings.musicVolume = v;
                // When no game or music manager exists, the live update is skipped, but the value
                // is still stored and saved.
                PiperMain.p.game?.musicManager?.SetMusicVolume(v);
                PiperMain.p.settings.save();
            }));

        AddResetBar(content, resets);
    }

    // ── Graphics tab ──────────────────────────────────────────────────────────

    static void BuildGraphics(VisualElement content)
    {
        var s        = PiperMain.p.settings;
        var defaults = new Settings();
        var resets   = new List<Action>();

        // ── VSync ────────────────────────────────────────────────────────────
        var vsyncToggle = new Toggle { value = s.vsyncEnabled };
        // MakeToggleRow does not attach the row itself. The rows are added below so they appear
        // above the Ambient Light slider.
        var vsyncRow    = MakeToggleRow("VSync", vsyncToggle, defaults.vsyncEnabled);

        // ── Limit Framerate ───────────────────────────────────────────────────
        var limitFpsToggle = new Toggle { value = s.limitFramerate };
        var limitFpsRow    = MakeToggleRow("Limit Framerate", limitFpsToggle, defaults.limitFramerate);

        // ── Target Framerate ──────────────────────────────────────────────────
        var targetFpsField = new IntegerField { value = s.targetFramerate };
        var targetFpsRow   = MakeIntRow("Target Framerate", targetFpsField, defaults.targetFramerate);

        content.Add(vsyncRow);
        content.Add(limitFpsRow);
        content.Add(targetFpsRow);

        // These only assign the control values. The change callbacks registered below store and
        // save, and they fire only when the value actually differs.
        resets.Add(() => vsyncToggle.value = defaults.vsyncEnabled);
        resets.Add(() => limitFpsToggle.value = defaults.limitFramerate);
        resets.Add(() => targetFpsField.value = defaults.targetFramerate);

        vsyncToggle.RegisterValueChangedCallback(evt => {
            PiperMain.p.settings.vsyncEnabled = evt.newValue;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
            // The callback can call the local function declared further down, because it runs only
            // after the constructor has finished.
            UpdateFpsRowVisibility();
        });

        limitFpsToggle.RegisterValueChangedCallback(evt => {
            PiperMain.p.settings.limitFramerate = evt.newValue;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
            UpdateFpsRowVisibility();
        });

        targetFpsField.RegisterValueChangedCallback(evt => {
            // Keeps the framerate at 1 or more. Entering 0 or -5 stores 1, and the field is
            // corrected without raising this callback a second time.
            int fps = Mathf.Max(1, evt.newValue);
            if (fps != evt.newValue) targetFpsField.SetValueWithoutNotify(fps);
            PiperMain.p.settings.targetFramerate = fps;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
        });

        void UpdateFpsRowVisibility()
        {
            // With VSync on, both framerate rows are hidden. With VSync off and Limit Framerate
            // off, only the target row is hidden. The target row shows only when VSync is off and
            // limiting is on.
            limitFpsRow.style.display  = vsyncToggle.value ? DisplayStyle.None : DisplayStyle.Flex;
            targetFpsRow.style.display = (vsyncToggle.value || !limitFpsToggle.value) ? DisplayStyle.None : DisplayStyle.Flex;
        }

        // Sets the row visibility to match the loaded settings before the user makes any change.
        UpdateFpsRowVisibility();

        // ── Ambient Light ─────────────────────────────────────────────────────
        resets.Add(AddSliderRow(content, "Ambient Light", 0.15f, 0.65f, s.ambientBrightness, defaults.ambientBrightness,
            v => Mathf.RoundToInt(v * 100) + "%",
            v => {
                // The slider keeps this value between 0.15 and 0.65, so the label reads from 15%
                // to 65%. For example, 0.4 shows as "40%".
                PiperMain.p.settings.ambientBrightness = v;
                PiperMain.p.ApplyDisplaySettings();
                PiperMain.p.settings.save();
            }));

        AddResetBar(content, resets);
    }

    /// <summary>
    /// The per-row Reset button assigns the default to the toggle, and the caller's change callback
    /// then stores it. The spacer grows to push the button to the end of the row.
    /// </summary>
    static VisualElement MakeToggleRow(string labelText, Toggle toggle, bool defaultValue)
    {
        var row = new VisualElement();
        row.AddToClassList("settings-row");

        var label = new Label(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        row.Add(toggle);

        var spacer = new VisualElement();
        spacer.style.flexGrow = 1;
        row.Add(spacer);

        var resetBtn = new Button(() => toggle.value = defaultValue) { text = "Reset" };
        resetBtn.AddToClassList("settings-reset-btn");
        row.Add(resetBtn);

        return row;
    }

    /// <summary>
    /// Like MakeToggleRow but without a spacer. Resetting goes through the field's change callback,
    /// so the default also passes the minimum-of-1 clamp.
    /// </summary>
    static VisualElement MakeIntRow(string labelText, IntegerField field, int defaultValue)
    {
        var row = new VisualElement();
        row.AddToClassList("settings-row");

        var label = new Label(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        row.Add(field);

        var resetBtn = new Button(() => field.value = defaultValue) { text = "Reset" };
        resetBtn.AddToClassList("settings-reset-btn");
        row.Add(resetBtn);

        return row;
    }

    // ── Controls tab ──────────────────────────────────────────────────────────

    static void BuildControls(VisualElement content)
    {
        var s        = PiperMain.p.settings;
        var defaults = new Settings();
        var resets   = new List<Action>();

        var crouchToggle = new Toggle { value = s.crouchToggleMode };
        content.Add(MakeToggleRow("Crouch Toggle Mode", crouchToggle, defaults.crouchToggleMode));
        resets.Add(() => crouchToggle.value = defaults.crouchToggleMode);
        crouchToggle.RegisterValueChangedCallback(evt => {
            PiperMain.p.settings.crouchToggleMode = evt.newValue;
            // Passes the whole settings object, so the player receives every control setting, not
            // only the crouch mode.
            PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
            PiperMain.p.settings.save();
        });

        resets.Add(AddSliderRow(content, "Move Speed", 5f, 25f, s.moveSpeed, defaults.moveSpeed,
            v => Mathf.RoundToInt(v).ToString(),
            v => {
                PiperMain.p.settings.moveSpeed = v;
                PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
                PiperMain.p.settings.save();
            }));

        // The label shows one decimal place, so 2.345 shows as "2.3".
        resets.Add(AddSliderRow(content, "Mouse Sensitivity", 0.5f, 5f, s.mouseSensitivity, defaults.mouseSensitivity,
            v => v.ToString("F1"),
            v => {
                PiperMain.p.settings.mouseSensitivity = v;
                PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
                PiperMain.p.settings.save();
            }));

        // Values from 60 to 110 are rounded for display only, so 89.6 shows as "90°" while the
        // unrounded value is what gets stored.
        resets.Add(AddSliderRow(content, "Field of View", 60f, 110f, s.fieldOfView, defaults.fieldOfView,
            v => Mathf.RoundToInt(v) + "°",
            v => {
                PiperMain.p.settings.fieldOfView = v;
                PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings);
                PiperMain.p.settings.save();
            }));

        AddResetBar(content, resets);
    }

    // ── Row builders ──────────────────────────────────────────────────────────

    static Action AddSliderRow(VisualElement content, string labelText,
                                float min, float max, float value, float defaultValue,
                                Func<float, string> format, Action<float> onChange)
    {
        // Unlike the toggle and integer rows, this builder appends the row to content itself and
        // returns a reset action for the caller's reset-all list.
        var row = new VisualElement();
        row.AddToClassList("settings-row");

        var label = new Label(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        var slider = new Slider { lowValue = min, highValue = max, value = value };
        row.Add(slider);

        // Sets the label from the starting value, because the change callback runs only on later
        // changes.
        var valueLbl = new Label(format(value));
        valueLbl.AddToClassList("settings-row-value");
        row.Add(valueLbl);

        // The label is updated before onChange, and this runs for drags, the row's Reset button
        // and reset-all alike.
        slider.RegisterValueChangedCallback(evt => {
            valueLbl.text = format(evt.newValue);
            onChange(evt.newValue);
        });

        var resetBtn = new Button(() => slider.value = defaultValue) { text = "Reset" };
        resetBtn.AddToClassList("settings-reset-btn");
        row.Add(resetBtn);

        content.Add(row);

        // Does the same thing as the row's Reset button, so reset-all and the per-row reset behave
        // identically.
        return () => slider.value = defaultValue;
    }

    static void AddResetBar(VisualElement content, List<Action> resets)
    {
        var bar = new VisualElement();
        bar.AddToClassList("settings-action-bar");

        // Runs the resets in the order they were added. Each control that changes saves through
        // its own callback, so one click can save several times.
        var button = new Button(() => {
            foreach (var r in resets) r();
        }) { text = "Reset to Defaults" };
        button.AddToClassList("settings-reset-all-btn");
        bar.Add(button);
        content.Add(bar);
    }
}
