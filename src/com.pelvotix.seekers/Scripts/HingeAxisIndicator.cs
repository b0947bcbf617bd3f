/*
 * Switches a hinge between two setups: off freezes the rigidbody's rotation and uses offAxis, on
 * frees rotation and uses onAxis.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))] [RequireComponent(typeof(HingeJoint))]
public class HingeAxisIndicator : BaseIndicator
{
    private HingeJoint _joint;
    private Rigidbody _rigidbody;
    public Vector3 onAxis;
    public Vector3 offAxis;
    public bool falseStateRotationReset;

	protected override void Initialize()
	{
		_joint = GetComponent<HingeJoint>();
		_rigidbody = GetComponent<Rigidbody>();
        
		_joint.axis = offAxis;
        
		_rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        
		// The connected body's mass is scaled to zero for this joint's solve.
		_joint.connectedMassScale = 0f;
	}

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        _rigidbody.constraints = RigidbodyConstraints.None;
        _joint.axis = onAxis;
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        _joint.axis = offAxis;
        if (falseStateRotationReset)
        {
            // Optionally snaps back to the identity rotation, so the next swing starts from the
            // rest pose.
            _joint.transform.localRotation = Quaternion.identity;
        }
    }
}
