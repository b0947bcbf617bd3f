/*
 * Builds a two-column personnel file screen for one fixed crew member. The left column lists
 * identity and personal fields as striped key/value rows. The right column stacks five tab panels,
 * and only one of them is displayed at a time. BuildScreen sets up the base screen, builds both
 * columns, then shows the first tab. Each left click moves to the next tab, wrapping from the last
 * back to the first. Empty or missing data is skipped rather than drawn as blank rows or headers.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using UnityEngine.SceneManagement;
using Steamworks;

public class WelcomeScreen : ScreenController
{
    /// <summary>
    /// Order must match the tabPanels slots filled in BuildRightPanel, and the length sets both the
    /// tab count and the wrap point in BasicInteraction.
    /// </summary>
    private static readonly string[] TabNames = { "Mission", "Service Record", "Personal", "Medical", "Commendations" };
    /// <summary>
    /// Ink and paper are the two ends of the mugshot gradient: black pixels become this
    /// yellow-green and white pixels become the near-black green below, so tones come out inverted.
    /// </summary>
    private static readonly Color MugshotInk = new Color(0.678f, 1f, 0f);
    private static readonly Color MugshotPaper = new Color(0x01 / 255f, 0x0A / 255f, 0x01 / 255f);

    private VisualElement[] tabPanels;
    private Label tabNameLabel;
    private Label tabNavLabel;
    /// <summary>
    /// Index into both TabNames and tabPanels, kept in 0..4 by the modulo in BasicInteraction.
    /// </summary>
    private int currentTab = 0;

    protected override void BuildScreen(string screenName = "")
    {
        // Always loads the "personnel.file" screen, whatever screenName was passed.
        base.BuildScreen("personnel.file");
        leftClickEnabled = true;
        UpdateTabVerb();

        // Q returns null if the document has no element named "content", and the next line would
        // then throw.
        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("personnel-file");

        BuildLeftPanel(content);
        BuildRightPanel(content);
        // Must run after both columns are built, because ShowTab reads tabPanels and both nav
        // labels.
        ShowTab(0);
    }

    // ── LEFT PANEL ────────────────────────────────────────────────────────────

    private void BuildLeftPanel(VisualElement content)
    {
        VisualElement left = new VisualElement();
        left.AddToClassList("personnel-left");
        content.Add(left);
        // Resetting the counter makes each build start its striping on a non-alt row.
        _fieldIndex = 0;

        CrewMemberData m = CrewMembers.OzzyMandiaz;

        AddSectionHeader(left, "Identity");
        AddField(left, "Name",      m.fullName);
        AddField(left, "Rank",      m.rank);
        AddField(left, "Role",      m.role);
        AddField(left, "Svc. No.",  m.serviceNumber);
        AddField(left, "Clearance", m.securityClearance);

        AddSectionHeader(left, "Personal");
        AddField(left, "D.O.B.",      m.dateOfBirth);
        AddField(left, "Home",        m.homeColony);
        AddField(left, "Blood type",  m.bloodType);
        // The unit suffix makes this value never empty, so the Height and Weight rows always
        // appear, even for a zero value.
        AddField(left, "Height",      m.heightCm + " cm");
        AddField(left, "Weight",      m.weightKg + " kg");
        AddField(left, "Em. contact", m.emergencyContact);
    }

    // ── RIGHT PANEL + TABS ────────────────────────────────────────────────────

    private void BuildRightPanel(VisualElement content)
    {
        VisualElement right = new VisualElement();
        right.AddToClassList("personnel-right");
        content.Add(right);

        VisualElement tabNav = new VisualElement();
        tabNav.AddToClassList("personnel-tab-nav");
        right.Add(tabNav);

        tabNameLabel = new Label();
        tabNameLabel.AddToClassList("personnel-tab-name");
        tabNav.Add(tabNameLabel);

        tabNavLabel = new Label();
        tabNavLabel.AddToClassList("personnel-tab-counter");
        tabNav.Add(tabNavLabel);

        tabPanels = new VisualElement[TabNames.Length];
        // Each slot index here must line up with the same position in TabNames.
        tabPanels[0] = BuildReasonsPanel();
        tabPanels[1] = BuildServiceRecordPanel();
        tabPanels[2] = BuildPersonalPanel();
        tabPanels[3] = BuildMedicalPanel();
        tabPanels[4] = BuildCommendationsPanel();

        // Every panel stays in the tree; ShowTab hides all but the current one with display style.
        foreach (VisualElement t in tabPanels) right.Add(t);
    }

    private VisualElement BuildReasonsPanel()
    {
        VisualElement panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");
        ScrollView scroll = MakeTabScroll();
        panel.Add(scroll);

        AddTabSectionLabel(scroll, "Mission status");
        AddTabEntry(scroll, "Awoken:      " + CrewMembers.OzzyMandiaz.awokenDate);
        AddTabEntry(scroll, "In storage:  " + CrewMembers.OzzyMandiaz.timeInHibernation);

        // The property pattern matches only a non-null array with at least one element, so null
        // and empty both skip the header.
        if (CrewMembers.OzzyMandiaz.reasonsForAwakening is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Reasons for awakening");
            foreach (var reason in CrewMembers.OzzyMandiaz.reasonsForAwakening)
                AddTabEntry(scroll, "• " + reason, StatReadoutState.Warning);
        }

        return panel;
    }

    private static Sprite LoadRecoloredMugshot(string name)
    {
        // Returns null without touching Resources when no name is given.
        if (string.IsNullOrEmpty(name)) return null;

        // The path is relative to a Resources folder, and Load returns null if no texture is
        // there.
        Texture2D original = Resources.Load<Texture2D>("Mugshots/" + name);
        if (original == null)
        {
            Debug.LogWarning("[WelcomeScreen] Mugshot not found at Resources/Mugshots/" + name);
            return null;
        }

        Color[] pixels;
        // GetPixels throws on a texture that is not CPU-readable, and the fallback then shows the
        // original colours.
        try { pixels = original.GetPixels(); }
        catch
        {
            Debug.LogWarning("[WelcomeScreen] Mugshot '" + name + "' is not Read/Write enabled — showing unrecolored");
            return Sprite.Create(original, new Rect(0, 0, original.width, original.height), new Vector2(0.5f, 0.5f));
        }

        // Example: a black pixel (grayscale 0) becomes ink (0.678, 1, 0), a white one (1) becomes
        // paper, and a mid-grey (0.5) lands halfway. Source alpha is dropped because both
        // endpoints are opaque.
        for (int i = 0; i < pixels.Length; i++)
        {
            // Use the original grayscale as the gradient position.
            float luminance = pixels[i].grayscale;
            pixels[i] = Color.Lerp(MugshotInk, MugshotPaper, luminance);
        }

        // A separate texture holds the result, so the loaded asset itself is never modified.
        Texture2D recolored = new Texture2D(original.width, original.height, TextureFormat.RGBA32, false);
        recolored.SetPixels(pixels);
        // Apply uploads the edited pixels; without it the sprite would show the texture's initial
        // contents.
        recolored.Apply();
        return Sprite.Create(recolored, new Rect(0, 0, recolored.width, recolored.height), new Vector2(0.5f, 0.5f));
    }

    private VisualElement BuildServiceRecordPanel()
    {
        VisualElement panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");
        ScrollView scroll = MakeTabScroll();
        panel.Add(scroll);
        // No null check here, so serviceRecordEntries must be non-null; this tab also gets no
        // section label.
        foreach (string entry in CrewMembers.OzzyMandiaz.serviceRecordEntries)
            AddTabEntry(scroll, entry);
        return panel;
    }

    private VisualElement BuildPersonalPanel()
    {
        VisualElement panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");
        ScrollView scroll = MakeTabScroll();
        panel.Add(scroll);

        if (CrewMembers.OzzyMandiaz.hobbies is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Interests");
            foreach (var hobby in CrewMembers.OzzyMandiaz.hobbies)
                AddTabEntry(scroll, "• " + hobby);
        }

        // Notes appear as one entry under their own label, and only when non-empty.
        if (!string.IsNullOrEmpty(CrewMembers.OzzyMandiaz.personalNotes))
        {
            AddTabSectionLabel(scroll, "Notes");
            AddTabEntry(scroll, CrewMembers.OzzyMandiaz.personalNotes);
        }

        return panel;
    }

    private VisualElement BuildMedicalPanel()
    {
        VisualElement panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");
        ScrollView scroll = MakeTabScroll();
        panel.Add(scroll);

        if (CrewMembers.OzzyMandiaz.medicalNotes is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Medical");
            foreach (var note in CrewMembers.OzzyMandiaz.medicalNotes)
                AddTabEntry(scroll, note);
        }

        if (!string.IsNullOrEmpty(CrewMembers.OzzyMandiaz.psychProfile))
        {
            AddTabSectionLabel(scroll, "Psychological");
            AddTabEntry(scroll, CrewMembers.OzzyMandiaz.psychProfile);
        }

        return panel;
    }

    private VisualElement BuildCommendationsPanel()
    {
        VisualElement panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");
        ScrollView scroll = MakeTabScroll();
        panel.Add(scroll);

        if (CrewMembers.OzzyMandiaz.commendations is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Commendations");
            foreach (var c in CrewMembers.OzzyMandiaz.commendations)
                AddTabEntry(scroll, "• " + c);
        }

        return panel;
    }

    // ── TAB ENGINE ────────────────────────────────────────────────────────────

    private void ShowTab(int index)
    {
        currentTab = index;
        // DisplayStyle.None also removes hidden panels from layout, so the visible one takes the
        // full space.
        for (int i = 0; i < tabPanels.Length; i++)
            tabPanels[i].style.display = i == currentTab ? DisplayStyle.Flex : DisplayStyle.None;
        tabNameLabel.text = TabNames[currentTab].ToUpper();
        // The counter is 1-based; for example, currentTab 2 shows "3 / 5".
        tabNavLabel.text  = $"{currentTab + 1} / {TabNames.Length}";
        UpdateTabVerb();
    }

    private void UpdateTabVerb()
    {
        // The verb is the same for every tab; it is set again on each tab change.
        leftClickVerb = "Change View";
    }

    public override void BasicInteraction(InteractionMode mode, SCInputButton button)
    {
        // Only the left button acts. From the last tab, (4 + 1) % 5 wraps back to 0.
        if (button == SCInputButton.Left)
            ShowTab((currentTab + 1) % TabNames.Length);
    }

    // ── PRIVATE HELPERS ───────────────────────────────────────────────────────

    private static ScrollView MakeTabScroll()
    {
        var scroll = new ScrollView(ScrollViewMode.Vertical);
        scroll.AddToClassList("personnel-tab-scroll");
        // Both scrollbars are hidden for every tab scroll view.
        scroll.verticalScrollerVisibility = ScrollerVisibility.Hidden;
        scroll.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        return scroll;
    }

    private static void AddSectionHeader(VisualElement parent, string text)
    {
        var label = new Label { text = text.ToUpper() };
        label.AddToClassList("personnel-section-header");
        parent.Add(label);
    }

    // Tracks field index to alternate bg colours — pure code, no CSS nth-child
    private int _fieldIndex = 0;

    private void AddField(VisualElement parent, string key, string value)
    {
        // An empty or null value adds no row and does not advance the counter, so stripes
        // alternate among visible rows only.
        if (string.IsNullOrEmpty(value)) return;
        var row = new VisualElement();
        row.AddToClassList("personnel-field");
        // Odd-numbered visible rows (2nd, 4th, and so on) get the alt class on top of the base
        // class.
        if (_fieldIndex % 2 == 1) row.AddToClassList("personnel-field-alt");
        _fieldIndex++;
        var k = new Label { text = key };
        k.AddToClassList("personnel-key");
        var v = new Label { text = value };
        v.AddToClassList("personnel-value");
        row.Add(k);
        row.Add(v);
        parent.Add(row);
    }

    private static void AddBullet(VisualElement parent, string text)
    {
        // The bullet is indented by two spaces, unlike the "• " prefixes the tab panels add
        // themselves.
        var label = new Label { text = "  • " + text };
        label.AddToClassList("personnel-bullet");
        parent.Add(label);
    }

    private static void AddTabSectionLabel(VisualElement parent, string text)
    {
        var label = new Label { text = text.ToUpper() };
        label.AddToClassList("personnel-tab-section");
        parent.Add(label);
    }

    private static void AddTabEntry(VisualElement parent, string text, StatReadoutState state = StatReadoutState.Normal)
    {
        var label = new Label { text = text };
        label.AddToClassList("personnel-tab-entry");
        // Warning and Danger each add a status class, while Normal and any other state add none.
        var stateClass = state switch
        {
            StatReadoutState.Warning => "status-warning",
            StatReadoutState.Danger  => "status-danger",
            _                        => null
        };
        if (stateClass != null) label.AddToClassList(stateClass);
        parent.Add(label);
    }
}
