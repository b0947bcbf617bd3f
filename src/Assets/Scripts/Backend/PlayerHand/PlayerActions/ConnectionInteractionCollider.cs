/*
 * Links an interaction collider to its ConnectionPointBody, so a physics hit can be traced back to
 * its connection point.
 */
using UnityEngine;

public class ConnectionInteractionCollider : MonoBehaviour
{
    public ConnectionPointBody body;

    private void Awake()
    {
        Debug.Assert(body!=null,"ConnectionInteractionCollider on "+gameObject.name+" needs a ConnectionPointBody");
    }

    public ConnectionPointBody GetConnectionPoint()
    {
        return body;
    }
}
