/*
 * Binds the SourceMultiOperations prototype to the shared MultiSourceBehaviour logic.
 */
using UnityEngine;

public class SourceMultiOperationsBehavior : MultiSourceBehaviour
{
    public SourceMultiOperationsBehavior()
        : base(PropPrototypeId.SourceMultiOperations)
    {
    }
}
