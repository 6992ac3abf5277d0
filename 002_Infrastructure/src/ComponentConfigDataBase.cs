using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Base of the ComponentConfigData classes nested in components: the parsed form of one
    /// component's config. Types keep one per configured component to describe it before any
    /// instance exists.
    /// </summary>
    public class ComponentConfigDataBase
    {
        /// <summary>
        /// Adds the description text, if there is one.
        /// </summary>
        public virtual void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
        {
            string description = GetDescriptionText();
            if (!string.IsNullOrEmpty(description))
            {
                displayData.AddText(description, false);
            }
        }

        /// <summary>
        /// Null when the component has nothing to describe.
        /// </summary>
        public virtual string GetDescriptionText()
        {
            return null;
        }
    }
}
