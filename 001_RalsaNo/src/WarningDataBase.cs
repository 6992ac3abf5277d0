using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Dwindling item warning
    /// </summary>
    public class DwindlingItemWarningData : WarningDataBase
    {
        /// <summary>
        /// This class warns when, at the current smoothed consumption rate, an item's stock will
        /// run out within a set time range.
        /// </summary>
        protected GlobalStorageSystem globalStorage;
        protected IReadOnlyInventory inventory;
        protected EconomyBalanceSystem balanceSystem;

        protected List<DwindlingConfig> configs;

        /// <summary>
        /// This holds one moving average of the balance per configured item, starting at 0.
        /// </summary>
        protected Dictionary<ItemType, float> averageDelta;
        protected float onTimeout;
        protected bool wasOn;

        protected string messageId;

        public class DwindlingConfig
        {
            public ItemType itemType;
            public float maxTimeRemaining;
            public float minTimeRemaining;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">The key of the warning</param>
        /// <param name="configs">The items config of this warning</param>
        /// <param name="messageId">The message id</param>
        /// <param name="icon">The icon for this warning</param>
        /// <param name="missionToLaunch">The mission to launch</param>
        public DwindlingItemWarningData(GlobalStorageSystem globalStorage, IReadOnlyInventory inventory, EconomyBalanceSystem balanceSystem, string key, List<DwindlingConfig> configs, string messageId, string icon, PlayerMissionType missionToLaunch) : base(key, Utils.GetSprite("Sprites/UI", icon), null, null)
        {
            this.globalStorage = globalStorage;
            this.inventory = inventory;
            this.balanceSystem = balanceSystem;
            this.MissionToLaunch = missionToLaunch;

            this.configs = configs;
            this.averageDelta = new Dictionary<ItemType, float>();
            foreach (DwindlingConfig cfg in configs)
            {
                // Listing an item twice only keeps one average, but that item is then updated
                // twice per frame.
                this.averageDelta[cfg.itemType] = 0;
            }
            this.messageId = messageId;
        }

        public override bool IsWarningActive()
        {
            bool val = IsWarningActiveWithoutTimeout();
            // The timeout keeps the warning active for one cycle after the condition first becomes
            // true, so a brief dip still shows.
            onTimeout -= SystemsManager.Instance.TimeManager.simulationFrameTime;
            if (val && !wasOn)
            {
                // The timeout restarts only on an off-to-on change; while the condition stays
                // true, the timeout keeps running down below zero.
                onTimeout = GameConfig.CycleTimeInSeconds;
            }
            wasOn = val;

            return onTimeout > 0 || val;
        }

        protected bool IsWarningActiveWithoutTimeout()
        {
            Dictionary<ItemType, float> itemToRemainingTime = new Dictionary<ItemType, float>();
            // This is an exponential moving average whose weight is the frame's share of a cycle.
            // For example, a 0.1 s frame in a 10 s cycle gives a weight of 0.01, so about 99% of
            // the old average is kept.
            float timeRatio = SystemsManager.Instance.TimeManager.simulationFrameTime / GameConfig.CycleTimeInSeconds;

            // Check inventory
            foreach (DwindlingConfig itemConfig in configs)
            {
                // Get delta values
                float goodBalance = balanceSystem.GetBalance(itemConfig.itemType);
                float deltaAvg = averageDelta[itemConfig.itemType];

                // Save weighed average
                float newDelta = deltaAvg - deltaAvg * timeRatio + goodBalance * timeRatio;
                averageDelta[itemConfig.itemType] = newDelta;

                // A zero or rising average means the item is not running low, and skipping it also
                // avoids dividing by zero.
                if (newDelta > 0)
                {
                    continue;
                }

                // Calculate the time remaining
                float timeRemaining = (globalStorage.GlobalInventory.GetItemCount(itemConfig.itemType) + inventory.GetItemCount(itemConfig.itemType)) / -newDelta * GameConfig.CycleTimeInSeconds;
                // The lower bound is exclusive and the upper bound inclusive, so an item at
                // exactly minTimeRemaining is left out.
                if (timeRemaining <= itemConfig.maxTimeRemaining && timeRemaining > itemConfig.minTimeRemaining)
                {
                    itemToRemainingTime[itemConfig.itemType] = timeRemaining;
                }
            }

            // Check if we need to show the warning
            if (itemToRemainingTime.Count > 0)
            {
                // The texts are rewritten and listeners are told every frame that the warning
                // holds, even if nothing changed.
                SetWarning(itemToRemainingTime);
            }

            // The averages are updated on every call, so this has to be called once per simulation
            // frame to keep the smoothing correct.
            return itemToRemainingTime.Count > 0;
        }

        protected void SetWarning(Dictionary<ItemType, float> itemToRemainingTime)
        {
            Hover = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.hover", messageId, GetItemsAndRemainingText(itemToRemainingTime));
            Text = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.text", messageId, itemToRemainingTime.Count);
            TriggerOnUpdated();
        }

        protected string GetItemsAndRemainingText(Dictionary<ItemType, float> itemToRemainingTime)
        {
            MyStringBuilder builder = new MyStringBuilder();
            foreach (KeyValuePair<ItemType, float> kvp in itemToRemainingTime)
            {
                // Remaining times are shown in seconds with two decimals.
                builder.AddTextNextLine(kvp.Key.Name + ": " + kvp.Value.ToString("0.00"));
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Generic Warning
    /// </summary>
    public class GenericWarningData : WarningDataBase
    {
        protected Func<GenericWarningData, bool> doCheckWarning;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">The key of the warning</param>
        /// <param name="icon">The icon for this warning</param>
        /// <param name="text">The text for this warning</param>
        /// <param name="hover">The hover for this warning</param>
        /// <param name="doCheckWarning">Whether to check the warning</param>
        /// <param name="sound">The warning sound</param>
        public GenericWarningData(string key, Sprite icon, string text, string hover, Func<GenericWarningData, bool> doCheckWarning, string sound = "warning-normal") : base(key, icon, text, hover, sound)
        {
            this.doCheckWarning = doCheckWarning;
        }

        public override bool IsWarningActive()
        {
            // The check is given this warning so it can change its own text, icon or hover through
            // the public setters.
            return doCheckWarning(this);
        }
    }

    /// <summary>
    /// This warns when global storage for one item type exceeds its limit; the key is "capacity_"
    /// plus the item key, so each item type has one warning.
    /// </summary>
    public class GlobalCapacityWarningData : WarningDataBase
    {
        protected GlobalStorageSystem globalStorage;
        protected ItemType itemType;
        protected bool isSetToExceeded;
        protected int maxAmount;
        protected string messageIdCapacityReached;
        protected string messageIdCapacityExceeded;

        private Sprite iconCapacityReached;
        private Sprite iconCapacityExceeded;

        public bool allowExceed = true;
        public bool allowReached = true;

        protected bool first = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="itemType">The item type of this warning</param>
        /// <param name="messageIdCapacityReached">The id for capacity reached message</param>
        /// <param name="messageIdCapacityExceeded">The id for capacity exceeded message</param>
        /// <param name="iconCapacityReached">The icon for the capacity reached</param>
        /// <param name="iconCapacityExceeded">The icon for the capacity exceeded </param>
        public GlobalCapacityWarningData(GlobalStorageSystem globalStorage, ItemType itemType, int maxAmount, string messageIdCapacityReached, string messageIdCapacityExceeded, string iconCapacityReached, string iconCapacityExceeded, string sound = "warning-normal") : base("capacity_" + itemType.Key, null, null, null, sound)
        {
            this.globalStorage = globalStorage;
            this.itemType = itemType;
            this.maxAmount = maxAmount;
            this.iconCapacityReached = ResourceLoader<Sprite>.GetResource("Sprites/UI", iconCapacityReached);
            this.iconCapacityExceeded = ResourceLoader<Sprite>.GetResource("Sprites/UI", iconCapacityExceeded);
            this.messageIdCapacityReached = messageIdCapacityReached;
            this.messageIdCapacityExceeded = messageIdCapacityExceeded;
        }

        public override bool IsWarningActive()
        {
            if (globalStorage.IsExceededCapacity(itemType))
            {
                // The call passes max and have into SetToExceeded, whose parameters are (max,
                // have), so the text format receives them in that order.
                int max = globalStorage.GetGlobalLimit(itemType);
                int have = globalStorage.GlobalInventory.GetItemCount(itemType);
                SetToExceeded(max, have);
                return true;
            }

            return false;
        }

        protected void SetToReached(int max, int have)
        {
            Icon = iconCapacityReached;
            Hover = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.hover", messageIdCapacityReached, max, have);
            Text = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.text", messageIdCapacityReached, max, have);
            isSetToExceeded = false;
            first = false;
            TriggerOnUpdated();
        }

        protected void SetToExceeded(int max, int have)
        {
            Icon = iconCapacityExceeded;
            Hover = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.hover", messageIdCapacityExceeded, max, have);
            Text = TextUtils.GetTextFromKeyAndId("hud.warnings.{0}.text", messageIdCapacityExceeded, max, have);
            isSetToExceeded = true;
            first = false;
            TriggerOnUpdated();
        }
    }

    public abstract class WarningDataBase : IWarningData, IIconTextSlabData
    {
        /// <summary>
        /// Listeners are told when the displayed icon, text or hover changes.
        /// </summary>
        public event Action onUpdated;

        /// <summary>
        /// The identifying key of this warning
        /// </summary>
        public string Key
        {
            get;
            protected set;
        }

        /// <summary>
        /// The icon of this warning
        /// </summary>
        public Sprite Icon
        {
            get;
            protected set;
        }

        /// <summary>
        /// The hover text to display
        /// </summary>
        public string Hover
        {
            get;
            protected set;
        }

        /// <summary>
        /// Text to display on the slab
        /// </summary>
        public string Text
        {
            get;
            protected set;
        }

        /// <summary>
        /// The mission to launch
        /// </summary>
        public PlayerMissionType MissionToLaunch
        {
            get; set;
        }

        /// <summary>
        /// Whether to show the splash
        /// </summary>
        public bool ShowSplash
        {
            get;
            protected set;
        }

        /// <summary>
        /// The warning sound
        /// </summary>
        public string WarningSound
        {
            get;
            protected set;
        }

        /// <summary>
        /// The bg color
        /// </summary>
        public Color BgColor
        {
            get;
            protected set;
        }

        /// <summary>
        /// Whether this is blinking or not
        /// </summary>
        public bool IsBlinking
        {
            get;
            protected set;
        }

        /// <summary>
        /// Whether this warning is a notification or not
        /// </summary>
        public bool IsNotification
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">The key of the warning</param>
        /// <param name="icon">The icon for this warning</param>
        /// <param name="text">The message for the text box on the warning slab</param>
        /// <param name="hover">The message for the hover on the warning slab</param>
        /// <param name="sound">The warning sound</param>
        public WarningDataBase(string key, Sprite icon, string text, string hover, string sound = "warning-normal")
        {
            Key = key;
            Icon = icon;
            Hover = hover;
            Text = text;
            WarningSound = sound;
            ShowSplash = true;
            // Fully transparent black is the default background.
            BgColor = new Color(0, 0, 0, 0);
            IsBlinking = false;
            IsNotification = false;
        }

        /// <summary>
        /// Whether the condition for this warning is in place
        /// </summary>
        abstract public bool IsWarningActive();

        public void SetBgColor(Color color)
        {
            BgColor = color;
        }

        public void SetBlinking(bool val)
        {
            IsBlinking = val;
        }

        public string GetDisplayText()
        {
            return Text;
        }

        public void SetSprite(Sprite icon)
        {
            // The setters do nothing when the value is unchanged, so listeners are only told about
            // real changes.
            if (Icon == icon)
            {
                return;
            }

            Icon = icon;
            TriggerOnUpdated();
        }

        public void SetHover(string hover)
        {
            if (Hover == hover)
            {
                return;
            }

            Hover = hover;
            TriggerOnUpdated();
        }

        public void SetText(string text)
        {
            if (Text == text)
            {
                return;
            }

            Text = text;
            TriggerOnUpdated();
        }

        public void SetShowSplash(bool showSplash)
        {
            ShowSplash = showSplash;
        }

        protected void TriggerOnUpdated()
        {
            onUpdated?.Invoke();
        }
    }
}
