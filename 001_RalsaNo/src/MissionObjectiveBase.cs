/*
 * Base for tutorial mission objectives. The constructor derives the text key, the hover-message
 * format and the image-name format from the config path and key. Subclasses then call SetTexts
 * with their format arguments to build the display text and the tutorial messages. The mission
 * flow calls StepStarted and StepEnded around the frames in which it polls IsObjectiveComplete.
 */
using Infrastructure;

namespace RalsaNo
{
    public abstract class MissionObjectiveBase
    {
        protected string textKey;
        protected string hoverFormat;
        protected string imagesFormat;
        public string Text { get; protected set; }
        public string Key { get; protected set; }
        public TutorialMessageInstance[] Messages { get; protected set; }
        public MessageSet ObjectiveStartMessages { get; protected set; }

        public MissionObjectiveBase(ConfigEntity objectiveConfig)
        {
            Key = objectiveConfig.Key;
            // The mission type is the third segment counting from the end of the config path, so
            // the path needs at least three dot-separated parts. For "a.b.intro.objectives.move",
            // the type is "intro".
            string[] parts = objectiveConfig.ConfigPath.Split('.');
            string missionType = parts[parts.Length - 3];
            textKey = objectiveConfig.GetValueOrDefault(
                "text",
                $"missions.{missionType}.objectives.{objectiveConfig.Key}");
            // The "-hover{0}" suffix leaves a placeholder that MessageSet fills with numbers to
            // find the hover texts. It is based on the same "text" override as the main text key.
            hoverFormat = objectiveConfig.GetValueOrDefault(
                    "text",
                    $"missions.{missionType}.objectives.{objectiveConfig.Key}") + "-hover{0}";
            // The doubled braces give a literal {0} in the result, so image names can later be
            // numbered the same way.
            imagesFormat = $"mission_{missionType}_{objectiveConfig.Key}{{0}}";

            ObjectiveStartMessages = new MessageSet(hoverFormat, true);
        }

        public abstract bool IsObjectiveComplete(float deltaTime, float unscaledTime);

        public virtual void StepStarted()
        {

        }

        public virtual void StepEnded()
        {
        }

        /// <summary>
        /// The shown subclasses call this once from their constructors. Until then, Text and
        /// Messages stay null.
        /// </summary>
        protected void SetTexts(params object[] data)
        {
            Text = TextUtils.FormatHighlight(TextUtils.GetText(textKey, data), "#85E29B");
            Messages = TutorialMessageInstance.CreateSet(hoverFormat, imagesFormat, "Tutorial", data);
        }
    }
}
