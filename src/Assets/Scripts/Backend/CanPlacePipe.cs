/*
 * Decides whether a pipe segment may run from a connection point to either a free world position
 * or another connection point, and returns a CanPlacePipeResult with a flag, a message and whether
 * an alternate path is allowed. Both Check overloads run in the same order: CheckCommon for player
 * reach and length bounds, then an angle test for each intermediate end, then a sphere cast along
 * the segment via castPath. During the cast, hits on pipes, spheres or connector colliders tied to
 * an endpoint's node are skipped, and any other hit blocks the placement. Failures from the angle
 * test and the cast set allowAltPath, while range and length failures leave it false.
 */
using UnityEngine;

public static class CanPlacePipe
{
    /// <summary>
    /// Largest angle in degrees allowed between the pipe already entering an intermediate node and
    /// the new segment leaving it; a straight continuation measures 0, a right-angle turn 90 and a
    /// hairpin 180, so only turns folding back past 120 are rejected.
    /// </summary>
    const float angleLimit = 120f;

    /// <summary>
    /// Compares squared lengths throughout to avoid square roots; range is tested before length, so
    /// an out-of-reach point reports that message even if the segment is also too short.
    /// </summary>
    private static CanPlacePipeResult CheckCommon(Vector3 from, Vector3 to,
        Vector3 playerPos, float interactDistance, float maxLength, float minLength)
    {
        // Only the target point must be within reach of the player; the start point is not tested
        // here. The bound is exclusive, so with interactDistance 5 a target exactly 5 away fails.
        if (Vector3.SqrMagnitude(playerPos - to) >= interactDistance*interactDistance)
        {
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Point out of range" };                
        }
        
        var sqrMagnitude = Vector3.SqrMagnitude(from - to);
        if (sqrMagnitude < minLength*minLength)
        {
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe segment too short" };
        }

        // The lower bound is inclusive and the upper exclusive: a length equal to minLength
        // passes, one equal to maxLength fails.
        if (sqrMagnitude >= maxLength*maxLength)
        {
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe segment too long" };                
        }

        return new CanPlacePipeResult { canPlace = true };
    }

    /// <summary>
    /// Placement toward a free point; because there is no target connection point, the cast-hit
    /// exemptions below consider only from.
    /// </summary>
    public static unsafe CanPlacePipeResult Check(ConnectionPoint* from, Vector3 to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        var world = PiperMain.p.game.world;
        // For example, a pipe radius of 0.1 gives a minimum length of 0.201, just over the pipe's
        // diameter.
        float minLength = Constants.pipeTypeRadii[from->pipeType] * 2.01f;//physics overlap gets funky around radii
        var result = CheckCommon(from->getPosition(world), to,playerPos, interactDistance, maxLength, minLength);
        if (!result.canPlace)
        {
            return result;
        }
        
        // Runs only when from is an intermediate point whose opposite side already carries a pipe;
        // a null pointer from tryGetPointer skips the test.
        if (from->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var otherSide = NodeLogic.intermediateGetOtherSide(world, from);
            var otherSideConn = otherSide->connectedTo.tryGetPointer();
            if (otherSideConn!=null)
            {
                var line1 = from->getPosition(world) - otherSideConn->getPosition(world);
                var line2 = to - from->getPosition(world);
                var angleBetween = Vector3.Angle(line1, line2);//intermediate directions are relative to each other, this keeps them in line
                if (angleBetween > angleLimit)
                {
                    return new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
                }
            }
        }

        // Each hit either matches an exemption and is skipped, or ends the loop with a blocked
        // result.
        var hits = castPath(from, to);
        
        foreach (var hit in hits)
        {
            // GetComponentInParent also searches the hit collider's ancestors, so a hit on any
            // child collider of a pipe still finds its PipeBody.
            var pipeBody = hit.transform.GetComponentInParent<PipeBody>();
            if (pipeBody!=null)
            {
                //self connections are allowed.
                if (pipeBody.connection.a.p == from)
                {
                    continue;
                }
                if (pipeBody.connection.b.p == from)
                {
                    continue;
                }
                
                //say we are building from D -> (E) and we hit C -> D
                if (from->connectionType == ConnectionPointType.IntermediateConnection)
                {
                    // Starting from an intermediate point, any pipe touching any point of the same
                    // node is ignored, such as the pipe on the opposite side whose end sits at the
                    // cast origin.
                    if (pipeBody.connection.a.p->owner == from->owner)
                    {
                        continue;
                    }
                    
                    if (pipeBody.connection.b.p->owner == from->owner)
                    {
                        continue;
                    }
                }


                // For other start types a pipe is ignored only when both of its ends belong to
                // from's node.
                if (pipeBody.connection.a.p->owner == from->owner)
                {
                    if (pipeBody.connection.b.p->owner == from->owner)
                    {
                        continue;
                    }                    
                }
            }
            
            var isp = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
            if (isp != null)
            {
                var ispNode = isp.getNode();
                // The intermediate sphere of from's own node lies at the cast origin, so it must
                // not count as an obstacle.
                if (from->owner == ispNode->getHandleToSelf())
                {
                    continue;
                }
            }

            var cpi = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
            if (cpi != null)
            {
                var cpiNode = cpi.GetConnectionPoint().owner.getNode();
                // The connector colliders of from's own node are skipped for the same reason.
                if (from->owner == cpiNode->getHandleToSelf())
                {
                    continue;
                }
            }

            // Any remaining hit, whether an unrelated pipe, another node or scenery, blocks the
            // path.
            return new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
        }
        
        return new CanPlacePipeResult { canPlace = true };
    }

