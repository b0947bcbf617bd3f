using UnityEngine;

/// <summary>
/// Basic animated prop: drives the "constructed", "connected" and "satisfied"
/// parameters of an Animator on the same object.
/// </summary>
public class AnimatedMachineBehaviour : PropBehaviour
{
    public AnimatedMachineBehaviour(PropPrototypeId id) : base(id)
    {
    }

    public override void updateVisualisation()
    {
        base.updateVisualisation();

        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().SetBool("connected", IsConnected());
            GetComponent<Animator>().SetBool("satisfied", IsSatisfied());
        }
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().SetBool("constructed", true);
        }
    }

    //What we need to stay true to run at all.
    protected virtual bool IsConnected()
    {
        return true;
    }

    //Anything what has to do with actual satisfaction (fuel, energy, things for processing, whatever)
    //If true, shows active, otherwise inactive.
    protected virtual bool IsSatisfied()
    {
        return true;
    }
}
