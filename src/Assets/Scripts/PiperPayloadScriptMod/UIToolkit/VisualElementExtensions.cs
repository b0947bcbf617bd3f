using UnityEngine.UIElements;

namespace PiperPayloadScriptMod.UIToolkit;

public static class VisualElementExtensions
{
	/// <summary>
	/// Adds a USS class and returns the element, so it can be used inside an initializer chain.
	/// </summary>
	public static T AddClass<T>(this T el, string cls) where T : VisualElement
	{
		el.AddToClassList(cls);
		// The same instance comes back typed as T, so the caller keeps the concrete type.
		return el;
	}
}
