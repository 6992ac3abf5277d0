/*
 * Tracks one step of the basic-controls tutorial. The config key picks the step. Each frame,
 * IsObjectiveComplete sends the check to the matching method. Checks for timed actions add up the
 * frame time only on frames where the action happens, and they complete once the total is over the
 * needed time. StepStarted must run before the move check so that it has a start position to
 * compare against.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MisisonObjectiveBasicControls : MissionObjectiveBase
    {
        private enum Step
        {
            unpause,
            movemech,
            rotate,
            zoom,
            openresearch,
            hovertip,
            openjournal,
        }

        private Step step;
        private float timePassed;
        private float neededTime;
        private bool journalWasOpen;
        WorldPosition startPosition;

        public MisisonObjectiveBasicControls(ConfigEntity objectiveConfig) : base(objectiveConfig)
        {
            // The config key must equal one of the step names exactly, or Enum.Parse throws.
            step = (Step)System.Enum.Parse(typeof(Step), objectiveConfig.Key);
            // This is the total active time, in the units of the per-frame time argument, that the
            // timed steps need before they count as done.
            neededTime = objectiveConfig.GetValueOrDefault("time", 0.5f);
            SetTexts();
        }

        public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
        {
            switch (step)
            {
                case Step.unpause:
                    return CheckUnpause(deltaTime, unscaledTime);
                case Step.movemech:
                    return CheckMechMove(deltaTime, unscaledTime);
                case Step.rotate:
                    return CheckRotateCamera(deltaTime, unscaledTime);
                case Step.zoom:
                    return CheckZoom(deltaTime, unscaledTime);
                case Step.openresearch:
                    return CheckOpenResearch();
                case Step.hovertip:
                    return CheckHoverTip(deltaTime, unscaledTime);
                case Step.openjournal:
                    return CheckOpenJournal();
            }
            return true;
        }

        public override void StepStarted()
        {
            // Records where the player unit is at the start of the step. CheckMechMove compares
            // later positions with this one.
            startPosition = PlayerCharacter.Instance.PlayerUnit.CenterPosition;
            base.StepStarted();
        }

        protected bool CheckUnpause(float deltaTime, float unscaledTime)
        {
            if (SystemsManager.Instance?.TimeManager?.IsPaused == false)
            {
                return IncreaseTimeAndCheck(unscaledTime);
            }

            return false;
        }

        protected bool CheckMechMove(float deltaTime, float unscaledTime)
        {
            // The reference position moves along with the unit. Because of this, only frames in
            // which the unit actually moved add time, and a single early move is not enough.
            if(PlayerCharacter.Instance.PlayerUnit.CenterPosition != startPosition)
            {
                startPosition = PlayerCharacter.Instance.PlayerUnit.CenterPosition;
                return IncreaseTimeAndCheck(unscaledTime);
            }

            return false;
        }

        protected bool CheckRotateCamera(float deltaTime, float unscaledTime)
        {
            if (SystemsManager.Instance?.CameraScript?.RotatedThisFrame == true)
            {
                return IncreaseTimeAndCheck(unscaledTime);
            }

            return false;
        }

        protected bool CheckZoom(float deltaTime, float unscaledTime)
        {
            if (SystemsManager.Instance?.CameraScript?.ZoomedThisFrame == true)
            {
                return IncreaseTimeAndCheck(unscaledTime);
            }

            return false;
        }

        protected bool CheckOpenResearch()
        {
            return SystemsManager.Instance.PanelManager.CurrentOpenPanel is ResearchWindowScript;
        }

        /// <summary>
        /// The time is added up across qualifying frames and is never reset. Frames without the
        /// action just add nothing. With 0.25 per frame and a needed time of 0.5, the totals are
        /// 0.25, 0.5 and 0.75, so the third qualifying frame completes.
        /// </summary>
        protected bool IncreaseTimeAndCheck(float unscaledTime)
        {
            timePassed += unscaledTime;
            return timePassed > neededTime;
        }

        protected bool CheckHoverTip(float deltaTime, float unscaledTime)
        {
            // The hover-tip step counts as done on its first check.
            return true;
        }

        protected bool CheckOpenJournal()
        {
            bool isJournalOpen = SystemsManager.Instance.PanelManager.CurrentOpenPanel is JournalWindowScript;
            // The flag latches once the journal has been seen open. The step completes on the
            // first check that finds the journal closed after that, so the player must open it and
            // then close it.
            journalWasOpen |= isJournalOpen;
            return journalWasOpen && !isJournalOpen;
        }
    }
}
