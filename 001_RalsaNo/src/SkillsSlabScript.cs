/*
 * Shows one player stat with an upgrade button, a bar and count of points, and a button for each
 * related perk. Upgrades and perk purchases each spend a point through the skills window and write
 * to the player's skills manager. Update calls RefreshPerks every frame to mark owned perks and
 * set which buttons are interactible. perkScripts is created during Initialize, so Initialize must
 * run before the first Update.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    public class SkillsSlabScript : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI title = default;
        [SerializeField]
        private HudButtonScript statButton = default;
        [SerializeField]
        private GameObject statArea = default;
        [SerializeField]
        private TextMeshProUGUI pointsText = default;
        [SerializeField]
        private WidgetDiscreteProgressBar bars = default;
        [SerializeField]
        private Transform perksContainer = default;
        [SerializeField]
        private HudButtonScript perkPrefab = default;

        protected PlayerStatType stat;
        protected Dictionary<PlayerPerkType, HudButtonData> perkData;
        protected Dictionary<PlayerPerkType, HudButtonScript> perkScripts;
        protected SkillsWindowScript skillsWindow;
        protected Dictionary<PlayerPerkType, HoverActionScript> hoverActions;
        protected void Update()
        {
            RefreshPerks();
        }

        public void Initialize(PlayerStatType stat, SkillsWindowScript skillsWindow)
        {
            this.stat = stat;
            this.skillsWindow = skillsWindow;
            title.text = stat.Name;

            //stat controls
            statButton.Initialize(new HudButtonData
            {
                sprite = stat.Icon,
                onClick = AddStatClicked
            });

            // A hover component is added on every call, so initializing the same slab twice leaves
            // two.
            var hoverScript = statArea.gameObject.AddComponent<HoverFromKey>();
            hoverScript.textTitle = stat.Name;
            hoverScript.textBody = stat.Description;
            hoverScript.SetTexts();
            
            // The bar is set up against stat.MaxValue at zero, then SetPointsDisplay moves it to
            // the current stat.
            bars.Initialize(stat.MaxValue, 0);
            SetPointsDisplay(PlayerCharacter.Instance.SkillsManager.GetStat(stat));
            InstantiatePerks();
            RefreshPerks();
        }
        protected void AddStatClicked()
        {
            var currentStat = PlayerCharacter.Instance.SkillsManager.GetStat(stat);
            // The cap check comes before spending, so a maxed stat never consumes a point. With
            // MaxValue 5 and a stat of 4, one click spends a point and raises the stat to 5, and
            // further clicks return here.
            if (currentStat >= stat.MaxValue)
            {
                return;
            }
            // No point available means no change.
            if (!skillsWindow.RemoveUpgradePoint())
            {
                return;
            }
            currentStat++;
            PlayerCharacter.Instance.SkillsManager.SetStat(stat, currentStat);
            SetPointsDisplay(currentStat);
        }

        protected void SetPointsDisplay(int count)
        {
            bars.Value = count;
            pointsText.text = count.ToString();
        }

        protected void InstantiatePerks()
        {
            perksContainer.DestroyChildren();
            perkScripts = new Dictionary<PlayerPerkType, HudButtonScript>();
            perkData = new Dictionary<PlayerPerkType, HudButtonData>();
            hoverActions = new Dictionary<PlayerPerkType, HoverActionScript>();
            foreach (var perk in stat.GetRelatedPerks())
            {
                
                // Each lambda captures this per-iteration copy, so every button acts on its own
                // perk.
                var observePerkCopy = perk;
                var newData = new HudButtonData()
                {
                    sprite = perk.Icon,
                    onClick = ()=>PerkClicked(observePerkCopy),
                    onTopSprite = perk.LevelIcon,
                    complexHoverGetter= () => GerPerkHover(observePerkCopy)
                };
                var created = Utils.InstantiateChild(perkPrefab, perksContainer);
                created.Initialize(newData);

                // Both dictionaries are keyed by perk; RefreshPerks walks perkScripts.
                perkData[perk] = newData;
                perkScripts[perk] = created;
            }
        }

        protected IEnumerable<DisplayBuilderWidgetData> GerPerkHover(PlayerPerkType perk)
        {
            // Hover layout: title, description, separator, then a requirements subtitle and text.
            var ret = new List<DisplayBuilderWidgetData>();
            ret.AddTitle(perk.Name);
            ret.AddText(perk.Description);
            ret.AddSeparator();
            ret.AddSubtitle(TextUtils.GetText("windows.skills.requirements"));
            ret.AddText(perk.GetRequirementsText());
            return ret;
        }

        protected void PerkHovered(PlayerPerkType perk)
        {
            skillsWindow.PerkHovered(perk);
        }
        protected void PerkUnhovered(PlayerPerkType perk)
        {
            skillsWindow.PerkUnhovered(perk);
        }

        protected UnityActions GetPerkActions(PlayerPerkType perk)
        {
            return new UnityActions
            {
                onClick = () => PerkClicked(perk)
            };
        }

        protected void PerkClicked(PlayerPerkType perk)
        {
            // Locked or already owned perks return before a point is taken, so a point is spent
            // only when AddPerk will run.
            if (!perk.IsUnlocked)
            {
                return;
            }
            if (PlayerCharacter.Instance.SkillsManager.IsPerkOwned(perk))
            {
                return;
            }
            if (!skillsWindow.RemoveUpgradePoint())
            {
                return;
            }
            PlayerCharacter.Instance.SkillsManager.AddPerk(perk);
        }

        protected void RefreshPerks()
        {
            foreach (var perkPair in perkScripts)
            {
                var perk = perkPair.Key;
                var isOwned = PlayerCharacter.Instance.SkillsManager.IsPerkOwned(perk);
                perkPair.Value.MarkSelected(isOwned);
                // Owned perks stay interactible. Others must be available and need at least one
                // upgrade point, so with zero points every unowned perk is disabled.
                perkPair.Value.SetInteractible(isOwned || (PlayerCharacter.Instance.SkillsManager.IsAvailable(perk) && PlayerCharacter.Instance.SkillsManager.UpgradePoints > 0));
            }
            RefreshInteractable();
        }

        protected void RefreshInteractable()
        {
            var currentStat = PlayerCharacter.Instance.SkillsManager.GetStat(stat);
            // The stat button is enabled only below the maximum and with a point to spend,
            // matching the guards in AddStatClicked.
            statButton.SetInteractible(currentStat < stat.MaxValue && PlayerCharacter.Instance.SkillsManager.UpgradePoints > 0);
        }
    }
}
