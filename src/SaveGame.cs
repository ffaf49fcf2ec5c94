using System;
using Microsoft.Xna.Framework;

namespace Xbox360Game4
{
    /// <summary>
    /// Marked serializable so formatters that require the attribute can store it.
    /// </summary>
    [Serializable]
    public struct SaveGame
    {
        /// <summary>
        /// The only saved value; null in a default-constructed SaveGame.
        /// </summary>
        public string songDataString;
    }
}
