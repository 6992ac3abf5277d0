/*
 * Starts a new game once the tutorial step finishes, after the base after-actions run.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
public class TutorialActionsStartNewGame : TutorialStepActions
{
    public TutorialActionsStartNewGame(ConfigEntity actionConfig) : base(actionConfig) { }

    public override void PerformAfter()
    {
        base.PerformAfter();
        GameStarterScript.StartNewGame();
    }
}
}
