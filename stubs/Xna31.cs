// Stand-in for two XNA 3.1 members that MonoGame dropped and Game1 calls: SoundEffect.Play with a
// loop flag, which returns the instance it plays, and GameTime.TotalRealTime.
using System;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework
{
    public static class Xna31
    {
        extension(SoundEffect soundEffect)
        {
            public SoundEffectInstance Play(float volume, float pitch, float pan, bool loop)
            {
                SoundEffectInstance instance = soundEffect.CreateInstance();
                instance.Volume = volume;
                instance.Pitch = pitch;
                instance.Pan = pan;
                instance.IsLooped = loop;
                instance.Play();
                return instance;
            }
        }

        extension(GameTime gameTime)
        {
            /// <summary>
            /// The time since start. Game1 runs with a variable time step, so game time is real time.
            /// </summary>
            public TimeSpan TotalRealTime => gameTime.TotalGameTime;
        }
    }
}
