/*
 * These tests run audio components inside the engine loop and check the volume each source is
 * given. That volume is the product of the game settings' steps, counted out of 10, and any
 * per-call factor. They also check timing: a delayed effect, pooled sources returning after their
 * clip ends, and the soundtrack moving to a different track and fading up to the music volume.
 */
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class AudioTests : EngineTest
    {
        /// <summary>
        /// Builds a silent stereo clip at 44100 Hz; 0.5 seconds gives 22050 samples per channel.
        /// </summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 2, 44100, false);

        /// <summary>
        /// The component is enabled before the steps are written, so its Awake has already run and
        /// the test's values are not overwritten. Voice and music are left at the full step of 10.
        /// </summary>
        private static GameSettings Settings(float masterStep, float soundStep)
        {
            var go = new GameObject("GameSettings");
            go.SetActive(false);
            var settings = go.AddComponent<GameSettings>();
            go.SetActive(true);
            settings.Options.Audio.MasterVolumeStep = masterStep;
            settings.Options.Audio.SoundVolumeStep = soundStep;
            settings.Options.Audio.VoiceStep = 10;
            settings.Options.Audio.MusicVolumeStep = 10;
            return settings;
        }

        private static AudioSource Source(GameObject go)
        {
            var source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
            return source;
        }

        [Fact]
        public void EffectsAndVoicePlayAtTheSetVolumeOnce()
        {
            // Master step 5 and sound step 10 give 5/10 × 10/10 = 0.5, the volume asserted for a
            // plain effect.
            Settings(5, 10);
            RNG.Initialize(1);
            var error = Clip("error", 0.5f);
            var roar = Clip("roar", 0.5f);

            var go = new GameObject("Audio");
            // The AudioManager, AudioFiles, WizardVoice and SoundFXEngine components are all added
            // while the object is inactive, so their Awake runs only after every reference has
            // been assigned.
            go.SetActive(false);
            var manager = go.AddComponent<AudioManager>();
            manager.OneOffSource = Source(go);
            go.AddComponent<AudioFiles>().UIErrorClip = new[] { error };
            var voice = go.AddComponent<WizardVoice>();
            voice.SourceRef = Source(go);
            voice.PrepareToDie = new[] { roar };
            var pooled = EngineLoop.CreatePrefab("PooledSource");
            Source(pooled);
            var engine = go.AddComponent<SoundFXEngine>();
            // Two pooled sources are created from the prefab, each with a source that does not
            // play on awake.
            engine.PoolSize = 2;
            engine.Prefab = pooled;
            go.SetActive(true);
            EngineLoop.Frame();

            AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
            Assert.Same(error, manager.OneOffSource.LastPlayedClip);
            Assert.Equal(0.5f, manager.OneOffSource.LastPlayedVolume, 3);
            AudioManager.Instance.PlaySfx(0.5f, AudioFiles.Instance.UIErrorClip);
            // The per-call factor 0.5 multiplies the settings volume: 0.5 × 0.5 = 0.25.
            Assert.Equal(0.25f, manager.OneOffSource.LastPlayedVolume, 3);

            // The 1f argument delays the roar. It has not played at 30 frames, so the last clip is
            // still the error sound, but it has by 70 frames.
            AudioManager.Instance.PlaySfx(new[] { roar }, 1f);
            EngineLoop.RunFrames(30);
            Assert.Same(error, manager.OneOffSource.LastPlayedClip);
            EngineLoop.RunFrames(40);
            Assert.Same(roar, manager.OneOffSource.LastPlayedClip);

            WizardVoice.Instance.Play(WizardVoice.Instance.PrepareToDie);
            EngineLoop.Frame();
            Assert.True(voice.SourceRef.isPlaying);
            Assert.Same(roar, voice.SourceRef.clip);
            // The voice volume is master 5/10 × voice 10/10 = 0.5.
            Assert.Equal(0.5f, voice.SourceRef.volume, 3);

            // The clip's MaxVolume 0.8 is scaled by the 0.5 settings volume to give 0.4 on the
            // pooled source. After the half-second clip, 40 frames are enough for the source to
            // leave Used.
            new SoundFXEngineAudioClipData { Clips = new[] { error }, MaxVolume = 0.8f }.Play();
            Assert.Single(engine.Used);
            Assert.Equal(0.4f, engine.Used[0].AudioSourceRef.volume, 3);
            EngineLoop.RunFrames(40);
            Assert.Empty(engine.Used);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void MusicAdvancesToAnotherTrackAfterStopMusic()
        {
            var settings = Settings(10, 10);
            var go = new GameObject("Soundtrack");
            go.SetActive(false);
            var music = go.AddComponent<AudioSoundtrack>();
            music.MusicSource = Source(go);
            music.MenuAndHeroCampTrack = Clip("menu", 10f);
            music.Tracks = new[] { Clip("one", 2f), Clip("two", 2f) };
            go.SetActive(true);

            // Nothing starts the music by itself within 30 frames; StopMusic is what moves the
            // soundtrack on to one of Tracks. The menu clip is never the one chosen here.
            EngineLoop.RunFrames(30);
            Assert.False(music.MusicSource.isPlaying);
            music.StopMusic();
            EngineLoop.RunFrames(45);
            var first = music.MusicSource.clip;
            Assert.Contains(first, music.Tracks);
            Assert.True(music.MusicSource.isPlaying);
            // A volume strictly between 0 and 1 a short time after the switch shows the track is
            // still fading in.
            Assert.InRange(music.MusicSource.volume, 0.01f, 0.99f);

            // The tracks are 2 seconds long, so within 600 frames the soundtrack must move on to a
            // clip other than the first.
            Assert.True(EngineLoop.RunUntil(() => music.MusicSource.clip != null && music.MusicSource.clip != first, 600));
            Assert.Contains(music.MusicSource.clip, music.Tracks);
            EngineLoop.RunFrames(70);
            // Once the fade has had 70 frames, the source sits at the settings' music volume,
            // which is 1 at master and music steps of 10.
            Assert.Equal(settings.Options.Audio.MusicVolume, music.MusicSource.volume, 3);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
