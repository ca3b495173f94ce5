/*
 * Keeps a static, name-keyed catalogue of loaded sound effects, each with its own volume factor,
 * and starts voices from it by name. LoadContent fills the catalogue in up to three cumulative
 * stages. The play methods look a name up, wrap the effect in a new NorroFenSound, play it flat or
 * in 3D, scale its volume and track it in soundPlayList until Update drops it once it stops
 * playing. Background music is held on its own in soundBackground. InitLocalPlayerListeners builds
 * one AudioListener per local player, and SetEarPosition moves those listeners so that 3D sounds
 * are heard relative to each local player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using LanveLio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorroFenPlayLibrary
{
    public class SvSoundPlayList
    {
        /// <summary>
        /// Pairs a loaded effect with a per-name volume factor that every play call multiplies into
        /// the final volume.
        /// </summary>
        private struct SoundListData
        {
            public SoundEffect soundEffect;
            public float fVolume;
            public SoundListData(SoundEffect soundeffect, float fvolume)
            {
                soundEffect = soundeffect;
                fVolume = fvolume;
            }
        }

        /// <summary>
        /// Maps a player index to that player's slot in listenersArray; activePlayer is true only
        /// for players that got a listener.
        /// </summary>
        private struct PlayerEarListener
        {
            public bool activePlayer;
            public int listenerIndex;
        }

        /// <summary>
        /// -1 means nothing is loaded yet. After each stage finishes, it holds the number of that
        /// stage (0, 1 or 2).
        /// </summary>
        private static int contentLoadStage = -1;
        /// <summary>
        /// Null until LoadContent runs stage 0. GetSoundCount, GetSoundIndexName and the play
        /// methods lock on it, and a lock on a null reference throws ArgumentNullException.
        /// </summary>
        private static Dictionary<string, SoundListData> soundList;
        /// <summary>
        /// Applied to SoundEffect.DistanceScale in InitLocalPlayerListeners. It sets how 3D
        /// positions are scaled into distance attenuation.
        /// </summary>
        public const float SOUNDDISTANCE_SCALE = 10.0f;
        /// <summary>
        /// Holds every voice started through the play methods until Update prunes it or
        /// ClearAllSounds stops it. The background voice is never added here.
        /// </summary>
        private static List<NorroFenSound> soundPlayList = new List<NorroFenSound>();
        public static NorroFenSound soundBackground;
        /// <summary>
        /// Global multipliers, from 0.5 by default. They are read at the moment a sound starts, so
        /// a later change does not affect voices already playing.
        /// </summary>
        public static float volumeSoundBackground = 0.5f;
        public static float volumeSoundEffect = 0.5f;
        public static AudioListener[] listenersArray;
        /// <summary>
        /// Four slots, indexed directly by NorroFenPlayer.playerIndex, so that index must be 0 to
        /// 3.
        /// </summary>
        private static PlayerEarListener[] earListener = new PlayerEarListener[4];
        private static void AddSoundToList(ContentManager content, string soundName, string strContentName)
        {
            AddSoundToList(content,soundName, strContentName, 1.0f);
        }
        /// <summary>
        /// A repeated soundName overwrites the earlier entry. Different names may load the same
        /// content path, as menu_select and button_select do.
        /// </summary>
        private static void AddSoundToList(ContentManager content, string soundName, string strContentName, float fVolume)
        {
            SoundListData s = new SoundListData(NorroFenLib.LoadSoundThreadSafe(content, strContentName), fVolume);

            lock (soundList)
            {
                soundList[soundName] = s;
                // The indexer returns a copy of the struct, but soundEffect is a reference, so
                // this sets Name on the stored effect itself.
                soundList[soundName].soundEffect.Name = soundName;
            }
        }

        public static Int32 GetSoundCount()
        {
            Int32 soundcount;
            lock (soundList)
            {
                soundcount = soundList.Count;
            }
            return soundcount;
        }

        /// <summary>
        /// soundIndex must be from 0 to GetSoundCount() - 1; outside that range ElementAt throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static String GetSoundIndexName(Int32 soundIndex)
        {
            String soundname;
            lock (soundList)
            {
                soundname = soundList.Keys.ElementAt(soundIndex);
            }
            return soundname;
        }

        /// <summary>
        /// Stages are cumulative and run in order. A stage runs only if it is higher than
        /// contentLoadStage and lower than loadStage. For example, a first call with loadStage 2
        /// runs stages 0 and 1 and leaves contentLoadStage at 1. A later call with loadStage 3 then
        /// runs only stage 2. Calling again with the same loadStage does nothing.
        /// </summary>
        public static void LoadContent(ContentManager content, int loadStage)
        {
            if (contentLoadStage < 0 && contentLoadStage < loadStage)
            {
                // Stage 0 creates the dictionary, so every later stage and every lookup depends on
                // it having run.
                soundList = new Dictionary<string, SoundListData>();

                AddSoundToList(content, "title_bkg", "SoundBkg/fenrabex_intro_sound");

                contentLoadStage = 0;
            }
            // Menu music and menu feedback sounds. The three sound effects here get a 0.6 volume
            // factor.
            if (contentLoadStage < 1 && contentLoadStage < loadStage)
            {
                AddSoundToList(content, "menu_bkg", "SoundBkg/menu_bkg_music");
                AddSoundToList(content, "menu_focus", "SoundEffect/menu_scroll", 0.6f);
                AddSoundToList(content, "menu_select", "SoundEffect/menu_select", 0.6f);
                AddSoundToList(content, "button_select", "SoundEffect/menu_select", 0.6f);

                contentLoadStage = 1;
            }
            // The largest stage: level music, weapon, explosion, footstep and match-result sounds.
            // Several keys share one asset, such as area51_bkg with chimera_bkg and no_magasin
            // with no_ammo.
            if (contentLoadStage < 2 && contentLoadStage < loadStage)
            {
                //game background music
                AddSoundToList(content, "bunge_bkg", "SoundBkg/bird_bunge_bkg_music");
                AddSoundToList(content, "freight_bkg", "SoundBkg/crows_freight_bkg_music");
                AddSoundToList(content, "pripyat_bkg", "SoundBkg/wind_pripyat_bkg_music");
                AddSoundToList(content, "chimera_bkg", "SoundBkg/wind_chimera_bkg_music");

                AddSoundToList(content, "area51_bkg", "SoundBkg/wind_chimera_bkg_music");
                AddSoundToList(content, "donarium_bkg", "SoundBkg/jungle_birds_music");

                //night levels
                AddSoundToList(content, "bunge_night_bkg", "SoundBkg/horrormusic_bunge", 0.7f);
                AddSoundToList(content, "area51_night_bkg", "SoundBkg/horror13_area51", 0.7f);
                AddSoundToList(content, "donarium_night_bkg", "SoundBkg/darkmystery_tempel", 0.7f);

                //weapon sound
                AddSoundToList(content, "pistol_shot", "SoundGame/pistol_shot");
                AddSoundToList(content, "revolver_shot", "SoundGame/revolver_shot");
                AddSoundToList(content, "sniper_shot", "SoundGame/sniper_shot");
                AddSoundToList(content, "hecate_shot", "SoundGame/hecate_shot", 0.6f);
                AddSoundToList(content, "bmcr_shot", "SoundGame/bmcr_shot", 0.6f);
                AddSoundToList(content, "shotgun_shot", "SoundGame/shotgun_shot");
                AddSoundToList(content, "rifle_shot", "SoundGame/rifle_shot");
                AddSoundToList(content, "l96_shot", "SoundGame/l96_shot");

                AddSoundToList(content, "pistol_reload", "SoundGame/pistol_reload");
                AddSoundToList(content, "revolver_reload", "SoundGame/revolver_reload");
                AddSoundToList(content, "sniper_reload", "SoundGame/sniper_reload");
                AddSoundToList(content, "hecate_reload", "SoundGame/hecate_reload");
                AddSoundToList(content, "bmcr_reload", "SoundGame/bmcr_reload");
                AddSoundToList(content, "shotgun_reload", "SoundGame/shotgun_reload");
                AddSoundToList(content, "rifle_reload", "SoundGame/rifle_reload");
                AddSoundToList(content, "l96_reload", "SoundGame/l96_reload");

                AddSoundToList(content, "hitmark", "SoundGame/hitmark");
                AddSoundToList(content, "rankup", "SoundGame/rankup");

                AddSoundToList(content, "change_item", "SoundGame/changeobjsound");
                AddSoundToList(content, "no_ammo", "SoundGame/no_ammo");
                AddSoundToList(content, "no_magasin", "SoundGame/no_ammo");
                AddSoundToList(content, "equip", "SoundGame/equip");
                AddSoundToList(content, "throw", "SoundGame/throw");
                
                AddSoundToList(content, "alienshipengine", "SoundGame/alienshipengine");
                AddSoundToList(content, "alienlasershoot", "SoundGame/alienlasershoot");
                AddSoundToList(content, "spaceshipbig", "SoundGame/spaceshipbig");
                AddSoundToList(content, "spaceshipbig2", "SoundGame/spaceshipbig2");
                AddSoundToList(content, "spaceshipbig_down", "SoundGame/spaceshipbig_down");
                AddSoundToList(content, "explosion1", "SoundGame/explosion1");
                AddSoundToList(content, "explosion2", "SoundGame/explosion2");
                AddSoundToList(content, "explosion3", "SoundGame/explosion3");
                AddSoundToList(content, "explosion_large1", "SoundGame/explosion_large_variant1", 0.9f);
                AddSoundToList(content, "explosion_large2", "SoundGame/explosion_large_variant2", 0.9f);
                AddSoundToList(content, "explosion_medium1", "SoundGame/explosion_medium_variant1");
                AddSoundToList(content, "explosion_medium2", "SoundGame/explosion_medium_variant2");
                AddSoundToList(content, "explosion_medium3", "SoundGame/explosion_medium_variant3");
                AddSoundToList(content, "siren", "SoundGame/siren", 0.5f);
                AddSoundToList(content, "jetsound", "SoundGame/jetsound");
                AddSoundToList(content, "dropbomb", "SoundGame/dropbomb");

                AddSoundToList(content, "crow", "SoundGame/crow", 0.4f);
                
                AddSoundToList(content, "concrete_step1", "SoundGame/Footstep_Concrete_01", 0.3f);
                AddSoundToList(content, "concrete_step2", "SoundGame/Footstep_Concrete_02", 0.3f);
                AddSoundToList(content, "concrete_step3", "SoundGame/Footstep_Concrete_03", 0.3f);
                AddSoundToList(content, "concrete_step4", "SoundGame/Footstep_Concrete_04", 0.3f);
                AddSoundToList(content, "concrete_step5", "SoundGame/Footstep_Concrete_05", 0.3f);
                AddSoundToList(content, "dirt_step1", "SoundGame/fs_general_dirt_01", 0.2f);
                AddSoundToList(content, "dirt_step2", "SoundGame/fs_general_dirt_02", 0.2f);
                AddSoundToList(content, "dirt_step3", "SoundGame/fs_general_dirt_03", 0.2f);
                AddSoundToList(content, "dirt_step4", "SoundGame/fs_general_dirt_04", 0.2f);

                AddSoundToList(content, "match_won", "SoundGame/match_won", 0.5f);
                AddSoundToList(content, "match_lost", "SoundGame/match_lost", 0.6f);

                contentLoadStage = 2;
            }
        }

        /// <summary>
        /// Stops each tracked voice immediately, then empties the list. soundBackground is not in
        /// the list, so it keeps playing.
        /// </summary>
        public static void ClearAllSounds()
        {
            lock (soundPlayList)
            {
                foreach (NorroFenSound sound in soundPlayList)
                    sound.StopSound();
                soundPlayList.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the listeners from scratch. The first pass counts local players so that
        /// listenersArray has exactly one entry per local player; the second pass fills it. For
        /// example, local players with playerIndex 0 and 2 give an array of length 2, with
        /// earListener[0].listenerIndex 0 and earListener[2].listenerIndex 1.
        /// </summary>
        public static void InitLocalPlayerListeners(List<NorroFenPlayer> playerList)
        {
            int pos = 0;
            int count = 0;

            // Clearing every slot first means a player who is no longer local loses their listener
            // mapping.
            for (int i = 0; i < earListener.Count(); i++)
            {
                earListener[i].activePlayer = false;
            }


            lock (playerList)
            {
                foreach (NorroFenPlayer player in playerList)
                {
                    if (player.playerType == PLAYERTYPE.LOCAL)
                        count++;
                }
                listenersArray = new AudioListener[count];

                foreach (NorroFenPlayer player in playerList)
                {
                    if (player.playerType == PLAYERTYPE.LOCAL)
                    {
                        // playerIndex is used directly as an index into earListener, so a value
                        // outside 0 to 3 throws IndexOutOfRangeException.
                        earListener[player.playerIndex].activePlayer = true;
                        earListener[player.playerIndex].listenerIndex = pos;
                        listenersArray[pos] = new AudioListener();
                        listenersArray[pos].Up = Vector3.Up;
                        listenersArray[pos].Velocity = Vector3.Zero;
                        listenersArray[pos].Position = Vector3.Zero;
                        listenersArray[pos].Forward = Vector3.Forward;

                        pos++;
                    }
                }
            }
            SoundEffect.DistanceScale = SOUNDDISTANCE_SCALE;
            // A scale of 0 turns off Doppler pitch shifting; emitters and listeners here also have
            // zero velocity.
            SoundEffect.DopplerScale = 0.0f;
        }

        public static void SetEarPosition(int playerIndex, Vector3 earPosition, Vector3 earLookingAt)
        {
            // Players without an active slot have no listener, so their calls move nothing.
            if(listenersArray!=null && listenersArray.Length>0 && earListener[playerIndex].activePlayer)
            {
                // This converts the player's fixed slot into the player's position in the compact
                // listener array.
                int arrayIndex = earListener[playerIndex].listenerIndex;
                listenersArray[arrayIndex].Position = earPosition;
                // earLookingAt is stored as the listener's Forward vector, so it acts as a
                // direction and not as a target point.
                listenersArray[arrayIndex].Forward = earLookingAt;
            }
        }

        /// <summary>
        /// Plays at full call volume with Xpos 0, which takes the non-3D path.
        /// </summary>
        public static NorroFenSound PlaySoundEffektPlayList(String soundName)
        {
            return PlaySoundEffektPlayList(soundName, 1.0f, 0.0f);
        }

        /// <summary>
        /// An Xpos of 0 always plays flat. Any other value places the sound on the X axis at (Xpos,
        /// 0, 0), but only if listeners exist. Both paths play once without looping. Returns null
        /// if the name is unknown or if starting the sound throws. Both locks are taken in the same
        /// order, soundPlayList before soundList, as in every method that holds both.
        /// </summary>
        public static NorroFenSound PlaySoundEffektPlayList(String soundName, float fVolume, float Xpos)
        {
            lock (soundPlayList)
            lock (soundList)
            {
                if (soundList.ContainsKey(soundName))
                {
                    try
                    {
                        NorroFenSound sound = new NorroFenSound(soundList[soundName].soundEffect);
                        if (listenersArray != null && Xpos != 0)
                        {
                            Vector3 soundPosition = new Vector3(Xpos, 0f, 0f);
                            sound.PlaySoundEffect3D(ref soundPosition, false);
                        }
                        else
                        {
                            sound.PlaySoundEffect(false);
                        }
                        // Final volume is the call volume times volumeSoundEffect times the
                        // per-name factor. For example, menu_focus at a call volume of 1 gives 1 ×
                        // 0.5 × 0.6 = 0.3. SetVolume then clamps the result to 0 to 1.
                        sound.SetVolume(fVolume * volumeSoundEffect * soundList[soundName].fVolume);
                        soundPlayList.Add(sound);
                        return sound;
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Whenever listeners exist, the sound always plays in 3D at soundPos, including at the
        /// origin. The flat path is used only when InitLocalPlayerListeners has not run.
        /// </summary>
        public static NorroFenSound PlaySoundEffektPlayList(String soundName, float fVolume, Vector3 soundPos)
        {
            lock (soundPlayList)
            lock (soundList)
            {
                if (soundList.ContainsKey(soundName))
                {
                    try
                    {
                        NorroFenSound sound = new NorroFenSound(soundList[soundName].soundEffect);
                        if (listenersArray != null)
                        {
                            sound.PlaySoundEffect3D(ref soundPos, false);
                        }
                        else
                        {
                            sound.PlaySoundEffect(false);
                        }
                        float balancedVolume = fVolume * volumeSoundEffect * soundList[soundName].fVolume;
                        balancedVolume = MathHelper.Clamp(balancedVolume, 0f, 1f);
                        sound.SetVolume(balancedVolume);
                        soundPlayList.Add(sound);
                        return sound;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A looped voice keeps the Playing state, so Update never prunes it. It stays in
        /// soundPlayList until StopSound or ClearAllSounds stops it.
        /// </summary>
        public static NorroFenSound PlaySoundEffektPlayListLooped(String soundName, float fVolume, Vector3 soundPos,bool looped)
        {
            lock (soundPlayList)
            lock (soundList)
            {
                if (soundList.ContainsKey(soundName))
                {
                    try
                    {
                        NorroFenSound sound = new NorroFenSound(soundList[soundName].soundEffect);
                        if (listenersArray != null)
                        {
                            sound.PlaySoundEffect3D(ref soundPos, looped);
                        }
                        else
                        {
                            sound.PlaySoundEffect(looped);
                        }
                        float balancedVolume = fVolume * volumeSoundEffect * soundList[soundName].fVolume;
                        balancedVolume = MathHelper.Clamp(balancedVolume, 0f, 1f);
                        sound.SetVolume(balancedVolume);
                        soundPlayList.Add(sound);
                        return sound;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            return null;
        }

        public static void PlaySoundBackground(String soundName)
        {
            PlaySoundBackground(soundName, 1.0f);
        }

        /// <summary>
        /// Replaces the soundBackground reference with a new looping voice scaled by
        /// volumeSoundBackground. It is not tracked in soundPlayList, so it can be stopped only
        /// through soundBackground.
        /// </summary>
        public static void PlaySoundBackground(String soundName, float fVolume)
        {
            lock (soundList)
            if (soundList.ContainsKey(soundName))
            {
                try
                {
                    soundBackground = new NorroFenSound(soundList[soundName].soundEffect);
                    soundBackground.PlaySoundBkg();
                    soundBackground.SetVolume(fVolume * volumeSoundBackground * soundList[soundName].fVolume);
                }
                catch (Exception ex)
                {
                }
            }
        }

        public static void PlaySoundBackgroundNotLooped(String soundName)
        {
            PlaySoundBackgroundNotLooped(soundName, 1.0f);
        }

        /// <summary>
        /// Same as PlaySoundBackground, but the track plays once. When it ends it stays referenced
        /// by soundBackground, because no pruning applies to it.
        /// </summary>
        public static void PlaySoundBackgroundNotLooped(String soundName, float fVolume)
        {
            lock (soundList)
            if (soundList.ContainsKey(soundName))
            {
                try
                {
                    soundBackground = new NorroFenSound(soundList[soundName].soundEffect);
                    soundBackground.PlaySoundBkgNotLooped();
                    soundBackground.SetVolume(fVolume * volumeSoundBackground * soundList[soundName].fVolume);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Removal happens in a second loop because changing the list inside the first foreach
        /// would throw InvalidOperationException.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            List<NorroFenSound> soundRemoveList = new List<NorroFenSound>();
            lock (soundPlayList)
            {
                foreach (NorroFenSound sound in soundPlayList)
                {
                    // Any state other than Playing counts as finished, so paused voices are also
                    // dropped from the list, although their instances are not stopped.
                    if (!sound.SoundPlaying())
                    {
                        soundRemoveList.Add(sound);
                    }
                }
                foreach (NorroFenSound sound in soundRemoveList)
                {
                    soundPlayList.Remove(sound);
                }
            }
        }
    }
}
