/*
 * A game component tied to a TypeEntity that turns its optional description text into
 * display-builder widget data, which subclasses can change by overriding the description or the
 * whole list.
 */
using System.Collections.Generic;

namespace Infrastructure
{
    public class TypeComponent : GameComponent
    {
        /// <summary>
        /// The cast assumes the base entity is a TypeEntity; any other entity type throws when this
        /// property is read.
        /// </summary>
        protected TypeEntity TypeEntity => (TypeEntity)entity;
        protected TypeBase TypeBase => TypeEntity.Type;

        public virtual string DescriptionText { get; protected set; }

        public TypeComponent(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity)
        {

        }

        /// <summary>
        /// Gives a one-item text list when DescriptionText has content, and null rather than an
        /// empty list when it is null or empty, so callers must check for null.
        /// </summary>
        public virtual List<DisplayBuilderWidgetData> GetDisplayBuilderData()
        {
            string description = DescriptionText;
            if (!string.IsNullOrEmpty(description))
            {
                List<DisplayBuilderWidgetData> dataList = new List<DisplayBuilderWidgetData>();
                dataList.AddText(description, false);
                return dataList;
            }
            return null;
        }
    }
}
