/*
 * Base for tutorial step actions, with no-op hooks run before a step, while it runs with delta and
 * unscaled time, and after it; subclasses override them and call base. The config is ignored here.
 */
using Infrastructure;

namespace RalsaNo
{
public abstract class TutorialStepActions
{
    public TutorialStepActions(ConfigEntity actionConfig)
    {
        
    }
    
    public virtual void PerformBefore()
    {
    }
    
    public virtual void PerformOngoing(float deltaTime, float unscaledTime)
    {
    }

    public virtual void PerformAfter()
    {
    }
}
}
