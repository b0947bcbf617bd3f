/*
 * Gathers Unity key, mouse button and scroll input across calls and publishes it once per tick.
 * accumulateUpdate latches key presses, records held state and sums scroll. update snapshots held
 * state for GetKeyUp, clears the press latches, and moves the summed scroll into mouseScrollDelta.
 * All readers share these static arrays, indexed by KeyCode value.
 */
using System;
using System.Linq;
using UnityEngine;

public static class InputFixed
{
  private static readonly bool[] validKeyCodes;

  private static          bool[] downLatch;
  private static          bool[] currentHeld;
  private static readonly bool[] wasHeldAtTickStart;
  private static readonly int    maxValue;

  private static Vector2 _accumulatedScrollDelta;
  private static Vector2 _scrollDelta;

  public static Vector2 mouseScrollDelta => _scrollDelta;

  static InputFixed()
  {
    // KeyCode values are sparse, and some names share a value. The set removes duplicates, the
    // arrays are sized to the largest value, and validKeyCodes marks the indices that are real
    // keys.
    var allKeyCodes = Enum.GetValues(typeof(KeyCode)).Cast<int>().ToHashSet();
    maxValue       = allKeyCodes.Max();
    validKeyCodes  = new bool[maxValue + 1];
    downLatch      = new bool[maxValue + 1];
    currentHeld    = new bool[maxValue + 1];
    wasHeldAtTickStart = new bool[maxValue + 1];

    for (var i = 0; i <= maxValue; i++)
    {
      validKeyCodes[i] = allKeyCodes.Contains(i);
    }
  }

  public static void accumulateUpdate()
  {
    for (var i = 0; i <= maxValue; i++)
    {
      if (!validKeyCodes[i]) continue;
      var key = (KeyCode) i;

      if (UnityEngine.Input.GetKeyDown(key))
      {
        // A press stays latched until update runs, even if the key is released before then.
        downLatch[i] = true;
      }

      currentHeld[i] = UnityEngine.Input.GetKey(key);
    }

    _accumulatedScrollDelta += UnityEngine.Input.mouseScrollDelta;
  }

  public static void update()
  {
    for (var i = 0; i <= maxValue; i++)
    {
      // GetKeyUp compares this snapshot with held state gathered later, so a key held here and
      // released before the next accumulateUpdate reports up.
      wasHeldAtTickStart[i] = currentHeld[i];
      downLatch[i]          = false;
    }

    _scrollDelta = _accumulatedScrollDelta;
    _accumulatedScrollDelta = Vector2.zero;
  }

  public static bool GetKeyDown(KeyCode key) => downLatch[(int) key];
  public static bool GetKey(KeyCode     key) => currentHeld[(int) key];
  public static bool GetKeyUp(KeyCode   key) => wasHeldAtTickStart[(int) key] && !currentHeld[(int) key];

  public static bool GetMouseButtonDown(int button)
  {
    // Mouse0 through Mouse6 are consecutive KeyCodes, so the button number is added as an offset.
    SUtil.ReleaseAssert(button <= 6);
    return GetKeyDown(KeyCode.Mouse0 + button);
  }

  public static bool GetMouseButton(int button)
  {
    SUtil.ReleaseAssert(button <= 6);
    return GetKey(KeyCode.Mouse0 + button);
  }

  public static bool GetMouseButtonUp(int button)
  {
    SUtil.ReleaseAssert(button <= 6);
    return GetKeyUp(KeyCode.Mouse0 + button);
  }
}
