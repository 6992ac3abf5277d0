/*
 * Shows short-lived slabs for collected items, one per item type, with a running "+ N" total. Each
 * new collection adds to the count and restarts that type's display timer. Simulate counts the
 * timers down and removes every trace of a type once its timer runs out. When a world position is
 * given, the slab also plays a scale animation through a WidgetAnimateUi component. The four
 * dictionaries share ItemType keys and are always added to and removed from together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class HudCollectedItemsScript : MonoBehaviour
    {
        public static HudCollectedItemsScript Instance { get; protected set; }
        [SerializeField] private Transform slabsParent;
        [SerializeField] private IconTextSlabScript slabPrefab;
        protected float displayTime;
        protected float animTime;
        protected float animScale;

        protected Dictionary<ItemType, IconTextSlabScript> slabs = new Dictionary<ItemType, IconTextSlabScript>();
        protected Dictionary<ItemType, IconTextSlabData> datas = new Dictionary<ItemType, IconTextSlabData>();
        protected Dictionary<ItemType, float> timers = new Dictionary<ItemType, float>();
        protected Dictionary<ItemType, int> counts = new Dictionary<ItemType, int>();


        public void Initialize()
        {
            // Clears slabs, counts and timers left from an earlier session.
            slabsParent.DestroyChildren();
            slabs = new Dictionary<ItemType, IconTextSlabScript>();
            datas = new Dictionary<ItemType, IconTextSlabData>();
            timers = new Dictionary<ItemType, float>();
            counts = new Dictionary<ItemType, int>();
            // Display and animation settings are read from GameConfig once per Initialize.
            displayTime = GameConfig.Config.GetValue<float>("display.items-collected.display-time");
            animTime = GameConfig.Config.GetValue<float>("display.items-collected.anim-time");
            animScale = GameConfig.Config.GetValue<float>("display.items-collected.anim-scale");

            Instance = this;
        }


        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Keys are copied to an array because entries are removed inside the loop.
            foreach (var type in timers.Keys.ToArray())
            {
                // The unscaledTime argument is subtracted from each timer on every call; at zero
                // or below, the slab and every entry for that type are removed.
                if ((timers[type] -= unscaledTime) <= 0)
                {
                    timers.Remove(type);
                    datas.Remove(type);
                    Destroy(slabs[type].gameObject);
                    slabs.Remove(type);
                    counts.Remove(type);
                }
            }
        }


        public void ItemsCollected(ItemType item, int amount, WorldPosition worldPos)
        {
            if (datas.ContainsKey(item))
            {
                // Repeat collection: the count adds up, for example +3 then +2 shows "+ 5", and
                // the timer restarts at displayTime.
                counts[item] += amount;
                datas[item].SetText("+ " + counts[item]);
                slabs[item].Refresh();

                timers[item] = displayTime;

                SlabInitialized(slabs[item], worldPos);
            }
            else
            {
                var data = GameUtils.CreateIconTextSlabDataFromItem(item, "+ " + amount);
                var slab = slabPrefab.InstantiateChild<IconTextSlabScript>(slabsParent);
                // Sibling index 0 puts the newest item type first among the slabs.
                slab.transform.SetSiblingIndex(0);
                slab.Initialize(data);

                SlabInitialized(slab, worldPos);

                counts[item] = amount;
                datas[item] = data;
                slabs[item] = slab;
                timers[item] = displayTime;
            }
        }


        protected void SlabInitialized(IconTextSlabBase slab, WorldPosition worldPos)
        {
            // Without a world position no animation is played.
            if (worldPos == null)
            {
                return;
            }

            var slabRect = slab.transform as RectTransform;
            var anim = slab.gameObject.AddComponent<WidgetAnimateUi>();
            var animQueue = new Queue<WidgetAnimateUi.AnimationData>();
            animQueue.Enqueue(new WidgetAnimateUi.AnimationData(new WidgetAnimateUi.DoSomethingAnimationData(AnimateSlab())));

            anim.PerformAnimation(animQueue, SystemsManager.Instance.PubsubManager);

            // Scales the slab from animScale down to 1 over animTime. Example: with animScale 1.5
            // and animTime 0.5, at time 0.25 the factor is 0.5 and the scale is 1.25. It stops
            // early if the slab is destroyed meanwhile, because Simulate may remove it.
            IEnumerator AnimateSlab()
            {
                if (slab == null)
                {
                    yield break;
                }

                var time = animTime;

                while (time > 0)
                {
                    if (slab == null)
                    {
                        yield break;
                    }

                    var scale = Mathf.Lerp(1, animScale, time / animTime);
                    slabRect.localScale = new Vector3(scale, scale, 1);
                    time -= TimeManager.UnscaledDeltaTime;
                    yield return null;
                }

                if (slab == null)
                {
                    yield break;
                }

                slabRect.localScale = new Vector3(1, 1, 1);

                // Removes the animation component when done, so each later collection adds a fresh
                // one.
                Destroy(anim);
            }
        }
    }
}
