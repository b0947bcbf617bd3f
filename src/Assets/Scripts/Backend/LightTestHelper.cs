/*
 * Switches every enabled-state of Light components on this object and its active children
 * together. It starts with them on and flips them on each W press.
 */
using UnityEngine;

public class LightTestHelper : MonoBehaviour
{
    private bool state = true;
    
    void Start()
    {
        this.SetLights(this.state);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.W))
        {
            this.state = !this.state;
            this.SetLights(this.state);
        }
    }

    private void SetLights(bool newState)
    {
        var ourLights = GetComponentsInChildren<Light>();

        foreach (var l in ourLights)
        {
            l.enabled = newState;
        }
    }
}
