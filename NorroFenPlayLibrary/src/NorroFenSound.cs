/*
 * Wraps one SoundEffect and one SoundEffectInstance created from it, so each NorroFenSound
 * controls a single voice. The instance exists only after the SoundEffect constructor or
 * LoadContent has run; the parameterless constructor leaves it null, so the play and control
 * methods need one of those first. The 3D methods build an AudioEmitter at the given point and
 * apply it against the listener array shared through SvSoundPlayList.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace NorroFenPlayLibrary
{
    public class NorroFenSound
    {
        SoundEffect soundEffect = null;
        SoundEffectInstance instanceSound;
        AudioEmitter emitter;
        AudioListener listener;

        public NorroFenSound()
        {
        }

        /// <summary>
        /// Creates the playable instance at once, so the object can be played straight away without
        /// LoadContent.
        /// </summary>
        public NorroFenSound(SoundEffect soundEffectBase)
        {
            soundEffect = soundEffectBase;
            instanceSound = soundEffect.CreateInstance();
        }

        public void LoadContent(ContentManager content, string soundContent)
        {
            // The lock covers only the content load, serialising it with any other code that locks
            // the same object; CreateInstance runs after the lock is released.
            lock(LanveLio.NorroFenLib.lockGDILoadContent)
                soundEffect = content.Load<SoundEffect>(soundContent);
            instanceSound = soundEffect.CreateInstance();
        }

        public void PlaySoundBkg()
        {
            instanceSound.IsLooped = true;
            instanceSound.Play();
        }

        public void PlaySoundBkgNotLooped()
        {
            instanceSound.IsLooped = false;
            instanceSound.Play();
        }

        public void StopSound()
        {
            // Any exception while stopping is caught and dropped, so a loop over many sounds, as
            // in ClearAllSounds, goes on to the next one.
            try
            {
                if (!instanceSound.IsDisposed)
                {
                    instanceSound.Stop(true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void PlaySoundEffect(bool looped)
        {
            instanceSound.IsLooped = looped;
            instanceSound.Play();
        }

        public void PlaySoundEffect3D(ref Vector3 object3DPos, bool looped)
        {
            emitter = new AudioEmitter();
            emitter.Position = object3DPos;
            emitter.Forward = Vector3.Forward;
            emitter.Up = Vector3.Up;
            emitter.Velocity = Vector3.Zero;
            instanceSound.Apply3D(SvSoundPlayList.listenersArray, emitter);
            instanceSound.IsLooped = looped;
            instanceSound.Play();
        }

        /// <summary>
        /// Same emitter setup as PlaySoundEffect3D but without starting playback, so a voice that
        /// is already playing can be moved.
        /// </summary>
        public void SetSound3DPos(ref Vector3 object3DPos)
        {
            emitter = new AudioEmitter();
            emitter.Position = object3DPos;
            emitter.Forward = Vector3.Forward;
            emitter.Up = Vector3.Up;
            emitter.Velocity = Vector3.Zero;
            instanceSound.Apply3D(SvSoundPlayList.listenersArray, emitter);
        }

        public void SetVolume(float fVolume)
        {
            // Clamps to the 0 to 1 range: 1.3 becomes 1, -0.2 becomes 0 and 0.45 stays 0.45.
            instanceSound.Volume = fVolume < 0 ? 0f : fVolume > 1 ? 1f : fVolume;
        }

        public void PauseSound()
        {
            instanceSound.Pause();
        }

        public void ResumeSound()
        {
            instanceSound.Resume();
        }

        public bool SoundPlaying()
        {
            return instanceSound.State == SoundState.Playing;
        }
    }
}
