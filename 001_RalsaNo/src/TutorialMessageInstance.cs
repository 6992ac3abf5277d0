/*
 * Builds the pages of a tutorial message: text from a message set formatted with the given data,
 * plus an image and a video loaded by the same name from the matching Textures and Videos folders.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.Video;

namespace RalsaNo
{
public class TutorialMessageInstance
{
    public string text;
    public Texture2D image;
    public VideoClip video;

    public static TutorialMessageInstance[] CreateSet(string textKeyFormat, string imgNameFormat, string folderName,
        params object[] data)
    {
        var set = new MessageSet(textKeyFormat, true);
        var msgs = set.GetMessages(data);
        
        var insts = new TutorialMessageInstance[msgs.Length];
        for (int i = 0; i < msgs.Length; i++)
        {
            // Names are one-based: with the format "step{0}", page 0 loads "step1" and page 1
            // loads "step2".
            var imgName = string.Format(imgNameFormat, i + 1);
            var texture = ResourceLoader<Texture2D>.GetResource($"Textures/{folderName}", imgName, true);
            var video = ResourceLoader<VideoClip>.GetResource($"Videos/{folderName}", imgName, true);
            insts[i] = new TutorialMessageInstance()
            {
                text = msgs[i],
                image = texture,
                video = video
            };
        }

        return insts;
    }
}
}
