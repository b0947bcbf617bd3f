/*
 * Grab area of a prop that reports the parent PropBehaviour's handle as the thing to move and
 * forwards tooltip creation and updates to that same PropBehaviour. Highlighting opens and closes
 * it by setting the Animator's "open" bool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SuperGrabZone : MonoBehaviour, IAmMovable, IGetHighlighted, TooltipProvider {
    public void HighlightOn() {
        GetComponent<Animator>().SetBool("open", true);
    }

    public void HighlightOff() {
        GetComponent<Animator>().SetBool("open", false);
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public PropHandle GetHandle() {
        // The handle comes from the nearest PropBehaviour on this object or its parents.
        return GetComponentInParent<PropBehaviour>().propHandle;
    }

    public bool isSuperAccessable() {
        return true;
    }
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        return GetComponentInParent<PropBehaviour>().createTooltips(requestedTags);
    }
    public void updateTooltips(TooltipRequestTags requestedTags) {
        GetComponentInParent<PropBehaviour>().updateTooltips(requestedTags);
    }
}
