/*
 * Plays a queue of animation steps on a RectTransform, one after another. Each step is an
 * AnimationData whose data object selects an enumerator: move, resize, a callback or enumerator,
 * or a parallel group. PubsubManager.timePassed drives it instead of Update. Every event stores
 * the times in shared fields that the move and resize enumerators read, and advances the current
 * enumerator by one step. When that enumerator finishes, the next step is dequeued. When the queue
 * is empty, the component unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetAnimateUi : MonoBehaviour
	{
		protected Queue<AnimationData> animations;
		protected PubsubManager pubsub;
		protected IEnumerator currentEnumerator;
		protected RectTransform myTransform;
		/// <summary>
		/// Written by TimePassed before each step and read by the running enumerators. The move and
		/// resize steps treat unscaledTime as the time to add for that tick.
		/// </summary>
		protected float time;
		protected float unscaledTime;

		public class AnimationData
		{
			public object data;
			public AnimationData(object data)
			{
				this.data = data;
			}
		}
		
		public class MoveAnimationData
		{
			public Vector2 endPos;
			public float animTime;

			public MoveAnimationData(Vector2 endPos, float animTime)
			{
				this.endPos = endPos;
				this.animTime = animTime;
			}
		}

		public class SizeAnimationData
		{
			public Vector2 endSize;
			public float endSizeRel;
			public float animTime;

			public SizeAnimationData(Vector2 endSize, float animTime)
			{
				this.endSize = endSize;
				this.animTime = animTime;
				// NaN means an absolute target. The relative constructor leaves endSize at zero
				// and sets the ratio instead.
				this.endSizeRel = float.NaN;
			}

			public SizeAnimationData(float endSizeRel, float animTime)
			{
				this.endSizeRel = endSizeRel;
				this.animTime = animTime;
			}
		}
		
		public class DoSomethingAnimationData
		{
			public Action<WidgetAnimateUi> action;
			public IEnumerator enumeratorAction;

			public DoSomethingAnimationData(Action<WidgetAnimateUi> action)
			{
				this.action = action;
			}

			public DoSomethingAnimationData(IEnumerator enumeratorAction)
			{
				this.enumeratorAction = enumeratorAction;
			}
		}

		public class ParallelAnimationData
		{
			public AnimationData[] paralels;

			public ParallelAnimationData(AnimationData[] paralels)
			{
				this.paralels = paralels;
			}
		}
		
		public void PerformAnimation(Queue<AnimationData> animations, PubsubManager pubsub)
		{
			this.animations = animations;
			this.pubsub = pubsub;
			myTransform = transform as RectTransform;
			// Removing the handler before adding it means a second PerformAnimation call does not
			// subscribe twice. The new queue simply replaces the old one.
			pubsub.timePassed -= TimePassed;
			pubsub.timePassed += TimePassed;
			NextAnimation();
		}

		protected void TimePassed(float time, float unscaledTime)
		{
			this.time = time;
			this.unscaledTime = unscaledTime;
			if (!currentEnumerator.MoveNext())
				NextAnimation();
		}

		protected void NextAnimation()
		{
			// Ending the subscription here lets the component stop receiving ticks once every step
			// has run.
			if (animations.Count == 0)
			{
				pubsub.timePassed -= TimePassed;
				return;
			}

			currentEnumerator = GetAnimationEnumerator(animations.Dequeue());
			// A step whose data was not recognised gives null and is skipped at once by recursing
			// into the next queued step.
			if (currentEnumerator == null)
				NextAnimation();
		}

		protected IEnumerator GetAnimationEnumerator(AnimationData animationData)
		{
			switch (animationData.data)
			{
				case MoveAnimationData moveAnimationData:
					return GetMoveAnimation(moveAnimationData);
				case SizeAnimationData scaleAnimationData:
					return GetScaleAnimation(scaleAnimationData);
				case DoSomethingAnimationData doSomethingAnimationData:
					return GetDoSomethingAnimation(doSomethingAnimationData);
				case ParallelAnimationData parallelAnimationData:
					return DoParallelAnimation(parallelAnimationData);
				default:
					Utils.LogException("Can't get animation from class " + animationData.data.GetType());
					return null;
			}
		}

		protected IEnumerator GetMoveAnimation(MoveAnimationData animData)
		{
			Vector2 startPos = myTransform.anchoredPosition;

			float currentTime = 0;
			float rel;
			do
			{
				// Yields before moving, so the first tick after dequeuing does not move anything.
				// Vector2.Lerp clamps rel, so the last tick lands exactly on endPos. With animTime
				// 0.5 and 0.2 per tick, rel goes 0.4, 0.8, 1.2, and the third tick finishes the
				// move.
				yield return null;
				currentTime += unscaledTime;
				rel = currentTime / animData.animTime;
				myTransform.anchoredPosition = Vector2.Lerp(startPos, animData.endPos, rel);
			} while (rel < 1);

			yield return null;
		}

		protected IEnumerator GetScaleAnimation(SizeAnimationData animData)
		{
			Vector2 startSize = myTransform.sizeDelta;
			// A relative target scales the starting size: a start of (100, 40) with endSizeRel 1.5
			// gives (150, 60).
			Vector2 endSize = float.IsNaN(animData.endSizeRel) ? animData.endSize : startSize * animData.endSizeRel;

			float currentTime = 0;
			float rel;
			do
			{
				yield return null;
				currentTime += unscaledTime;
				rel = currentTime / animData.animTime;
				myTransform.sizeDelta = Vector3.Lerp(startSize, endSize, rel);
			} while (rel < 1);

			yield return null;
		}

		protected IEnumerator GetDoSomethingAnimation(DoSomethingAnimationData animData)
		{
			// The callback runs on the second tick of this step, and the step then waits one more
			// tick before an enumerator action or the next step runs.
			if (animData.action != null)
			{
				yield return null;
				animData.action(this);
				yield return null;
			}

			if (animData.enumeratorAction != null)
			{
				// The supplied enumerator is advanced once per tick, so it shares this component's
				// timing.
				while (animData.enumeratorAction.MoveNext())
					yield return null;
			}
		}

		protected IEnumerator DoParallelAnimation(ParallelAnimationData animData)
		{
			// All child steps are advanced on the same tick, and the group ends only when the
			// longest child finishes.
			List<IEnumerator> enums = animData.paralels.Select(x => GetAnimationEnumerator(x)).Where(x => x != null).ToList();
			while (enums.Count > 0)
			{
				// Walks backwards so RemoveAt does not skip the next enumerator. Children that are
				// not recognised come back null and are filtered out above.
				for (int i = enums.Count - 1; i >= 0; i--)
				{
					if (!enums[i].MoveNext())
						enums.RemoveAt(i);
				}
				yield return null;
			}
		}
	}
}
