/*
 * Builds a scrolling credits view from a static list of entries grouped by category, then
 * auto-scrolls it and lets the user search it. Build creates the scroll view and adds top and
 * bottom spacers sized to the viewport. Between them it writes one header plus its entries for
 * each category in SectionOrder, recording each entry's element and searchable text in
 * searchTargets. Show resets search and scroll position and starts auto-scroll after 100 ms; a 16
 * ms scheduled tick then advances the offset while autoScrollActive is set. Wheel input, a
 * scrollbar press or a user-driven scroller change clears that flag, and searching highlights the
 * first matching entry and scrolls to it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Big centered scrollable credits panel with a small search bar at the bottom.
/// Credits auto-scroll slowly; manual drag/wheel interrupts auto-scroll.
/// </summary>
public class CreditsPanel : MenuViewPanel
{
    /// <summary>
    /// At 40 px/s a 16 ms tick moves the view about 0.64 px.
    /// </summary>
    const float ScrollSpeed = 40f; // pixels per second

    ScrollView scrollView;
    VisualElement topSpacer;
    VisualElement bottomSpacer;
    TextField searchField;
    /// <summary>
    /// Created on the first StartAutoScroll and kept afterwards; later starts only set
    /// autoScrollActive, so the timer is never scheduled twice.
    /// </summary>
    IVisualElementScheduledItem scrollTimer;
    /// <summary>
    /// True only while the panel itself writes scrollOffset, so the scroller's valueChanged handler
    /// can tell those writes apart from user scrolling.
    /// </summary>
    bool suppressScrollEvents;
    /// <summary>
    /// Read on every tick; cleared by wheel input, a scrollbar press, manual scrolling, reaching
    /// the end, a search match or Hide.
    /// </summary>
    bool autoScrollActive;
    /// <summary>
    /// At most one element carries the highlight class at a time; OnSearch and Show clear it before
    /// anything else.
    /// </summary>
    VisualElement highlighted;
    /// <summary>
    /// Taken from Time.unscaledTime, so the scroll speed does not follow Time.timeScale.
    /// </summary>
    float lastTickTime;

    enum CreditCategory { Development, Design, Art, Audio, QA, SpecialThanks, Sponsors }

    abstract class CreditEntry
    {
        public CreditCategory Category;
    }

    class PersonEntry : CreditEntry
    {
        public string Title;
        public string Name;
    }

    class SponsorImageEntry : CreditEntry
    {
        public string SpritePath;
        public string Caption;
    }

    class TextBlockEntry : CreditEntry
    {
        public string Text;
    }

    /// <summary>
    /// Sets the display order and header text; a category left out here is never shown, and a
    /// listed category with no entries gets no header.
    /// </summary>
    static readonly (CreditCategory, string)[] SectionOrder = new[]
    {
        (CreditCategory.Development, "DEVELOPMENT"),
        (CreditCategory.Design, "DESIGN"),
        (CreditCategory.Art, "ART"),
        (CreditCategory.Audio, "AUDIO"),
        (CreditCategory.QA, "QUALITY ASSURANCE"),
        (CreditCategory.SpecialThanks, "SPECIAL THANKS"),
        (CreditCategory.Sponsors, "SPONSORS & SUPPORTERS"),
    };

    /// <summary>
    /// Entries within a section appear in the order they have in this list, because BuildSection
    /// filters without sorting.
    /// </summary>
    static readonly List<CreditEntry> Data = new List<CreditEntry>
    {
        // DEVELOPMENT
        new PersonEntry { Category = CreditCategory.Development, Title = "Developer", Name = "Sam Rivers" },
        new PersonEntry { Category = CreditCategory.Development, Title = "Developer", Name = "Jordan Lake" },

        // ART
        new PersonEntry { Category = CreditCategory.Art, Title = "Character Design", Name = "Casey Vale" },

        // SPECIAL THANKS
        new TextBlockEntry
        {
            Category = CreditCategory.SpecialThanks,
            Text = "We would like to extend our heartfelt thanks to members of GameDevTreff Frankfurt and Bochum. Your feedback have shaped this game in ways we never imagined.",
        },

        // SPONSORS
        new SponsorImageEntry
        {
            Category = CreditCategory.Sponsors,
            SpritePath = "Sprites/sponsor-placeholder",
            Caption = "Galactic Industries",
        },
    };

    /// <summary>
    /// Filled during Build in display order, so a search always finds the topmost match first.
    /// </summary>
    readonly List<(VisualElement element, string searchText)> searchTargets = new List<(VisualElement, string)>();

    public CreditsPanel()
    {
        AddToClassList("menu-view-panel--credits");

        Build();
    }

    void Build()
    {
        // Scrollable credits area
        scrollView = new ScrollView(ScrollViewMode.Vertical);
        scrollView.AddToClassList("credits-scroll");
        scrollView.verticalScrollerVisibility = ScrollerVisibility.AlwaysVisible;
        scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        Add(scrollView);

        // Pause auto-scroll when user drags the scrollbar or scrolls manually
        scrollView.verticalScroller.valueChanged += _ => { if (!suppressScrollEvents) StopAutoScroll(); };
        // Wheel input stops auto-scroll directly, whether or not the resulting offset change is
        // suppressed.
        scrollView.RegisterCallback<WheelEvent>(_ => StopAutoScroll(), TrickleDown.NoTrickleDown);
        // A press on the scrollbar counts as manual input even before its value changes.
        scrollView.verticalScroller.RegisterCallback<PointerDownEvent>(_ => StopAutoScroll(), TrickleDown.NoTrickleDown);

        VisualElement content = scrollView.contentContainer;
        content.AddToClassList("credits-content");

        // Top spacer — lets the first text scroll up off-screen gracefully
        topSpacer = new VisualElement();
        topSpacer.AddToClassList("credits-spacer");
        content.Add(topSpacer);

        // Game title
        var gameTitle = new Label("Piperspace");
        gameTitle.AddToClassList("credits-game-title");
        content.Add(gameTitle);

        // Sections
        foreach (var (cat, label) in SectionOrder)
        {
            BuildSection(content, cat, label);
        }

        // Bottom spacer — lets the last text scroll up off-screen gracefully
        bottomSpacer = new VisualElement();
        bottomSpacer.AddToClassList("credits-spacer");
        content.Add(bottomSpacer);

        // Update spacer heights to match the viewport so the first and last entries
        // pass through the center of the screen rather than stopping at the top/bottom.
        scrollView.RegisterCallback<GeometryChangedEvent>(_ => UpdateSpacerHeights());

        // Search bar at the bottom of the panel
        var searchBar = new VisualElement();
        searchBar.AddToClassList("credits-search-bar");
        Add(searchBar);

        var searchLabel = new Label("SEARCH");
        searchLabel.AddToClassList("credits-search-label");
        searchBar.Add(searchLabel);

        searchField = new TextField { label = "" };
        searchField.AddToClassList("credits-search-field");
        // Every keystroke runs a new search, moving the highlight to the first match for the
        // current text.
        searchField.RegisterValueChangedCallback(e => OnSearch(e.newValue));
        searchBar.Add(searchField);
    }

    void UpdateSpacerHeights()
    {
        // A zero or NaN height fails the h > 0 test, so the spacers keep their stylesheet height
        // until layout gives a real size.
        float h = scrollView.contentViewport.resolvedStyle.height;
        if (h > 0)
        {
            topSpacer.style.height = h;
            bottomSpacer.style.height = h;
        }
    }

    void BuildSection(VisualElement container, CreditCategory cat, string label)
    {
        // Keeps the entries' order from Data; an empty category returns before any header is
        // added.
        List<CreditEntry> entries = Data.Where(e => e.Category == cat).ToList();
        if (entries.Count == 0) return;

        var header = new Label(label);
        header.AddToClassList("credits-category-header");
        container.Add(header);

        foreach (CreditEntry entry in entries)
        {
            // An entry type with no case here is skipped and never added to searchTargets.
            switch (entry)
            {
                case PersonEntry p: BuildPersonEntry(container, p); break;
                case SponsorImageEntry s: BuildSponsorEntry(container, s); break;
                case TextBlockEntry t: BuildTextEntry(container, t); break;
            }
        }
    }

    void BuildPersonEntry(VisualElement container, PersonEntry p)
    {
        var entry = new VisualElement();
        entry.AddToClassList("credits-entry");
        // Title and name are joined with a space, so a query that spans the end of the title and
        // the start of the name can still match.
        searchTargets.Add((entry, p.Title + " " + p.Name));

        var titleLabel = new Label(p.Title);
        titleLabel.AddToClassList("credits-entry-title");
        entry.Add(titleLabel);

        var nameLabel = new Label(p.Name);
        nameLabel.AddToClassList("credits-entry-name");
        entry.Add(nameLabel);

        container.Add(entry);
    }

    void BuildSponsorEntry(VisualElement container, SponsorImageEntry s)
    {
        var entry = new VisualElement();
        entry.AddToClassList("credits-sponsor-entry");
        // A null caption becomes empty text; whitespace queries are rejected before matching, so
        // such an entry is never found.
        searchTargets.Add((entry, s.Caption ?? ""));

        var image = new VisualElement();
        image.AddToClassList("credits-sponsor-logo");
        // When no sprite exists at the path the load yields null and the logo element is added
        // with no background.
        Sprite logoSprite = Resources.Load<Sprite>(s.SpritePath);
        if (logoSprite != null)
            image.style.backgroundImage = new StyleBackground(logoSprite);
        entry.Add(image);

        if (!string.IsNullOrEmpty(s.Caption))
        {
            var caption = new Label(s.Caption);
            caption.AddToClassList("credits-sponsor-caption");
            entry.Add(caption);
        }

        container.Add(entry);
    }

    void BuildTextEntry(VisualElement container, TextBlockEntry t)
    {
        var label = new Label(t.Text);
        label.AddToClassList("credits-text-block");
        // The label itself is the search target, so the highlight class lands on the text block.
        searchTargets.Add((label, t.Text));
        container.Add(label);
    }

    public override void Show()
    {
        base.Show();

        // Clear any stale search/highlight from previous visit
        searchField.SetValueWithoutNotify("");
        highlighted?.RemoveFromClassList("credits-highlight");
        highlighted = null;

        // Reset scroll to top
        suppressScrollEvents = true;
        // The suppression flag keeps this reset from being treated as user scrolling by the
        // valueChanged handler.
        scrollView.scrollOffset = Vector2.zero;
        suppressScrollEvents = false;

        // Start auto-scroll after a brief delay to let layout settle
        this.schedule.Execute(() =>
        {
            UpdateSpacerHeights();
            // Spacer heights are refreshed first so the scroll range covers the full content
            // before ticking begins.
            StartAutoScroll();
        }).StartingIn(100);
    }

    public override void Hide()
    {
        base.Hide();
        // Only the flag is cleared; the repeating timer keeps firing and each tick returns at
        // once.
        StopAutoScroll();
    }

    void StartAutoScroll()
    {
        autoScrollActive = true;
        // Resetting the timestamp keeps the first tick from counting the time spent stopped.
        lastTickTime = Time.unscaledTime;
        if (scrollTimer == null)
            scrollTimer = this.schedule.Execute(AutoScrollTick).Every(16);
    }

    void StopAutoScroll()
    {
        autoScrollActive = false;
    }

    void AutoScrollTick()
    {
        if (!autoScrollActive) return;

        float now = Time.unscaledTime;
        // Example: after a 0.5 s stall dt is capped at 0.1 s, so the view moves 4 px instead of
        // 20.
        float dt = Mathf.Min(now - lastTickTime, 0.1f); // cap to avoid large jumps
        lastTickTime = now;

        float newOffset = scrollView.scrollOffset.y + ScrollSpeed * dt;

        // Ignore the resulting valueChanged so auto-scroll doesn't stop itself
        suppressScrollEvents = true;
        scrollView.scrollOffset = new Vector2(0f, newOffset);
        suppressScrollEvents = false;

        // Stop when we reach the actual scroll limit
        if (scrollView.scrollOffset.y >= scrollView.verticalScroller.highValue - 1f)
            StopAutoScroll();
    }

    void OnSearch(string query)
    {
        // Clear previous highlight
        highlighted?.RemoveFromClassList("credits-highlight");
        highlighted = null;

        if (string.IsNullOrWhiteSpace(query)) return;

        // Both sides are lowercased with the invariant culture, making the substring match
        // case-insensitive.
        string q = query.ToLowerInvariant();
        foreach (var (element, text) in searchTargets)
        {
            if (text.ToLowerInvariant().Contains(q))
            {
                // Because of the break, only the first match in display order is highlighted and
                // scrolled to.
                highlighted = element;
                element.AddToClassList("credits-highlight");
                StopAutoScroll();
                // Scroll to the highlighted element
                this.schedule.Execute(() =>
                {
                    scrollView.ScrollTo(element);
                }).StartingIn(1);
                break;
            }
        }
    }
}
