using System.Collections.Generic;
using UnityEngine.UIElements;

namespace VisualElements
{
    /// <summary>
    /// A row of icons of which one is marked selected
    /// </summary>
    public class ToolbarElement : VisualElement
    {
        private const string selectedClass = "selected";

        private readonly List<VisualElement> selectableElements = new List<VisualElement>();

        public ToolbarElement()
        {
            AddToClassList("toolbar");
        }

        public void AddSelectableElementToArray(VisualElement element)
        {
            selectableElements.Add(element);
            Add(element);
        }

        /// <summary>
        /// Marks the icon at index selected and every other icon not; an index past the icons selects none.
        /// </summary>
        public void SelectByIndex(int index)
        {
            for (int i = 0; i < selectableElements.Count; i++)
            {
                if (i == index)
                {
                    selectableElements[i].AddToClassList(selectedClass);
                }
                else
                {
                    selectableElements[i].RemoveFromClassList(selectedClass);
                }
            }
        }
    }
}
