/*
 * Builds a prompt row from an icon with an optional "(Hold)" tag and a text column holding an
 * action line and an error line. setAction drives what is shown: it writes both labels and shows
 * or hides the hold tag, the error line and the whole element depending on whether its inputs are
 * set or empty.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InteractionPromptElement : VisualElement
{
    new public class UxmlFactory : UxmlFactory<InteractionPromptElement, UxmlTraits> { }

    Label actionLabel;
    Label holdLabel;
    Label errorLabel;
    Sprite _icon;

    public Sprite icon
    {
        get => _icon;
        set
        {
            _icon = value;
            // The child named "icon" is looked up on each set rather than kept in a field.
            this.Q<VisualElement>("icon").style.backgroundImage = new StyleBackground(value);
        }
    }

    public void setAction(string text, bool enabled, string errorMessage = "", bool isHoldInteraction = false)
    {
        actionLabel.text = text;
        errorLabel.text = errorMessage;
        holdLabel.style.display = isHoldInteraction ? DisplayStyle.Flex : DisplayStyle.None;
        // An empty errorMessage hides only the error line, while an empty text hides the whole
        // prompt whatever the other arguments are.
        errorLabel.style.display = errorMessage != "" ? DisplayStyle.Flex : DisplayStyle.None;
        style.display = text != "" ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public InteractionPromptElement()
    {
        VisualElement iconContainer = new VisualElement();
        iconContainer.AddToClassList("prompt-icon-container");
        Add(iconContainer);

        holdLabel = new Label { name = "hold", text = "(Hold)" };
        holdLabel.AddToClassList("prompthold");
        iconContainer.Add(holdLabel);

        VisualElement icon = new VisualElement { name = "icon" };
        icon.AddToClassList("icon-32");
        icon.AddToClassList("prompt");
        iconContainer.Add(icon);

        VisualElement textContainer = new VisualElement();
        textContainer.AddToClassList("prompt-text-container");
        Add(textContainer);

        actionLabel = new Label { name = "action" };
        actionLabel.AddToClassList("prompttext");
        textContainer.Add(actionLabel);

        errorLabel = new Label { name = "error" };
        errorLabel.AddToClassList("prompterrortext");
        errorLabel.AddToClassList("button-prompt-disabled");
        textContainer.Add(errorLabel);

        // This is called last because it writes to the labels created above; with empty text it
        // leaves the prompt hidden until a caller supplies an action.
        setAction("", true, "", false);
    }
}
