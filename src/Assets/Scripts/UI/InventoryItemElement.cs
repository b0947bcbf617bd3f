/*
 * Displays one inventory entry as a 16-step gradient background, an item icon, a count label and a
 * title label. Setting quantity compares the new value with the previous one and tags the element
 * "up" or "down". UpdateItem has to be called repeatedly, and it removes that tag once changeTime
 * seconds have passed.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryItemElement : VisualElement
{
    new public class UxmlFactory : UxmlFactory<InventoryItemElement, UxmlTraits> { }

    readonly IconElement icon;
    int oldValue = 0;
    float lastChangedTime = 0;
    const float changeTime = 0.95f;

    public int quantity
    {
        // The count is read back by parsing the first Label the query finds in this element's
        // subtree, not from oldValue.
        get => int.Parse(this.Query<Label>().First().text);
        set => SetValue(value);
    }

    public InventoryItemPrototypeId itemId
    {
        set => icon.SetItem(value);
    }

    public string title
    {
        // title and SetNameVisibility both reach the title label as the second Label the query
        // finds.
        get => this.Query<Label>().AtIndex(1).text;
        set => this.Query<Label>().AtIndex(1).text = value;
    }

    public InventoryItemElement()
    {
        VisualElement gradient = new VisualElement();
        gradient.AddToClassList("inventory-gradient");
        for (int i = 0; i < 16; i++)
        {
            VisualElement step = new VisualElement();
            step.AddToClassList("gradient-step");
            step.AddToClassList($"gradient-step-{i + 1}");
            gradient.Add(step);
        }
        Add(gradient);

        icon = new IconElement { name = "icon" };
        icon.AddToClassList("icon-16");
        Add(icon);

        Label count = new Label { name = "count" };
        count.text = "0";
        Add(count);

        Label title = new Label { name = "title" };
        Add(title);
    }

    private void SetValue(int newValue)
    {
        Label label = this.Query<Label>().First();
        if (newValue > oldValue)
        {
            AddToClassList("up");
            RemoveFromClassList("down");
            lastChangedTime = Time.time;
        }

        if (newValue < oldValue)
        {
            AddToClassList("down");
            RemoveFromClassList("up");
            lastChangedTime = Time.time;
        }
        // An unchanged value alters neither the classes nor the timer, so it does not restart the
        // highlight.
        oldValue = newValue;

        label.text = newValue.ToString();
    }

    public void UpdateItem()
    {
        // A value of -1 means no change is pending. For example, a change at Time.time 10 keeps
        // its class until the first call after 10.95. Because lastChangedTime starts at 0, the
        // first call after 0.95 seconds only sets it to -1.
        if (lastChangedTime > -1 && Time.time > lastChangedTime + changeTime)
        {
            RemoveFromClassList("up");
            RemoveFromClassList("down");
            lastChangedTime = -1;
        }
    }

    public void SetNameVisibility(bool state)
    {
        this.Query<Label>().AtIndex(1).style.display = state ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void SlideIn()
    {
        AddToClassList("offscreen");
        // The class is removed 50 ms later rather than at once, so the element is first styled
        // offscreen and then changes back as a separate step.
        schedule.Execute(() => RemoveFromClassList("offscreen")).StartingIn(50);
    }
}
