/*
 * Builds the info panel for one research subject as a list of display widget data and hands it to
 * a DisplayBuilderScript. DoDisplay records the subject in selectedSubject, which the unlock and
 * perform button callbacks read later, so a button only acts on the subject most recently
 * displayed. After an unlock attempt, the owner's refreshSelected callback runs so the owner can
 * redraw.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
    /// <summary>
    /// Helper that builds the info display for a research subject.
    /// </summary>
    public class ResearchInfoDisplayHelper
    {
        // Protected Fields
        protected ResearchManager researchManager;
        protected ResearchType selectedSubject;
        protected Action refreshSelected;
        protected ItemType researchItem;

        public ResearchInfoDisplayHelper(ResearchManager researchManager, Action refreshSelected)
        {
            this.researchManager = researchManager;
            this.refreshSelected = refreshSelected;
            // Looked up once by key. Each subject's research point cost is shown as an amount of
            // this item.
            this.researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");
        }

        public void DoDisplay(DisplayBuilderScript displayBuilder, ResearchType subject)
        {
            selectedSubject = subject;

            // Decides which button section appears: the unlock button with its start costs, or the
            // perform button.
            bool isUnlocked = researchManager.IsResearchUnlocked(subject);

            // Data
            List<DisplayBuilderWidgetData> data = new List<DisplayBuilderWidgetData>();

            data.AddTitleCentered(subject.Name);

            data.AddSubtitle(TextUtils.GetText("windows.research.unlocks"));
            data.AddText(GetUnlocksTexts(subject));

            data.AddSeparator();
            data.AddSubtitle(TextUtils.GetText("windows.research.researchcosts"));

            // Research costs
            Inventory researchInventory = new Inventory();
            // The point cost is wrapped in a new local Inventory so AddItemList can show it like
            // any other item list.
            researchInventory.AddItem(researchItem, subject.ResearchPoints);
            data.AddItemList(researchInventory);

            if (!isUnlocked)
            {
                // The startup costs block appears only when the subject has non-empty StartCosts.
                // With no costs, the unlock button follows the research costs directly.
                if (subject.StartCosts != null && !subject.StartCosts.IsEmpty)
                {
                    data.AddSeparator();
                    data.AddSubtitle(TextUtils.GetText("windows.research.startupcosts"));
                    // GameUtils.SharedInventory is passed as the inventory the listed costs are
                    // shown against.
                    data.AddCostsAndCreateCostsContainer(subject.StartCosts, GameUtils.SharedInventory);
                }

                data.AddSeparator();
                data.AddButton(UnlockResearch, TextUtils.GetText("windows.research.unlockbutton"));
            }
            // Otherwise may need to set it as active (check not unlocked because it may start the same research)
            else if (researchManager.CurrentResearch != subject && !researchManager.IsResearchComplete(subject) && researchManager.ArePrereqsMet(subject))
            {
                // Reached only for an unlocked subject that is not the current research, is not
                // complete and has its prerequisites met. Otherwise no button is added.
                data.AddSeparator();
                data.AddButton(SetActiveResearch, TextUtils.GetText("windows.research.performbutton"));
            }

            displayBuilder.Initialize(data);
        }

        /// <summary>
        /// Set activated research.
        /// </summary>
        protected void SetActiveResearch()
        {
            if (!researchManager.IsResearchUnlocked(selectedSubject))
            {
                // Shouldn't happen.
                Utils.LogException("Trying to activate research without unlocking first. Shouldn't happen.");
                // Falls back to the unlock path, which tries to spend the start costs and calls
                // refreshSelected.
                UnlockResearch();
                // Checked again because UnlockResearch leaves the subject locked when the costs
                // cannot be removed. In that case this method stops here.
                if (!researchManager.IsResearchUnlocked(selectedSubject))
                {
                    return;
                }
            }
        }


        /// <summary>
        /// Unlock research.
        /// </summary>
        protected void UnlockResearch()
        {
            if (GameUtils.RemoveCostsOrShowError(selectedSubject.StartCosts, true))
            {
                // Unlocks only after the start costs were removed successfully.
                researchManager.UnlockResearch(selectedSubject);
            }
            // Runs whether or not the unlock succeeded, so the owner redraws with the current
            // state.
            refreshSelected();
        }

        /// <summary>
        /// Get the unlocks texts for a studied item.
        /// </summary>
        /// <param name="subject">The subject.</param>
        protected string GetUnlocksTexts(
            ResearchType subject)
        {
            return subject.Modifiers.DescWithUnlocks;
        }
    }
}
