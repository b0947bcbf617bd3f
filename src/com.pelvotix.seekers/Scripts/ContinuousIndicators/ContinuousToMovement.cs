/*
 * Moves the target along endLocalOffset from baseLocalPos; state 0.5 places it halfway.
 */
using UnityEngine;

public class ContinuousToMovement : BaseContinuousIndicator
{
	public Vector3 endLocalOffset;
	public Vector3 baseLocalPos;
	public Transform target;

	protected override void ApplyState()
	{
		target.localPosition = baseLocalPos + endLocalOffset * state;
	}
}
