/*
 * Makes a CanvasGroup blink for as long as the component is enabled. Each cycle holds full alpha
 * for onTime, then runs blinkAmount fades down to zero and back up, each lasting blinkTime.
 * Unscaled time drives it, so it keeps blinking while the game is paused. Disabling the component
 * stops the coroutine and restores full alpha.
 */
using System.Collections;
using UnityEngine;

namespace RalsaNo
{
	public class UIBlinking : MonoBehaviour
	{
		[SerializeField] protected CanvasGroup canvasGroup;
		[SerializeField] protected int blinkAmount = 1;
		[SerializeField] protected float blinkTime;
		[SerializeField] protected float onTime;

		protected float totalTime;

		protected void OnEnable()
		{
			totalTime = blinkTime + onTime;
			StartCoroutine(BlinkCoroutine());
		}

		protected void OnDisable()
		{
			// Alpha is restored first, so a blink cut off halfway does not leave the group
			// part-transparent.
			canvasGroup.alpha = 1;
			StopAllCoroutines();
		}

		protected IEnumerator BlinkCoroutine()
		{
			while (true)
			{
				float time = 0;
				while (time < onTime)
				{
					time += TimeManager.UnscaledDeltaTime;
					canvasGroup.alpha = 1;
					yield return null;
				}

				// The timer is reset before each phase, so any overshoot from the last frame is
				// dropped, not carried into the next phase.
				time = 0;
				for (int i = 0; i < blinkAmount; i++)
				{
					while (time < blinkTime)
					{
						time += TimeManager.UnscaledDeltaTime;
						// Gives a V shape over one blink. With blinkTime 0.4, time 0 gives alpha
						// 1, time 0.1 gives 0.5, time 0.2 gives 0, and time 0.4 gives 1 again.
						float alpha = Mathf.Abs(time - blinkTime / 2) / (blinkTime / 2); 
						canvasGroup.alpha = alpha;
						yield return null;
					}
					time = 0;
				}
				yield return null;
			}
		}
	}
}
