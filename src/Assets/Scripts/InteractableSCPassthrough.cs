/*
 * Passes player input to a ScreenController on the same object. Left clicks arrive through
 * Interact, while right click and scroll are polled in Update, and only while the object is
 * highlighted. The highlight callbacks copy the controller's verbs onto the HUD prompts.
 */
using UnityEngine;

// Allows right-click and scroll interaction on objects with a ScreenController.
// The ScreenController's LeftClickVerb is reused as the primary prompt label.
public class InteractableSCPassthrough : MonoBehaviour, IInteractable, IGetHighlighted
{
  protected ScreenController target;
  private   GameHud          gameHud;
  private   FingerInteraction fingerInteraction;
  private   bool             highlighted;

  /// <summary>
  /// The controller and the scene's HUD and FingerInteraction are looked up once. That
  /// FingerInteraction, not whichever mode did the highlighting, is what right-click and scroll
  /// pass on.
  /// </summary>
  private void Awake()
  {
    this.target = this.GetComponent<ScreenController>();
    Debug.Assert(this.target != null, $"InteractableSCPassthrough on {this.gameObject} requires target", this.gameObject);
    this.gameHud           = Object.FindObjectOfType<GameHud>();
    this.fingerInteraction = Object.FindObjectOfType<FingerInteraction>();
  }

  public void HighlightOn()
  {
    this.highlighted = true;
    if (this.gameHud == null || this.target == null) return;
    this.gameHud.ChangeLeftClickPrompt(this.target.LeftClickVerb, this.target.LeftClickEnabled);
    // A disabled right click or scroll shows an empty label rather than its verb.
    this.gameHud.ChangeRightClickPrompt(this.target.RightClickEnabled ? this.target.RightClickVerb : "", true);
    this.gameHud.ChangeScrollWheelPrompt(this.target.ScrollEnabled ? this.target.ScrollVerb : "", true);
  }

  public void HighlightOff()
  {
    this.highlighted = false;
    // Only the scroll prompt is cleared here; the left and right prompts stay as they were set.
    this.gameHud?.ChangeScrollWheelPrompt("", true);
  }

  private void Update()
  {
    if (!this.highlighted || this.target == null) return;

    // Reads Unity's Input directly rather than InputFixed, so these fire on the rendered frame.
    if (this.target.RightClickEnabled && Input.GetKeyDown(KeyCode.Mouse1))
    {
      this.target.BasicInteraction(this.fingerInteraction, SCInputButton.Right);
    }

    // Any nonzero vertical scroll, in either direction, sends one Scroll interaction per frame.
    if (this.target.ScrollEnabled && Input.mouseScrollDelta.y != 0f)
    {
      this.target.BasicInteraction(this.fingerInteraction, SCInputButton.Scroll);
    }
  }

  public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
  {
    text           = this.target != null ? this.target.LeftClickVerb : "";
    actionEnabled  = this.target != null && this.target.LeftClickEnabled;
    errorMessage   = "";
  }

  public void Interact(InteractionMode interactionMode)
  {
    this.target?.BasicInteraction(interactionMode, SCInputButton.Left);
  }

  public bool IsHighlightable(InteractionMode interactionMode)
  {
    // Only finger mode highlights this, so other modes never show its prompts or enable its
    // polling.
    return interactionMode is FingerInteraction;
  }

  public bool IsInteractable(InteractionMode interactionMode)
  {
    // The object counts as interactable if any one of the three inputs is enabled, even when left
    // click is off.
    return this.target != null && (this.target.LeftClickEnabled || this.target.RightClickEnabled || this.target.ScrollEnabled);
  }

  public GameObject GetGameObject()
  {
    return this.gameObject;
  }
}
