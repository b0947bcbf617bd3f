using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The base class for an object which can be placed in the world.
/// `PlaceableNodeBody` and `PlaceablePipeMidpoint` are two subclasses.
/// </summary>
public class PlaceableObject : MonoBehaviour {

    /// <summary>
    /// What the object was placed on
    /// </summary>
    public PlacementTargetProvider.PlacementTypes placedOn;
        
    /// <summary>
    /// The name of the type of object (like "pipe")
    /// </summary>
    public string placeableName = "default object";

    /// <summary>
    /// Collisions with other objects in placement
    /// </summary>
    List<PlaceableObject> currentlyCollidingWith;
    
    /// <summary>
    /// Set to true if the object is already placed (at game start or otherwise).
    /// </summary>
    public bool isPlaced = false;

}
