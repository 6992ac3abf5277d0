/*
 * Shows one research: its name, cost, unlock icons, progress bar and percentage, queue position,
 * locked and active markers, and a background tinted by state. Initialize looks up the
 * research-points item, fills the unlock list and calls Refresh. Update then calls Refresh every
 * frame and reads everything from ResearchManager, so the slab keeps no progress of its own.
 */
using UnityEngine;
using Infrastructure;
using TMPro;
using UnityEngine.UI;
namespace RalsaNo
{
    public class ResearchSlabScript : SlabBaseScript<ResearchType>
    {
        [SerializeField]
        private TextMeshProUGUI title = default;
        [SerializeField]
        private TextMeshProUGUI costsCount = default;
        [SerializeField]
        private WidgetProgressBar progress = default;
        [SerializeField]
        private TextMeshProUGUI progressText = default;
        [SerializeField]
        private IconTextAutoListScript unlocksContainer = default;
        [SerializeField]
        private TextMeshProUGUI placeInQueueText = default;
        [SerializeField]
        private GameObject placeInQueueObj = default;
        [SerializeField]
        private Sprite selectedBackgroundSprite = default;
        [SerializeField]
        private Sprite regularBackgroundSprite = default;
        [SerializeField]
        private Sprite coloredBackgroundImage = default;
        [SerializeField]
        private Image selectedBackgroundImage = default;
        [SerializeField]
        private GameObject activeObj = default;
        [SerializeField]
        private GameObject lockedObj = default;
        [SerializeField]
        private Color completeResearchColor = Color.white;
        [SerializeField]
        private Color unavailableColor = Color.white;
        [SerializeField]
        private Color activeResearchColor = Color.white;

        public bool selected = false;
        public bool complete = false;
        /// <summary>
        /// Holds the last active state applied, so activeObj is toggled only when the current
        /// research changes.
        /// </summary>
        protected bool wasActiveResearch = false;
        protected ItemType researchItem = null;
        protected void Update()
        {
            Refresh();
        }
        public void Initialize(ResearchType obj, UnityActions actions, object[] properties)
        {
            base.Initialize(actions, obj);
            researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");

            unlocksContainer.Initialize(obj.UnlockIcons);
            // Every unlock entry gets a properties array whose first element is true, the shape
            // IconTextSlabScript reads as its small-icon flag.
            unlocksContainer.getProperties = x => new object[] { true };
            unlocksContainer.ResetDisplay();


            if (costsCount != null)
            {
                costsCount.text = obj.ResearchPoints.ToString();
            }
            // Starts inactive so that wasActiveResearch and activeObj agree before the first
            // comparison in Refresh.
            SetActiveResearch(false);
            Refresh();

        }

        public override void Refresh()
        {
            // researchItem is null until Initialize sets it, or if the key lookup finds nothing,
            // so frames before that leave the slab untouched.
            if (researchItem == null)
            {
                return;
            }

            title.text = obj.Name;

            var unlocked = ResearchManager.Instance.IsResearchUnlocked(obj);
            lockedObj.SetActive(!unlocked);

            var isActiveResearch = ResearchManager.Instance.CurrentResearch == obj;
            if (isActiveResearch != wasActiveResearch)
            {
                SetActiveResearch(isActiveResearch);
            }
            progress.Value = SystemsManager.Instance.ResearchManager.GetResearchProgress(obj) / obj.ResearchPoints;
            // If Value reads back as 0.256, the text shows 26%.
            progressText.text = (progress.Value * 100).ToString("0") + "%";
            
            SystemsManager.Instance.ResearchManager.GetResearchProgressExact(obj, out int currentFrom, out int researchPoints);
            title.text = string.Format("{0}", obj.Name, currentFrom, researchPoints, SystemsManager.Instance.EconomyBalanceSystem.GetBalance(researchItem));

            complete = SystemsManager.Instance.ResearchManager.IsResearchComplete(obj);
            
            // selected is reset on each refresh, so RefreshBackground below always takes the
            // unselected branch, and outside writes last only until the next frame.
            selected = false;

            var placeInQueue = ResearchManager.Instance.GetPlaceInQueue(obj);
            placeInQueueText.text = placeInQueue.ToString();
            // A negative place hides the queue marker, but the text is set regardless.
            placeInQueueObj.SetActive(placeInQueue >= 0);
            RefreshBackground();
        }
        protected void SetActiveResearch(bool isActive)
        {
            activeObj.SetActive(isActive);
            wasActiveResearch = isActive;
        }
        /// <summary>
        /// Resets to white with a visible bar, then picks one look by precedence: selected,
        /// complete, current research, unmet prerequisites, otherwise the regular sprite. A
        /// complete research that is also current gets the complete color, and unmet prerequisites
        /// also hide the progress bar.
        /// </summary>
        protected void RefreshBackground()
        {
            selectedBackgroundImage.color = Color.white;
            progress.gameObject.SetActive(true);
            if (selected)
            {
                selectedBackgroundImage.sprite = selectedBackgroundSprite;
            }
            else
            {
                selectedBackgroundImage.sprite = coloredBackgroundImage;
                if (complete)
                {
                    selectedBackgroundImage.color = completeResearchColor;
                    return;
                }
                if (ResearchManager.Instance.CurrentResearch == obj)
                {
                    selectedBackgroundImage.color = activeResearchColor;
                    return;
                }
                if (!ResearchManager.Instance.ArePrereqsMet(obj))
                {
                    selectedBackgroundImage.color = unavailableColor;
                    progress.gameObject.SetActive(false);
                    return;
                }

                selectedBackgroundImage.sprite = regularBackgroundSprite;
            }
        }
    }
}
