using System.Diagnostics;
using UnityEngine;

using Unity.Mathematics;
using Debug = UnityEngine.Debug;

/// <summary>
/// An instance of a Placeable - A node with a body to it.
/// </summary>
public class PlaceableNodeBody : PlaceableObject { }
