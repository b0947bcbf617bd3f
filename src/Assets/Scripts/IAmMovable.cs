/*
 * Contracts for objects the move tool can pick up, and for stack zones that add a stack handle and
 * a grab index.
 */
using UnityEngine;

public interface IAmMovable
{
    PropHandle GetHandle();
    GameObject GetGameObject();

    public bool isStackable { get => false; }

    public bool isSuperAccessable() => false;
    public bool CanBeDeletedViaMove() => true;
}

public interface IAmStackGrabZone : IAmMovable
{
    PropHandle GetStackHandle();
    public int GetGrabIndex() => 1;
}
