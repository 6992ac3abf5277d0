/*
 * Shows one mission objective as a checkbox whose hover joins the objective's message texts with
 * blank lines, plus a button that is enabled only when a click handler is given.
 */
using UnityEngine;
using Infrastructure;
using UnityEngine.UI;
using System.Linq;
namespace RalsaNo
{
    public class HudObjectiveSlabScript : MonoBehaviour
    {
        [SerializeField]
        private WidgetToggleScript checkbox = default;
        [SerializeField]
        private Button button = default;

        public void Initialize(MissionObjectiveBase objective, bool complete, UnityEngine.Events.UnityAction onClick)
        {
            checkbox.Initialize(objective.Text, complete);
            checkbox.SetHover(objective.Text, string.Join("\n\n", objective.Messages.Select(x => x.text).ToArray()));
            button.enabled = onClick != null;
            button.SetOnClick(onClick);
        }
        /// <summary>
        /// Updates only the tick state; the text and hover keep the values set in Initialize.
        /// </summary>
        public void SetComplete(bool complete)
        {
            checkbox.SetIsOn(complete);
        }



    }
}
