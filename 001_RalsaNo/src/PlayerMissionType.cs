/*
 * Loads a player mission definition: its localized title, links to next and prerequisite missions,
 * flags, rewards, and objectives and actions instantiated from class names in config. Prerequisite
 * objectives are stored as mission-to-index pairs, resolved through GetObjectiveIndex on the
 * referenced mission. That mission's objective list therefore has to be loaded already when this
 * one loads. Tutorial messages come from key patterns built from the mission key, and a format
 * error leaves the mission with no messages instead of failing the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RalsaNo
{
    public class PlayerMissionType : TypeBase
    {
        public string Title { get; protected set; }
        public TutorialMessageInstance[] Messages { get; protected set; }
        public List<MissionObjectiveBase> Objectives { get; protected set; }
        public List<TutorialStepActions> Actions { get; protected set; }
        public HashSet<PlayerMissionType> NextMissions { get; protected set; }
        public bool IsStartingMission { get; protected set; }
        public bool IsPopup { get; protected set; }
        public MessageSet MissionStartMessages { get; protected set; }
        public MessageSet MissionCompleteMessages { get; protected set; }
        public HashSet<PlayerMissionType> PrereqMissions { get; protected set; }
        public PlayerMissionType MilestonePrereq { get; protected set; }
        public Dictionary<PlayerMissionType, int> PrereqObjectives { get; protected set; }
        public bool IsTutorial { get; protected set; }
        public bool IsEndTutorial { get; protected set; }
        public bool IsMilestone { get; protected set; }
        public bool IsRepeating { get; protected set; }
        public Inventory Rewards { get; protected set; }

        protected override string TypeConfigKey => "playermissions";

        public PlayerMissionType() : base()
        {
        }

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Title = TextUtils.GetName("missions." + Key);
            // Overwrites the base name with the localized mission title, so Name and Title read
            // the same text.
            Name = Title;
            NextMissions = ConfigUtils.ParseSetType<PlayerMissionType>(configEntity, "next");
            IsStartingMission = configEntity.GetValueOrDefault("is-starting-mission", false);
            IsPopup = configEntity.GetValueOrDefault("popup", true);

            IsTutorial = configEntity.GetValueOrDefault("is-tutorial", false);
            IsEndTutorial = configEntity.GetValueOrDefault("tutorial-finished", false);
            IsMilestone = configEntity.GetValueOrDefault("is-milestone", false);
            IsRepeating = configEntity.GetValueOrDefault("repeating", false);
            PrereqMissions = ConfigUtils.ParseSetType<PlayerMissionType>(configEntity, "prereq-missions");
            MilestonePrereq = configEntity.GetValueOrDefault<PlayerMissionType>("milestone-prereq");
            // We need to save both the mission type and objective index
            PrereqObjectives = ConfigUtils.ParseDictionarySpecificKey<PlayerMissionType, string>(configEntity, "prereq-objectives")
                .ToDictionary(x => x.Key, x => x.Key.GetObjectiveIndex(x.Value));

            // Rewards are read from the nested "rewards.items" path.
            Rewards = GameUtils.ParseInventory(configEntity, "rewards.items");

            // The list is always created, so a mission without an "objectives" child has an empty
            // list rather than null, and GetObjectiveIndex still works on it.
            Objectives = new List<MissionObjectiveBase>();
            if (configEntity.HasChild("objectives"))
            {
                var objectivesEntity = configEntity.GetChild("objectives", false);
                foreach (var objective in objectivesEntity.GetChildEntities())
                {
                    var className = objective.GetValue<string>(InfraConfigConstants.PropertyClass);
                    // Each child's "class" value selects the objective class, whose constructor
                    // receives that child's config. The order of the children sets each
                    // objective's index.
                    var obj = Utils.InstantiateByClass<MissionObjectiveBase>(className, typeof(MissionObjectiveBase),
                        new object[] { objective });
                    Objectives.Add(obj);
                }
            }

            // Actions follow the same pattern as objectives, each one constructed from its own
            // child config.
            Actions = new List<TutorialStepActions>();
            if (configEntity.HasChild("actions"))
            {
                var actionsEntity = configEntity.GetChild("actions", false);
                foreach (var action in actionsEntity.GetChildEntities())
                {
                    var className = action.GetValue<string>(InfraConfigConstants.PropertyClass);
                    var actionInst =
                        Utils.InstantiateByClass<TutorialStepActions>(className, typeof(TutorialStepActions),
                            new object[] { action });
                    Actions.Add(actionInst);
                }
            }

            try
            {
                // For key "intro", the text keys follow "missions.intro.desc{0}" and the audio
                // keys follow "mission_intro{0}", with the {0} placeholder left for CreateSet.
                var textFormat = "missions." + Key + ".desc{0}";
                var audioFormat = "mission_" + Key + "{0}";
                Messages = TutorialMessageInstance.CreateSet(textFormat, audioFormat, "Tutorial");
            }
            catch (FormatException ex)
            {
                Debug.LogError("Incorrect format error parsing messages for mission " + Key);
                Debug.LogException(ex);
                Messages = new TutorialMessageInstance[] { };
            }
        }

        /// <summary>
        /// Returns the position of the first objective with the given key, or -1 when none matches.
        /// </summary>
        public int GetObjectiveIndex(string objectiveKey)
        {
            return Objectives.FindIndex(x => x.Key == objectiveKey);
        }
    }
}