    /// <summary>
    /// Placement between two existing points: the same steps run, but the angle test applies to
    /// each intermediate end and every exemption is checked for both from and to.
    /// </summary>
    public static unsafe CanPlacePipeResult Check(ConnectionPoint* from, ConnectionPoint* to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        var world = PiperMain.p.game.world;
        float minLength = Constants.pipeTypeRadii[from->pipeType] * 2.01f;//physics overlap gets funky around radii
        var result = CheckCommon(from->getPosition(world), to->getPosition(world), playerPos, interactDistance, maxLength, minLength);
        if (!result.canPlace)
        {
            return result;
        }
        
        
        if (from->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var otherSide = NodeLogic.intermediateGetOtherSide(world, from);
            var otherSideConn = otherSide->connectedTo.tryGetPointer();
            if (otherSideConn!=null)
            {
                var line1 = from->getPosition(world) - otherSideConn->getPosition(world);
                var line2 = to->getPosition(world) - from->getPosition(world);
                var angleBetween = Vector3.Angle(line1, line2);//intermediate directions are relative to each other, this keeps them in line
                if (angleBetween > angleLimit)
                {
                    return new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
                }
            }
        }
        // Mirror of the test above for to: line1 enters to from its existing pipe and line2 points
        // from to back toward from, so a straight run through to again measures 0.
        if (to->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var otherSide = NodeLogic.intermediateGetOtherSide(world, to);
            var otherSideConn = otherSide->connectedTo.tryGetPointer();
            if (otherSideConn!=null)
            {
                var line1 = to->getPosition(world) - otherSideConn->getPosition(world);
                var line2 = from->getPosition(world) - to->getPosition(world);
                var angleBetween = Vector3.Angle(line1, line2);//intermediate directions are relative to each other, this keeps them in line
                if (angleBetween > angleLimit)
                {
                    return new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
                }
            }
        }
        // The cast still starts at from and uses from's pipe radius.
        var hits = castPath(from, to->getPosition(world));
        
        foreach (var hit in hits)
        {
            var pipeBody = hit.transform.GetComponentInParent<PipeBody>();
            if (pipeBody!=null)
            {
                //self connections are allowed.
                if (pipeBody.connection.a.p == from)
                {
                    continue;
                }
                if (pipeBody.connection.b.p == from)
                {
                    continue;
                }
                
                //say we are building from D -> (E) and we hit C -> D
                if (from->connectionType == ConnectionPointType.IntermediateConnection)
                {
                    if (pipeBody.connection.a.p->owner == from->owner)
                    {
                        continue;
                    }
                    
                    if (pipeBody.connection.b.p->owner == from->owner)
                    {
                        continue;
                    }
                }
                
                if (pipeBody.connection.a.p->owner == from->owner)
                {
                    if (pipeBody.connection.b.p->owner == from->owner)
                    {
                        continue;
                    }                    
                }

                
                // Pipes attached to to are exempt under the same three rules already applied to
                // from.
                if (pipeBody.connection.a.p == to)
                {
                    continue;
                }
                if (pipeBody.connection.b.p == to)
                {
                    continue;
                }
                
                //say we are building from (D) -> (E) and we hit C -> D
                if (to->connectionType == ConnectionPointType.IntermediateConnection)
                {
                    if (pipeBody.connection.a.p->owner == to->owner)
                    {
                        continue;
                    }
                    
                    if (pipeBody.connection.b.p->owner == to->owner)
                    {
                        continue;
                    }
                }
                
                if (pipeBody.connection.a.p->owner == to->owner)
                {
                    if (pipeBody.connection.b.p->owner == to->owner)
                    {
                        continue;
                    }                    
                }

            }
            
            var isp = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
            if (isp != null)
            {
                var ispNode = isp.getNode();
                // A sphere belonging to the node of either endpoint is skipped.
                if (from->owner == ispNode->getHandleToSelf() || to->owner == ispNode->getHandleToSelf())
                {
                    continue;
                }
            }

            var cpi = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
            if (cpi != null)
            {
                var cpiNode = cpi.GetConnectionPoint().owner.getNode();
                
                if (from->owner == cpiNode->getHandleToSelf() || to->owner == cpiNode->getHandleToSelf())
                {
                    continue;
                }
            }
            
            return new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
        }

        return new CanPlacePipeResult { canPlace = true };
    }

    /// <summary>
    /// Sweeps a sphere half as wide as the pipe radius from from toward to on the normal collision
    /// layer and returns every hit along that distance; both callers stop at the first hit that is
    /// not exempt, so the order of hits does not affect the result.
    /// </summary>
    private static unsafe RaycastHit[] castPath(ConnectionPoint* from, Vector3 to)
    {
        var fromPosition = from->getPosition(PiperMain.p.game.world);
        var radius = Constants.pipeTypeRadii[from->pipeType];
        // When called through Check, the minimum length already enforced by CheckCommon keeps this
        // distance above zero, so the direction is never normalized from a zero vector.
        var maxDistance = Vector3.Distance(fromPosition, to);
        var direction = Vector3.Normalize(to - fromPosition);
        return Physics.SphereCastAll(fromPosition, radius * 0.5f, direction, maxDistance, Constants.LAYER_NORMAL_COLLISION);
    }
}
