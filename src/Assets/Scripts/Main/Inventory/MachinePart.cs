using UnityEngine;

/// <summary>
/// A piece of a machine (slot, socket, removable part) that draws part of its prop's state.
/// </summary>
public abstract class MachinePart : MonoBehaviour
{
    /// <summary>
    /// The prop's GameObject, set by <see cref="PropBehaviour.parts"/>
    /// </summary>
    [HideInInspector] public GameObject owner;

    /// <summary>
    /// Called when the prop is (re)bound to its world prop
    /// </summary>
    public virtual void resetVisualization()
    {
    }

    /// <summary>
    /// Called each time the prop refreshes its visuals
    /// </summary>
    public virtual void updateVisualization()
    {
    }

    /// <summary>
    /// Called before the prop's GameObject goes back to the pool
    /// </summary>
    public virtual void PrepareForPool()
    {
    }
}
