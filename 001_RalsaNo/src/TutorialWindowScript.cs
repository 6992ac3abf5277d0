/*
 * Shows a tutorial or mission message with an optional picture or video, objectives and rewards.
 * The mission overload merges all message texts, takes the first image and the first video, and
 * passes them to the generic overloads. The video overload plays the clip into a new render
 * texture that replaces the picture. The last overload sets the title, text, image size and
 * rewards. Pressing cancel closes the window through Update, and re-enabling the window restarts a
 * loaded clip.
 */
using System;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

namespace RalsaNo
{
    /// <summary>
    /// Window showed for new messages with tutorial goal, optional video, and rewards
    /// </summary>
    public class TutorialWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected GameObject objectivesObj;
        [SerializeField] protected HudActiveMissionScript objectivesDisplay;
        [SerializeField] protected GameObject rewardsObj;
        [SerializeField] protected IconTextAutoListScript rewardsWidget;
        [SerializeField] protected RawImage image;
        [SerializeField] protected RenderTexture videoTexture;
        [SerializeField] protected VideoPlayer videoPlayer;
        [SerializeField] protected Button continueButton;

        protected PlayerMissionType mission;


        /// <summary>
        /// This turns off the base right-click close, but Update and the continue button call Close
        /// directly.
        /// </summary>
        public override bool CanClose => false;

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Restarts playback whenever the window is enabled again with a clip still loaded.
            if(videoPlayer.clip != null)
                videoPlayer.Play();
        }

        protected void Update()
        {
            // ?. makes this a no-op while no input manager exists, and == true treats that null
            // result as not pressed.
            if (SystemsManager.Instance.InputManager?.IsKeyDown(KeyId.Cancel, true) == true)
            {
                SystemsManager.Instance.EscClickedAndNotHandled = false;
                Close();
            }
        }

        /// <summary>
        /// Show tutorial
        /// </summary>
        /// <param name="mission"></param>
        public void Initialize(PlayerMissionType mission)
        {
            this.mission = mission;
            // All message texts are joined with a blank line between them, so "A" and "B" become
            // "A\n\nB". Only the first message with an image and the first with a video supply
            // media.
            var msg = new TutorialMessageInstance()
            {
                text = String.Join("\n\n", mission.Messages.Select((x) => x.text).ToArray()),
                image = mission.Messages.Where((x) => x.image != null).FirstOrDefault()?.image,
                video = mission.Messages.Where((x) => x.video != null).FirstOrDefault()?.video,
            };

            Initialize(mission.Title, msg, mission.Rewards);
            if (objectivesDisplay != null && objectivesObj != null)
            {
                objectivesDisplay.gameObject.SetActive(true);
                objectivesDisplay.Initialize(
                    SystemsManager.Instance.PlayerMissionsSystem,
                    mission,
                    OnObjectiveClicked
                );
                objectivesDisplay.SetTitle(TextUtils.GetText("windows.journal.goals-click"));

                // The objectives panel is hidden when the mission has no objectives, though the
                // display is still initialized.
                objectivesObj.SetActive(mission.Objectives.Count > 0);
            }
        }

        public void Initialize(string title, TutorialMessageInstance msg, Inventory rewards)
        {
            // Starts as the message image and is replaced below by the video's render texture when
            // a video exists, so a video takes priority over an image.
            Texture tx = msg.image;

            //Second, video
            videoPlayer.Stop();
            // Stopped and cleared first so a clip from an earlier message does not keep playing
            // when the new message has no video.
            videoPlayer.clip = null;
            if (msg.video != null)
            {
                videoPlayer.source = VideoSource.VideoClip;
                videoPlayer.clip = msg.video;
                videoPlayer.time = 0;
                // The render texture is sized to the clip, so the image's aspect ratio follows the
                // video; 0 requests no depth buffer. A new texture is created on every call that
                // has a video.
                var mtx = new RenderTexture((int)msg.video.width, (int)msg.video.height, 0);
                videoPlayer.targetTexture = mtx;
                tx = mtx;

                Utils.DebugTime($"video size: {(int)msg.video.width},{(int)msg.video.height}");

                videoPlayer.Play();
            }


            Initialize(title, msg.text, tx, rewards);
        }

        public void Initialize(string title, string text, Texture tx, Inventory rewards)
        {
            Initialize(title);
            if (windowBase.tmTitle != null)
            {
                // The title object is hidden when the title is null or empty.
                windowBase.tmTitle.gameObject.SetActive(!String.IsNullOrEmpty(title));
            }
            this.text.text = text;
            SetImage(tx);

            // Turns off the open animation and right-click close on every initialize, overriding
            // whatever the prefab set.
            showOpenAnimation = false;
            rightClickClose = false;

            if (continueButton != null)
            {
                continueButton.SetOnClick(Close);
            }

            //Show rewards if any
            if (rewardsObj != null)
            {
                //If no rewards, only hide them
                if(rewards != null && rewards.TypesCount > 0)
                {
                    // Rewards are shown only for a non-null inventory holding at least one type;
                    // otherwise the rewards object is hidden.
                    rewardsObj.SetActive(true);
                    rewardsWidget.Initialize(rewards);
                    rewardsWidget.ResetDisplay();
                }
                else
                {
                    rewardsObj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// When an objective is clicked, we show a text status/how-to-do
        /// </summary>
        /// <param name="mission"></param>
        /// <param name="objective"></param>
        protected void OnObjectiveClicked(PlayerMissionType mission, MissionObjectiveBase objective)
        {
            SystemsManager.Instance.PlayerMissionsSystem.ShowObjectiveText(mission, objective);
        }

        /// <summary>
        /// Set texture for this panel
        /// </summary>
        /// <param name="tx"></param>
        protected void SetImage(Texture tx)
        {
            image.texture = tx;
            image.gameObject.SetActive(tx != null);
            //The image is has its height set to 0, have to change it manually
            if (tx == null)
            {
                return;
            }
            // The object must carry a LayoutElement. Height is derived from the preferred width: a
            // 1920x1080 texture gives a ratio of about 1.78, so a preferred width of 400 gives a
            // height of about 225.
            var el = image.gameObject.GetComponent<LayoutElement>();
            var ratio = (float)tx.width / tx.height;
            el.preferredHeight = el.preferredWidth / ratio;
        }
    }
}
