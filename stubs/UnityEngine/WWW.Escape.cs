// Part of the Unity engine stand-in: the URL decoding of UnityEngine.WWW.
using System;

namespace UnityEngine
{
    public partial class WWW
    {
        /// <summary>Decodes %XX escapes and '+' (a space), as Unity does.</summary>
        public static string UnEscapeURL(string s)
        {
            return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
