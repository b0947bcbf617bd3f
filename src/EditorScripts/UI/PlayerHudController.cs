/*
 * Looks up the scene's ScreenUIHolder at Awake and caches its UIDocument's root visual element.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PlayerHudController : MonoBehaviour
{
    public VisualElement rootVisualElement;

    void Awake()
    {
        rootVisualElement = FindObjectOfType<ScreenUIHolder>().GetComponent<UIDocument>().rootVisualElement;

    }

}
