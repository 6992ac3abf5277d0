using Infrastructure;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Window script for the research window.
    /// </summary>
    public class ResearchWindowScript : WindowPanelBaseScript
    {
        // Serialized Fields
        [SerializeField] protected ResearchGraphScript graph = null;
        [SerializeField] protected GameObject infoObj = null;
        [SerializeField] protected DisplayBuilderScript infoDisplayBuilder = null;
        [SerializeField] protected RectTransform contentsTransform = null;

        // Protected Fields
        protected ResearchManager researchManager;
        protected ResearchGraphBuilder graphBuilder;
        protected ResearchInfoDisplayHelper selectedDisplayHelper;

        // Public Properties

        #region Public Methods
        /// <summary>
        /// Get the currently opened instance of research window.
        /// </summary>
        public static ResearchWindowScript Instance { get; protected set; }

        /// <summary>
        /// Set up the initial display for the Research Window.
        /// </summary>
        /// <param name="researchManager">The research manager.</param>
        public void Initialize(
            ResearchManager researchManager)
        {
            // Set on every Initialize, so Instance points to the most recently initialized window.
            Instance = this;

            Initialize(TextUtils.GetText("windows.research.title"));

            this.researchManager = researchManager;

            // Built once and reused across re-initialization.
            if (selectedDisplayHelper == null)
            {
                selectedDisplayHelper = new ResearchInfoDisplayHelper(researchManager, RefreshDisplay);
            }

            // Events
            PubsubManager.Instance.onResearchComplete += OnResearchComplete;
        }

        public override void Open()
        {
            base.Open();
            SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("research-screen");
        }

        /// <summary>
        /// Recreate the graph so next display will have unlocked refreshed.
        /// </summary>
        public void RecreateGraph()
        {
            // The first call builds the graph, later calls rebuild it in place; the graph view is
            // rebound in both cases.
            if (graphBuilder == null)
            {
                graphBuilder = new ResearchGraphBuilder();
            }
            else
            {
                graphBuilder.RecreateGraph();
            }

            graph.Initialize(graphBuilder.Nodes, SelectSubject);
        }

        /// <summary>
        /// Refresh the graph without recreating all nodes to save performance. This doesn't work with those nodes that locked before switch to completed.
        /// </summary>
        public void RefreshGraph()
        {
            // A graph that was never built gets a full build instead of a refresh.
            if (graphBuilder == null)
            {
                RecreateGraph();
                return;
            }

            graphBuilder.RecreateGraph();
            graph.RefreshNodes(graphBuilder.Nodes);
        } 

        /// <summary>
        /// Perform "Trailer" that will auto-research in background.
        /// </summary>
        public IEnumerator DoTrailer()
        {
            // All timing uses unscaled delta, so the demo runs even when the game is paused.
            float delay = 0.6f;
            float startDelay = 1.0f;
            float scrollSpeed = 250f;
            float scrollDelay = 0.75f;
            RangeValue researchPerBatch = new RangeValue(2f, 3f);

            // Initial delay
            float time = 0;
            while (time < startDelay)
            {
                time += TimeManager.UnscaledDeltaTime;

                // scrollDelay is positive, so the view never scrolls during the start delay.
                if (scrollDelay <= 0)
                {
                    contentsTransform.anchoredPosition += Vector2.left * TimeManager.UnscaledDeltaTime * scrollSpeed;
                }

                yield return null;
            }

            // Start auto-research!
            float scrollTime = 0;
            // Starting at delay makes the first batch run right after the first frame.
            time = delay;
            while (true)
            {
                time += TimeManager.UnscaledDeltaTime;
                scrollTime += TimeManager.UnscaledDeltaTime;

                // Scrolling starts 0.75 seconds into auto-research and then moves left at 250
                // units per second.
                if (scrollTime >= scrollDelay)
                {
                    contentsTransform.anchoredPosition += Vector2.left * TimeManager.UnscaledDeltaTime * scrollSpeed;
                }

                yield return null;

                // Only run this after delay
                if (time >= delay)
                {
                    // Determine a batch of research to complete
                    int count = researchPerBatch.GetRandomInt();
                    for (int i = 0; i < count; i++)
                    {
                        // Find all available
                        var available = TypesManager.Instance.GetAllEntities<ResearchType>().Where(x => x.IsUnlocked && !x.Special && researchManager.ArePrereqsMet(x) && !researchManager.IsResearchComplete(x)).ToList();
                        if (available.IsEmpty())
                        {
                            // All complete
                            break;
                        }

                        // Find the lowest column
                        int lowestAvailable = available.OrderBy(x => x.Position.x).First().Position.x;

                        // Search only in first 2 columns
                        var availableSearch = available.Where(x => x.Position.x <= lowestAvailable + 1).ToList();

                        // Pick and complete
                        ResearchType pickedResearch = Utils.GetRandomElement(availableSearch);
                        // A completion raises onResearchComplete, which refreshes the graph.
                        researchManager.CompleteResearch(pickedResearch);
                    }

                    // Reset delay
                    time = 0;
                }
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Handler for display refresh.
        /// </summary>
        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();

            // Build graph if not auto-built when display for the first time (better keep as is than recreate from scratch unvisited panels)
            if (graphBuilder == null)
            {
                RecreateGraph();
            }

            RefreshSelected();
        }

        /// <summary>
        /// Refresh selected subject to add another level of info.
        /// </summary>
        protected void RefreshSelected()
        {
        }

        /// <summary>
        /// Select subject to display info for.
        /// </summary>
        /// <param name="subject">The subject.</param>
        protected void SelectSubject(ResearchType subject)
        {
            // Completed subjects ignore clicks; holding the AddToQueue key appends to the queue
            // instead of replacing it.
            if (!researchManager.IsResearchComplete(subject))
            {
                if (InputManager.Instance.IsKeyHeld(KeyId.AddToQueue))
                {
                    researchManager.AddToQueue(subject);
                }
                else
                {
                    researchManager.SetQueue(subject);
                }
                SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("research-selected");
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Respond to ResearchComplete event.
        /// </summary>
        /// <param name="subject">The completed research.</param>
        protected void OnResearchComplete(ResearchType subject)
        {
            // Refreshes nodes instead of rebuilding them, which does not cover nodes that went
            // from locked to completed.
            RefreshGraph();
        }
        #endregion
    }
}
