/*
 * Lets a child object act as its parent crate for moving and stacking by forwarding IAmMovable to
 * that crate.
 */
using UnityEngine;

public class StackableCratePassthrough : MonoBehaviour, IAmMovable
{
    private StackableCrateBehaviour _parent;

    private void Awake()
    {
        // Searches this object and its ancestors; the forwarding members work only if a crate was
        // found here.
        _parent = GetComponentInParent<StackableCrateBehaviour>();
    }

    PropHandle IAmMovable.GetHandle() => _parent.propHandle;
    GameObject IAmMovable.GetGameObject() => _parent.gameObject;

    bool IAmMovable.isStackable => true;
}
