/*
 * Lets the player recycle whatever they are looking at. Each frame it checks the player's nearest
 * raycast hit within interactDistance and moves the highlight to the object whose collider carries
 * IDisintegrate. On a left click it calls Disintegrate on that object, but only if
 * CanBeDisintegrated allows it. The highlighted object is the only state held here, and ModeUpdate
 * reads it in a fixed order: first the highlight, then the click, then the HUD prompt.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;
using UnityEngine.Serialization;

public class DisintegratorTool : InteractionMode
{
  public override ResearchId requiredResearch => ResearchId.DisintegrationTool;

  public override string GetUIID()
  {
    return "disintegrator-mode";
  }

  public override string GetEnglishName()
  {
    return "Disintegrator mode";
  }

  /// <summary>
  /// The old object gets HighlightOff before the swap, so at most one object shows as highlighted.
  /// Calling with no argument just clears the highlight.
  /// </summary>
  protected void ChangeHighlight(GameObject newHighlight = null)
  {
    if (this._highlighted != null)
    {
      this._highlighted.GetComponent<IGetHighlighted>()?.HighlightOff();
    }

    this._highlighted = newHighlight;
    if (this._highlighted != null)
    {
      this._highlighted.GetComponent<IGetHighlighted>()?.HighlightOn();
    }
  }

  public override void UpdateHighlight()
  {
    var player = PiperMain.p.game.playerObject;
    // Only the first hit is checked. A hit beyond interactDistance clears the highlight just as a
    // miss does.
    if (player.raycastHitsCount > 0 && player.raycastHits[0].distance <= this.interactDistance)
    {
      var hit = player.raycastHits[0];
      var disint = hit.collider.GetComponent<IDisintegrate>();
      if (disint != null)
      {
        // Reselecting the same object is skipped, so HighlightOn is not called again every frame.
        if (this._highlighted == null || this._highlighted != disint.GetGameObject())
        {
          this.ChangeHighlight(disint.GetGameObject());
        }
      }
      else if (this._highlighted != null)
      {
        this.ChangeHighlight();
      }
    }
    else if (this._highlighted != null)
    {
      this.ChangeHighlight();
    }
  }

  public override bool ModeUpdate()
  {
    this.UpdateHighlight();

    // GetKeyDown reads the InputFixed latch. Returning true after disintegrating skips the prompt
    // update for that frame.
    if (InputFixed.GetKeyDown(KeyCode.Mouse0) && this._highlighted && this._highlighted.GetComponent<IDisintegrate>() != null && this._highlighted.GetComponent<IDisintegrate>().CanBeDisintegrated(this))
    {
      DisintegrateHighlighted();
      return true;
    }

    this.UpdateInteractionUI();
    return false;
  }

  protected void UpdateInteractionUI()
  {
    if (this._highlighted != null && this._highlighted.GetComponent<IDisintegrate>() != null)
    {
      var disint = this._highlighted.GetComponent<IDisintegrate>();
      if (disint != null)
      {
        this.gameHud.ChangeLeftClickPrompt("Recycle", disint.CanBeDisintegrated(this));
      }
    }
    else
    {
      this.gameHud.ChangeLeftClickPrompt("");
    }
  }

  protected void DisintegrateHighlighted()
  {
    this._highlighted.GetComponent<IDisintegrate>().Disintegrate(this);
    // The highlight is dropped right after disintegrating, so the next UpdateHighlight picks the
    // target again from the raycast.
    this.ChangeHighlight();
  }
}
