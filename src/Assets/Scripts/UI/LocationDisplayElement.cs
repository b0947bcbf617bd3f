/*
 * Shows a location and sub-location banner that appears when either text changes and hides itself
 * again later. Each setter removes the toast class and records Time.time. UpdateElement, which
 * must be called repeatedly, restores the class once displaySeconds have passed since the last
 * change.
 */
using UnityEngine.UIElements;
using UnityEngine;

public class LocationDisplayElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<LocationDisplayElement>
    {
    }


    public string location
    {
        get { return this.Q<Label>("location").text; }
        set { 
            this.Q<Label>("location").text = value;
            ToastOut();
        }
    }

    public string subLocation
    {
        get { return this.Q<Label>("sub-location").text; }
        set { 
            this.Q<Label>("sub-location").text = value;
            ToastOut();
        }

    }

    const float displaySeconds = 2;
    /// <summary>
    /// A value of -1 means no hide is pending; ToastIn resets it to -1 so later UpdateElement calls
    /// do nothing.
    /// </summary>
    float lastChangedTime = -1;
    public LocationDisplayElement()
    {
        var indicator = new VisualElement();
        indicator.AddToClassList("location-indicator");
        Add(indicator);

        var clipper = new VisualElement();
        clipper.AddToClassList("location-clip");
        Add(clipper);

        var container = new VisualElement();
        container.AddToClassList("location-content");
        clipper.Add(container);

        var locLabel = new Label() { name = "location" };
        locLabel.AddToClassList("hudtext-large");
        container.Add(locLabel);

        var subLocLabel = new Label() { name = "sub-location" };
        container.Add(subLocLabel);

        // Starts in the toast state until a text is first set.
        AddToClassList("toast");
    }

    void ToastOut()
    {
        RemoveFromClassList("toast");
        lastChangedTime = Time.time;
    }

    void ToastIn()
    {
        AddToClassList("toast");
        lastChangedTime = -1;
    }

    public void UpdateElement()
    {
        // Example: a change at Time.time 10 re-adds the toast class on the first UpdateElement
        // after time 12.
        if(lastChangedTime > -1 && Time.time > lastChangedTime + displaySeconds)
        {
            ToastIn();
        }
    }
}
