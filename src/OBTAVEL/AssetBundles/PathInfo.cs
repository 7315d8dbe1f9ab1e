using static Languages;
using System;
using UnityEngine;

namespace OBTAVEL.AssetBundles
{
    /// <summary>
    /// Where a bundle lies: prefix (folder or web address of the platform's bundles) + "/" +
    /// language + postfix, e.g. ".../Android/English.locale"; no language part for Language.None.
    /// </summary>
    [Serializable]
    public class PathInfo
    {
        public string prefix;
        public string postfix;

        /// <param name="remote">False: the bundles shipped in StreamingAssets/platform; true: the
        /// prefix is left for the server address.</param>
        public PathInfo(string postfix, bool remote)
        {
            this.prefix = remote ? string.Empty : Application.streamingAssetsPath + "/" + GetPlatformFolderName();
            this.postfix = postfix;
        }

        public PathInfo(string prefix, string postfix)
        {
            this.prefix = prefix;
            this.postfix = postfix;
        }

        public string Path(Language language)
        {
            return prefix + "/" + (language == Language.None ? string.Empty : language.ToString()) + postfix;
        }

        /// <summary>
        /// The folder the bundles of the running platform are built to.
        /// </summary>
        public static string GetPlatformFolderName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                default:
                    return "Linux";
            }
        }

        public override bool Equals(object obj)
        {
            PathInfo other = obj as PathInfo;
            return other != null && other.prefix == prefix && other.postfix == postfix;
        }

        public override int GetHashCode()
        {
            return (prefix + "|" + postfix).GetHashCode();
        }

        public static bool operator ==(PathInfo a, PathInfo b)
        {
            return ReferenceEquals(a, b) || ((object)a != null && a.Equals(b));
        }

        public static bool operator !=(PathInfo a, PathInfo b)
        {
            return !(a == b);
        }
    }
}
