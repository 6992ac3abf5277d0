/*
 * Subclass of Unity UI Text with no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class MyText : Text
    {

    }
}
