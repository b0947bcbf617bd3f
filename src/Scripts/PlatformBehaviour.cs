/*
 * Draws the strip from a platform to the next one in its chain and turns its landing toward the
 * lower of its two neighbours, reading positions and links from the world's Prop data through
 * pointers. updateVisuals does the work. Update reruns it on a staggered tick, and
 * resetVisualisation runs it and also refreshes the next and previous platforms so their strips
 * and landings follow this one.
 */
using UnityEngine;

public class PlatformBehaviour : PropBehaviour
{
    public GameObject strip;
    public GameObject landing;

    public PlatformBehaviour() : base(PropPrototypeId.Platform)
    {
    }

    public void Update()
    {
        // Refresh only every 12th tick, staggered per object.
        ulong updateInterval = 12;
        // An object runs only when its entity id and the current tick have the same remainder mod
        // 12, e.g. id 25 and tick 37 both give 1, so platforms spread their refreshes across
        // ticks.
        if( gameObject.GetEntityId().ToULong() % updateInterval != PiperMain.p.game.world.data.currentTick % updateInterval ) return;
        
        updateVisuals();
    }

    private unsafe Prop* tryGetPlatform(PropHandle handle)
    {
        return PiperMain.p.game.world.tryGet(handle, PropPrototypeId.Platform);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        updateVisuals();

        Prop* prop = tryGetPlatform(propHandle);
        // The as cast gives null for any neighbour whose behaviour is not a PlatformBehaviour, and
        // that neighbour is then skipped.
        PlatformBehaviour nextPlatform = PiperMain.p.game.syncer.propSyncer.tryGet((*prop).data.platform.next) as PlatformBehaviour;
        PlatformBehaviour previousPlatform = PiperMain.p.game.syncer.propSyncer.tryGet((*prop).data.platform.previous) as PlatformBehaviour;

        if (nextPlatform != null)
            nextPlatform.updateVisuals();

        if (previousPlatform != null)
            previousPlatform.updateVisuals();
    }

    private unsafe void updateVisuals()
    {
        // Returns the lower of two props by y, treating null as missing; at equal height it
        // returns t.
        Prop* lower_platform_of (Prop* s, Prop* t) {
            if (s == null)
                return t;
            else if (t == null)
                return s;
            else if ((*s).position.y < (*t).position.y)
                return s;
            else
                return t;
        }

        Prop* mainPlatform = null;
        Prop* mainNext = null;
        Prop* mainPrevious = null;
        Prop* secondNext = null;

        mainPlatform = tryGetPlatform(propHandle);
        if (mainPlatform != null)
        {
            mainPrevious = tryGetPlatform((*mainPlatform).data.platform.previous);
            mainNext = tryGetPlatform((*mainPlatform).data.platform.next);

            if (mainNext != null)
            {
                //the next platform from the next platform
                secondNext = tryGetPlatform((*mainNext).data.platform.next);
            }
        }

        // Without a next platform there is no strip to draw.
        if (mainPlatform == null || mainNext == null) {
            strip.SetActive(false);
        }
        // With only a previous platform the strip stays hidden but the landing is still turned.
        if (mainPlatform == null || (mainNext == null && mainPrevious == null)) {
            return; // no connections
        }

        Prop * landingTowards = lower_platform_of(mainNext, mainPrevious);
        // After the early return at least one neighbour exists, so this cannot be null.
        SUtil.ReleaseAssert(landingTowards != null, "");

        if (mainNext != null)
        {
            // Checks whether this platform is lower than the one two steps ahead, or whether that
            // one is missing.
            Prop * landable = lower_platform_of(mainPlatform, secondNext);
            Vector3 nextPos = (*mainNext).position;
            Vector3 platformPos = (*mainPlatform).position;

            // shorten the ends by 0.5 units
            float nextShorten = 0.5f;
            float platformShorten = 0.5f;

            // Directions are flattened to the horizontal, so each strip end moves toward the other
            // end.
            Vector3 nextAwayForward = ((*mainPlatform).position - nextPos);
            nextAwayForward.y = 0;
            nextAwayForward.Normalize();
            Vector3 platformAwayForward = (nextPos - (*mainPlatform).position);
            platformAwayForward.y = 0;
            platformAwayForward.Normalize();

            // The far end is pulled in further when this platform is the lower one.
            if (landable == mainPlatform) {
                nextShorten = 0.9f;
            }
            if (landingTowards == mainNext) {
                platformShorten = 0.9f;
            }

            nextPos += nextAwayForward * nextShorten;
            platformPos += platformAwayForward * platformShorten;

            strip.SetActive(true);
            strip.transform.position = platformPos;
            strip.transform.LookAt(nextPos);
            // The strip is stretched along z to the shortened length, e.g. platforms 10 apart on
            // level ground leave 10 − 0.5 − 0.5 = 9.
            strip.transform.localScale = new Vector3(1f, 1f, Vector3.Distance(platformPos, nextPos));

        }

        var newLandingRotation = Quaternion.LookRotation((*landingTowards).position - (*mainPlatform).position);
        // Only the yaw of the landing changes; its pitch and roll are kept.
        Vector3 euler = landing.transform.eulerAngles;
        euler.y = newLandingRotation.eulerAngles.y;
        landing.transform.eulerAngles = euler;
    }
}
