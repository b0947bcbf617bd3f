using UnityEngine;

/// <summary>
/// An upgrade socket on a multi-output fluid source (SourceMultiBehaviour.upgrade0/upgrade1).
/// </summary>
public class ItemSocket : MonoBehaviour
{
}
