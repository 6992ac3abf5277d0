/*
 * Pauses the game's time manager when the tutorial step begins, after the base before-actions run.
 */
using Infrastructure;

namespace RalsaNo
{
public class TutorialActionsPauseOnStart : TutorialStepActions
{
    public TutorialActionsPauseOnStart(ConfigEntity actionConfig) : base(actionConfig) { }

    public override void PerformBefore()
    {
        base.PerformBefore();
        SystemsManager.Instance.TimeManager.Pause();
    }
}
}
