/*
 * Binds the multi-part collectable behaviour to the DeckLathe prop prototype.
 */
using UnityEngine;

public class DeckLatheBehaviour : MultiPartCollectable
{
    public DeckLatheBehaviour() : base(PropPrototypeId.DeckLathe)
    {
        
    }
}
