/*
 * Each helper appends one entry at the end of the list, pairing a prefab name with the payload
 * that DisplayBuilderWidgetBase.Initialize switches on. Text kinds carry a plain string, icon rows
 * carry IconTextInitData, buttons carry ButtonInitData, and separators carry nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Infrastructure
{
    /// <summary>
    /// Adds the common text widgets to a display builder list. Text widgets with empty text are
    /// left out unless addIfEmpty is set (titles always leave them out).
    /// </summary>
    public static class DisplayBuilderWidgetExtensions
    {
        /// <summary>
        /// Each constant is stored as widgetPrefabName, so renaming a prefab asset needs the
        /// matching constant changed.
        /// </summary>
        public const string TextPrefab = "HoverWidgetTextPrefab";
        public const string TitlePrefab = "HoverWidgetTitlePrefab";
        public const string TitleCenteredPrefab = "HoverWidgetTitleCenteredPrefab";
        public const string SubtitlePrefab = "HoverWidgetSubtitlePrefab";
        public const string TitleWithIconPrefab = "HoverWidgetTitleWithIconPrefab";
        public const string TextWithIconPrefab = "HoverWidgetTextWithIconPrefab";
        public const string SeparatorPrefab = "HoverWidgetSeparatorPrefab";
        public const string ButtonPrefab = "HoverWidgetButtonPrefab";

        public static void AddText(this List<DisplayBuilderWidgetData> data, string text, bool addIfEmpty = false)
        {
            AddTextWidget(data, TextPrefab, text, addIfEmpty);
        }

        public static void AddTitle(this List<DisplayBuilderWidgetData> data, string text)
        {
            AddTextWidget(data, TitlePrefab, text, false);
        }

        public static void AddTitleCentered(this List<DisplayBuilderWidgetData> data, string text, bool addIfEmpty = false)
        {
            AddTextWidget(data, TitleCenteredPrefab, text, addIfEmpty);
        }

        public static void AddSubtitle(this List<DisplayBuilderWidgetData> data, string text, bool addIfEmpty = false)
        {
            AddTextWidget(data, SubtitlePrefab, text, addIfEmpty);
        }

        /// <summary>
        /// No empty-text check here: icon rows are added even with empty text. A null icon is
        /// allowed, since Initialize then hides the icon object.
        /// </summary>
        public static void AddTitleWithIcon(this List<DisplayBuilderWidgetData> data, string text, Sprite icon)
        {
            data.Add(new DisplayBuilderWidgetData
            {
                widgetPrefabName = TitleWithIconPrefab,
                initData = new DisplayBuilderWidgetBase.IconTextInitData { text = text, icon = icon }
            });
        }

        public static void AddTextWithIcon(this List<DisplayBuilderWidgetData> data, string text, Sprite icon)
        {
            data.Add(new DisplayBuilderWidgetData
            {
                widgetPrefabName = TextWithIconPrefab,
                initData = new DisplayBuilderWidgetBase.IconTextInitData { text = text, icon = icon }
            });
        }

        /// <summary>
        /// With initData null, Initialize matches no case: it only clears textGetter and leaves the
        /// prefab's own text untouched.
        /// </summary>
        public static void AddSeparator(this List<DisplayBuilderWidgetData> data)
        {
            data.Add(new DisplayBuilderWidgetData { widgetPrefabName = SeparatorPrefab });
        }

        /// <summary>
        /// Initialize hands onClick to SetOnClick, which first removes all listeners, so a reused
        /// widget never stacks handlers. Note that the action comes before the text.
        /// </summary>
        public static void AddButton(this List<DisplayBuilderWidgetData> data, UnityAction onClick, string text)
        {
            data.Add(new DisplayBuilderWidgetData
            {
                widgetPrefabName = ButtonPrefab,
                initData = new DisplayBuilderWidgetBase.ButtonInitData { text = text, onClick = onClick }
            });
        }

        private static void AddTextWidget(List<DisplayBuilderWidgetData> data, string prefabName, string text, bool addIfEmpty)
        {
            // IsNullOrEmpty lets whitespace-only text through. With addIfEmpty set and text null,
            // the entry stores null, which Initialize's string case does not match, so the
            // prefab's text stays.
            if (!addIfEmpty && string.IsNullOrEmpty(text))
            {
                return;
            }
            data.Add(new DisplayBuilderWidgetData { widgetPrefabName = prefabName, initData = text });
        }
    }
}
