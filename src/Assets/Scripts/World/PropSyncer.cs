/*
 * Mirrors simulation props near the player as pooled PropBehaviour GameObjects. sync first returns
 * live objects to their pools when their prop is gone, changed, moved or too far away, then spawns
 * objects for allocated props in range that have none yet. liveObjects maps a prop's prototype,
 * position and rotation to its object. The tryGet overloads walk from a handle to that object,
 * then down to its node and connection point bodies, and return null at any missing step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public unsafe class PropSyncer
{
    private readonly World world;

    /// <summary>
    /// One pool per prototype, created the first time sync spawns that prototype.
    /// </summary>
    Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>> objectPools = new Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>>();
    /// <summary>
    /// Keyed by prototype, position and rotation, so a prop that moves or turns gets a new key; its
    /// old object then fails isStillAlive and goes back to the pool.
    /// </summary>
    public Dictionary<LiveKey, PropBehaviour> liveObjects = new Dictionary<LiveKey, PropBehaviour>();

    public PropSyncer(World world)
    {
        this.world = world;
    }

    public PropBehaviour tryGet(PropHandle propHandle)
    {
        Prop* prop = world.tryGet(propHandle);
        if (prop == null)
            return null;

        PropBehaviour liveObject;
        liveObjects.TryGetValue(getLiveKey(prop), out liveObject);
        return liveObject;
    }

    public NodeBody tryGet(NodeHandle nodeHandle)
    {
        Node* node = world.tryGet(nodeHandle);
        if (node == null)
            return null;

        PropBehaviour owner = tryGet(node->owner);
        if (owner == null)
            return null;

        // Relies on the owner's myNodeBodies following the same order as the simulation's
        // indexInOwner.
        return owner.myNodeBodies[node->indexInOwner];
    }

    public ConnectionPointBody tryGet(ConnectionPointHandle connectionPointHandle)
    {
        ConnectionPoint* connectionPoint = world.tryGet(connectionPointHandle);
        if (connectionPoint == null)
            return null;

        NodeBody nodeBody = tryGet(connectionPoint->owner);
        if (nodeBody == null)
            return null;

        return nodeBody.myConnectionPointBodies[connectionPoint->indexInOwner];
    }

    private LiveKey getLiveKey(Prop* prop)
    {
        return new LiveKey()
        {
            id = prop->prototypeId,
            position = prop->position,
            eulerRotation = prop->eulerRotation,
        };
    }

    /// <summary>
    /// A stale handle or any change to prototype, position or rotation counts as dead, and so does
    /// a squared distance over 10000, which is 100 units.
    /// </summary>
    private bool isStillAlive(PropBehaviour liveObject)
    {
        Prop* prop = world.tryGet(liveObject.propHandle);
        if (prop == null)
            return false;
        if (prop->prototypeId != liveObject.PropPrototypeId)
            return false;
        if (prop->position != liveObject.transform.position)
            return false;
        if (Quaternion.Euler((Vector3)prop->eulerRotation) != liveObject.transform.rotation)
            return false;
        if (((Vector3)prop->position - PiperMain.p.game.playerObject.transform.position).sqrMagnitude > 10000f)
            return false;

        return true;
    }

    public void sync(bool isInitialSync)
    {
        // Keys are collected and removed after the loop, because a Dictionary cannot be modified
        // while it is being enumerated.
        List<LiveKey> removeList = null;
        foreach (var pair in liveObjects)
        {
            PropBehaviour liveObject = pair.Value;
            if (!isStillAlive(liveObject))
            {
                liveObject.PrepareForPool();
                objectPools[liveObject.PropPrototypeId].destroy(liveObject);

                if (removeList == null)
                    removeList = new List<LiveKey>();
                removeList.Add(pair.Key);
            }
        }
        if (removeList != null)
        {
            foreach (LiveKey liveKey in removeList)
                liveObjects.Remove(liveKey);
        }

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated)
                continue;

            float sqrDistanceToPlayer = ((Vector3)prop->position - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
            // Spawning needs a squared distance of at most 8100 (90 units), while removal needs
            // more than 10000 (100 units), so a prop between 90 and 100 units keeps its object
            // instead of flickering.
            if (sqrDistanceToPlayer <= 8100f)
            {
                LiveKey liveKey = getLiveKey(prop);
                if (liveObjects.TryGetValue(liveKey, out PropBehaviour liveObject) == false)
                {
                    GameObjectPool<PropBehaviour> objectPool;
                    objectPools.TryGetValue(prop->prototypeId, out objectPool);
                    if (objectPool == null)
                    {
                        objectPool = new GameObjectPool<PropBehaviour>();
                        objectPools.Add(prop->prototypeId, objectPool);
                    }

                    PropBehaviour prefab = PropPrototypes.instance[prop->prototypeId].prefab;
                    liveObject = objectPool.instantiate(prefab);
                    liveObjects[liveKey] = liveObject;
                    liveObject.transform.SetParent(PiperMain.p.game.liveListObject.transform);

                    // Reveal applies only to props that appear during play within 50 units (2500
                    // squared); the initial sync places everything without it.
                    bool doReveal = ((!isInitialSync) && (sqrDistanceToPlayer < 2500f));
                    liveObject.transform.position = (Vector3)prop->position;
                    liveObject.transform.eulerAngles = (Vector3)prop->eulerRotation;
                    liveObject.propHandle = prop->getHandleToSelf();
                    liveObject.resetVisualisation(doReveal);
                }
            }
        }
    }

    public struct LiveKey : IEquatable<LiveKey>
    {
        public PropPrototypeId id;
        public Vec3f position;
        public Vec3f eulerRotation;

        /// <summary>
        /// Equals and GetHashCode use the same three fields, which the dictionary lookups rely on.
        /// </summary>
        public bool Equals(LiveKey other)
        {
            return (
                (id == other.id) &&
                (position.Equals(other.position)) &&
                (eulerRotation.Equals(other.eulerRotation))
            );
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(id, position, eulerRotation);
        }
    }
}
