/*
 * Declares a MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScreenUIHolder : MonoBehaviour
{
}
