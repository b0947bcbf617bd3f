/*
 * Each LateUpdate, points this object's forward along the main camera's, which is looked up once
 * in Awake.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Camera _mainCamera;

    private void Awake()
    {
        this._mainCamera = Camera.main;
    }

    private void LateUpdate()
    {
        if (this._mainCamera != null)
        {
            this.transform.forward = this._mainCamera.transform.forward;
        }
    }
}
