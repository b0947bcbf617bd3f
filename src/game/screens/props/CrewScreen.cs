/*
 * Builds a fixed list of crew rows once and lets the mouse wheel move through it. BuildScreen
 * creates the ScrollView and fills it, one row per name. Each row is marked [active] or [stored].
 * BasicInteraction later shifts that same scrollView's offset, so BuildScreen must run before any
 * scroll input arrives. The only row marked active is the one whose name equals
 * CrewMembers.OzzyMandiaz.fullName.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CrewScreen : ScreenController
{
    private ScrollView scrollView;

    // Mouse-wheel scroll distance per click, in UI toolkit pixels.
    private const float ScrollStep = 30f;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("cargo.status");

        scrollEnabled = true;
        scrollVerb = "Scroll";

        var root = doc.rootVisualElement.Q<VisualElement>("content");
        root.AddToClassList("crewlist");

        var heading = new Label { text = "Cargo status" };
        heading.AddToClassList("heading");
        root.Add(heading);

        scrollView = new ScrollView(ScrollViewMode.Vertical);
        // Hide both native scrollbars. Mouse-wheel scrolling still works.
        scrollView.verticalScrollerVisibility = ScrollerVisibility.Hidden;
        scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        scrollView.AddToClassList("crew-scroll");
        root.Add(scrollView);

        // The order of this array is the top-to-bottom order of the rows on screen.
        var crewNames = new string[]
        {
            "Captain Elena Voss",
            CrewMembers.OzzyMandiaz.fullName,
            "Commander Rajesh Nakamura",
            "Lieutenant Sofia Kowalski",
            "Chief Engineer Marcus Chen",
            "Engineer Amara Okonkwo",
            "Dr. Isaac Brenner",
            "Dr. Yuki Tanaka",
            "Lieutenant Zara Hassan",
            "Security Chief James Park",
            "Operations Officer Lucia Fernández",
            "Ensign Dmitri Volkov",
            "Dr. Kenji Sato",
            "Dr. Nadia Petrov",
            "Lieutenant Kyle Anderson",
            "Dr. Linnea Andersen",
            "Warrant Officer Jamal Williams",
            "Ensign Priya Sharma",
            "Dr. Kwame Mensah",
            "Dr. Erik Johansson",
        };

        foreach (var name in crewNames)
        {
            // The match uses full string equality, so any other entry with exactly the same text
            // would also be marked active and styled orange.
            var isActive = name == CrewMembers.OzzyMandiaz.fullName;

            var row = new VisualElement();
            row.AddToClassList("crewbox");

            var nameLabel = new Label { text = name };
            nameLabel.AddToClassList("small");
            row.Add(nameLabel);

            var statusLabel = new Label { text = isActive ? "[active]" : "[stored]" };
            statusLabel.AddToClassList("small");
            statusLabel.AddToClassList(isActive ? "orange" : "blue");
            statusLabel.AddToClassList("right");
            row.Add(statusLabel);

            scrollView.Add(row);
        }
    }

    // Discrete mouse-wheel scrolling: one ScrollStep of scroll per wheel notch.
    public override void BasicInteraction(InteractionMode mode, SCInputButton button)
    {
        if (button == SCInputButton.Scroll)
        {
            var delta = Input.mouseScrollDelta.y;
            // A positive wheel delta lowers the vertical offset, moving the list toward its top.
            // For example, delta 1 at offset 90 gives 90 - 1 * 30 = 60. The horizontal offset is
            // forced to 0 on every scroll.
            scrollView.scrollOffset = new Vector2(
                0f,
                scrollView.scrollOffset.y - delta * ScrollStep);
        }
    }
}
