/*
 * Holds a list of interaction modes, shows a toolbar icon for each mode marked visible, and keeps
 * exactly one mode active, driving it from doUpdate each frame. setupUi builds the toolbar and
 * runs every mode's SetupMode. doUpdate first activates mode 0, then hides locked icons, handles
 * number keys and V, and calls the active mode's ModeUpdate. Mode changes go through SkipToMode,
 * which deactivates the old mode before activating the new one and tracks it in currentModeIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using VisualElements;

public class InteractionModeSelector : MonoBehaviour
{
  public List<InteractionMode> allModes;

  public UnityEngine.UIElements.UIDocument uiRoot;

  private ToolbarElement toolbar;


  public bool            interactionActive = true;
  /// <summary>
  /// -1 means no mode has been activated yet; CurrentMode then returns null, and SkipToMode skips
  /// its unlock check so the first activation goes through.
  /// </summary>
  private  int           currentModeIndex = -1;
  public   InteractionMode CurrentMode => currentModeIndex != -1 ? this.allModes[currentModeIndex] : null;

  /// <summary>
  /// When set, doUpdate skips the unlock fallback and icon hiding, though number keys still require
  /// IsUnlocked.
  /// </summary>
  public bool DEBUG_UNLOCK;

  public void setupUi()
  {
    Debug.Assert(this.uiRoot != null, "InteractionModeSelector on " + this.gameObject.name + " needs a uiRoot");
    Debug.Log("Setup UI");

    var modeParent = this.uiRoot.rootVisualElement.Q<UnityEngine.UIElements.VisualElement>("bottom-center");

    // Removing the previous toolbar lets setupUi be called again without stacking duplicate
    // toolbars.
    if (this.toolbar != null)
    {
      modeParent.Remove(this.toolbar);
    }

    this.toolbar = new ToolbarElement
    {
      name = "mode-toolbar",
    };

    var modeNumber = 0;
    foreach (var mode in this.allModes)
    {
      // Counted before the visibility check, so a label shows the mode's position in allModes
      // (first mode is "1"), matching its number key even when earlier modes are hidden.
      modeNumber++;
      // Every mode gets SetupMode, whether or not it appears on the toolbar.
      mode.SetupMode(this.uiRoot.rootVisualElement);
      if (mode.visibleOnToolbar)
      {
        var modeIcon = new UnityEngine.UIElements.VisualElement
        {
          name = "icon-" + mode.uiID
        };

        modeIcon.AddToClassList("square-icon");

        modeIcon.style.backgroundImage = new StyleBackground(mode.toolbarSprite);

        modeIcon.Add(new UnityEngine.UIElements.Label
        {
          text = modeNumber.ToString()
        });

        this.toolbar.AddSelectableElementToArray(modeIcon);
      }
    }

    modeParent.Add(this.toolbar);
  }

  public void doUpdate()
  {
    var world = PiperMain.p.game.world;

    // If the currentModeIndex is -1, skip to the first mode
    if (currentModeIndex == -1)
    {
      // The first update activates mode 0 regardless of interactionActive or unlock state.
      SkipToMode(0);
      return;
    }

    if (!interactionActive)
    {
      return;
    }

    // If the current mode is not unlocked, skip to the first mode
    if (!DEBUG_UNLOCK)
    {
      if (!allModes[currentModeIndex].IsUnlocked())
      {
        SkipToMode(0);
        return;
      }

      // Mark all modes as unlocked or locked
      for (var index = 0; index < this.allModes.Count; index++)
      {
        var mode    = this.allModes[index];

        if (mode.visibleOnToolbar)
        {
          var element = this.uiRoot.rootVisualElement.Q<UnityEngine.UIElements.VisualElement>("icon-" + mode.uiID);
          element.style.display = mode.IsUnlocked()
            ? UnityEngine.UIElements.DisplayStyle.Flex
            : UnityEngine.UIElements.DisplayStyle.None;
        }
      }
    }

    // Index i pairs with mode i: Alpha1 selects mode 0, Alpha9 mode 8, Alpha0 mode 9.
    var numberKeys = new[]
    {
      KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7,
      KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0
    };

    // Iterate over the numberKeys, skipping to the corresponding mode if the key is pressed
    for (var i = 0; i < Mathf.Min(allModes.Count, numberKeys.Length); i++)
    {
      if (InputFixed.GetKeyDown(numberKeys[i]) && allModes.Count >= i && currentModeIndex != i &&
          allModes[i].IsUnlocked() && allModes[i].visibleOnToolbar)
      {
        SkipToMode(i);
        return;
      }
    }

    if (InputFixed.GetKeyDown(KeyCode.V))
    {
      for (var i = 0; i < allModes.Count; i++)
      {
        // V toggles: if the first PipeVisionInteractionMode is current it returns to mode 0,
        // otherwise it switches to that mode.
        if (allModes[i] is PipeVisionInteractionMode)
        {
          if (currentModeIndex == i)
          {
            SkipToMode(0);
          }
          else
          {
            SkipToMode(i);
          }

          break;
        }
      }
    }

    // In case any prior mode sets this differently
    PiperMain.p.game.hud.SetCrosshairStyle(CrosshairStyle.Default);

    // Runs after the crosshair reset so the active mode can set its own style each frame.
    if (allModes[currentModeIndex] != null)
      allModes[currentModeIndex].ModeUpdate();
  }

  public void SkipToMode(int modeIndex)
  {
    var requestedMode = allModes[modeIndex];

    // Once a mode is active, a request for a locked mode is ignored and the current mode stays.
    if (this.currentModeIndex != -1 && !requestedMode.IsUnlocked())
    {
      return;
    }

    // Requesting the current index deactivates and reactivates it.
    if (currentModeIndex != -1) allModes[currentModeIndex].DeactivateMode();

    requestedMode.ActivateMode();

    if (requestedMode.visibleOnToolbar)
    {
      this.toolbar.SelectByIndex(modeIndex);
    }

    currentModeIndex = modeIndex % allModes.Count;
  }

  /// <summary>
  /// Matches by reference; if the mode isn't in allModes nothing changes.
  /// </summary>
  public void SkipToMode(InteractionMode mode)
  {
    for (var i = 0; i < allModes.Count; i++)
    {
      if (allModes[i] == mode)
      {
        this.SkipToMode(i);
        return;
      }
    }
  }

  public void ResetMode()
  {
    // Before the first activation there is nothing to restart.
    if (currentModeIndex == -1) return;

    var current = allModes[currentModeIndex];
    current.DeactivateMode();
    current.ActivateMode();

    if (current.visibleOnToolbar)
    {
      this.toolbar.SelectByIndex(currentModeIndex);
    }
  }
}
