/*
 * Builds a list of text keys from format strings and turns them into highlighted messages. With
 * checking on, each format gets the suffixes "", "0" and "1", then 2, 3 and upward until the first
 * one that has no text. Only keys that exist in the text tables are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class MessageSet
    {
        public List<string> keys;

        public MessageSet(string format, bool checkForAdditional) : this(Utils.MakeArray(format), checkForAdditional)
        {
        }

        /// <summary>
        /// When checkForAdditional is false, the formats are stored as keys without any lookup, so
        /// keys with no text can end up in the list.
        /// </summary>
        public MessageSet(IEnumerable<string> formats, bool checkForAdditional)
        {
            keys = new List<string>();
            if (!checkForAdditional)
            {
                keys.AddRange(formats);
            }
            else
            {
                foreach (string format in formats)
                {
                    // The empty, 0 and 1 suffixes are each tried on their own, so a gap among them
                    // does not stop the search. For "a-hover{0}" with texts only for "a-hover" and
                    // "a-hover2", the keys are "a-hover" and "a-hover2".
                    CheckAndAddKey(format, "", keys);
                    CheckAndAddKey(format, "0", keys);
                    CheckAndAddKey(format, "1", keys);
                    // From 2 upward the first missing key ends the search, and the loop stops at
                    // 998. With texts for 2, 3 and 5, only 2 and 3 are kept.
                    for (int i = 2; i < 999; ++i)
                    {
                        if (!CheckAndAddKey(format, i.ToString(), keys))
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The result has one entry per key, in key order. An entry is null where the text lookup
        /// gives nothing.
        /// </summary>
        public string[] GetMessages(params object[] data)
        {
            return keys.Select((x) => {
                string text = TextUtils.GetTextOrDefault(x, null, data);
                if (text == null)
                {
                    return null;
                }

                return TextUtils.FormatHighlight(text, "#85E29B");
            }).ToArray();
        }

        protected bool CheckAndAddKey(string keyFormat, string val, List<string> result)
        {
            // The suffix takes the place of the {0} placeholder in the format.
            string key = String.Format(keyFormat, val);
            if (TextUtils.HasKey(key))
            {
                result.Add(key);
                return true;
            }

            return false;
        }
    }
}
