using System;

namespace TWS_Context
{
    /// <summary>
    /// Small helpers of the server context.
    /// </summary>
    public static class CHelps
    {
        //fonctions publiques
        //--------------------------------------------------------
        /// <summary>
        /// True when the text is a guid (any of the formats Guid.TryParse reads).
        /// </summary>
        public static bool IsGuid(string text)
        {
            Guid guid;
            return !string.IsNullOrWhiteSpace(text) && Guid.TryParse(text, out guid);
        }
    }
}
