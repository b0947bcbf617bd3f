/*
 * Component whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class PipeConnectionInteraction : MonoBehaviour {
    void Start() {
        
    }

    void Update() {
        
    }
}
