/*
 * Extension methods on the Sound component that look up a Music or Sound row by id and play its
 * asset. Music loops at full volume in its group, and its serial id is kept in one static field,
 * so only one track plays at a time. Sounds play once at the row's own priority and volume.
 */
using GameFramework.DataTable;
using GameFramework.Sound;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Plays sounds and music by their table ids: Sound rows (Constant.Sound) and Music rows.
    /// </summary>
    public static class SoundExtension
    {
        /// <summary>
        /// These must match the sound group names set up on the Sound component, since playback and
        /// muting go through them.
        /// </summary>
        private const string MusicGroupName = "Music";
        private const string SoundGroupName = "Sound";

        /// <summary>
        /// Serial id of the music playing, so the next PlayMusic replaces it.
        /// </summary>
        private static int? s_MusicSerialId = null;

        public static int? PlayMusic(this SoundComponent soundComponent, int musicId, object userData = null)
        {
            // The current track stops first, even when the new id turns out to be unknown, in
            // which case silence follows.
            StopMusic(soundComponent);

            IDataTable<DRMusic> dtMusic = GameEntry.DataTable.GetDataTable<DRMusic>();
            DRMusic drMusic = dtMusic.GetDataRow(musicId);
            if (drMusic == null)
            {
                Log.Warning("Can not load music '{0}' from data table.", musicId.ToString());
                return null;
            }

            PlaySoundParams playSoundParams = new PlaySoundParams();
            playSoundParams.Priority = Constant.AssetPriority.MusicAsset;
            playSoundParams.Loop = true;
            playSoundParams.VolumeInSoundGroup = 1f;
            // The serial id is kept so StopMusic, or the next PlayMusic, can stop this track.
            s_MusicSerialId = soundComponent.PlaySound(AssetUtility.GetMusicAsset(drMusic.AssetName), MusicGroupName, Constant.AssetPriority.MusicAsset, playSoundParams, null, userData);
            return s_MusicSerialId;
        }

        public static void StopMusic(this SoundComponent soundComponent)
        {
            if (!s_MusicSerialId.HasValue)
            {
                return;
            }

            soundComponent.StopSound(s_MusicSerialId.Value);
            // Clearing the id makes a second StopMusic do nothing.
            s_MusicSerialId = null;
        }

        /// <summary>
        /// An unknown id logs a warning and plays nothing. A binding entity makes the sound follow
        /// it.
        /// </summary>
        public static int? PlaySound(this SoundComponent soundComponent, int soundId, Entity bindingEntity = null, object userData = null)
        {
            IDataTable<DRSound> dtSound = GameEntry.DataTable.GetDataTable<DRSound>();
            DRSound drSound = dtSound.GetDataRow(soundId);
            if (drSound == null)
            {
                Log.Warning("Can not load sound '{0}' from data table.", soundId.ToString());
                return null;
            }

            PlaySoundParams playSoundParams = new PlaySoundParams();
            playSoundParams.Priority = drSound.Priority;
            playSoundParams.Loop = false;
            playSoundParams.VolumeInSoundGroup = drSound.Volume;
            // The row's priority goes into the play parameters, while the asset loads at the
            // shared sound priority. A null binding entity leaves the sound unbound.
            return soundComponent.PlaySound(AssetUtility.GetSoundAsset(drSound.AssetName), SoundGroupName, Constant.AssetPriority.SoundAsset, playSoundParams, bindingEntity != null ? bindingEntity.Entity : null, userData);
        }
    }
}
