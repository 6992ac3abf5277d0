/*
 * Fills the score panel with the city name as its title, one line per score element and a summary.
 * The summary applies the difficulty multiplier. For example, a score of 1000 with a multiplier of
 * 1.25 shows "125%" and a final 1250.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    /// <summary>
    /// Panel to display score.
    /// </summary>
    public class ScorePanelScript : PanelBaseScript
    {
        // Serialized Fields
        [SerializeField] protected TextMeshProUGUI title;
        [SerializeField] protected TextMeshProUGUI[] scoreElements;
        [SerializeField] protected TextMeshProUGUI scoreSummary;

        /// <summary>
        /// Initialize the score panel.
        /// </summary>
        /// <param name="map">The map instance.</param>
        /// <param name="scoreManager">The score manager.</param>
        public void Initialize(MapInstance map, ScoreManager scoreManager)
        {
            title.text = GameUtils.CityName;

            // Get score
            int score = scoreManager.CalculateScore(map, out Dictionary<string, int> scoreElementsDict);

            // Fill score elements
            float mult = SystemsManager.Instance.DifficultyManager.Multiplier;
            // Counts the text slots filled so far. Elements go into scoreElements in the order the
            // dictionary enumerates them.
            int i = 0;
            foreach (var pair in scoreElementsDict)
            {
                // If there are more elements than slots, the extras are logged and dropped. Slots
                // left over when there are fewer elements keep whatever text they already had.
                if (i >= scoreElements.Length)
                {
                    Utils.LogException("Insufficient scoreElements. i = " + i);
                    break;
                }

                string key = pair.Key;
                // Each element's key picks both its label (".text") and its hover text (".hover")
                // from the localized text.
                string elementTitle = TextUtils.GetText("windows.score.elements." + key + ".text");
                scoreElements[i].text = elementTitle + ": " + pair.Value;
                scoreElements[i].gameObject.SetHover(null, TextUtils.GetText("windows.score.elements." + key + ".hover"));

                i++;
            }

            // Fill summary
            scoreSummary.text = TextUtils.GetText("windows.score.score-summary", score, mult.ToString("0%"), Mathf.RoundToInt(score * mult));
        }
    }
}
