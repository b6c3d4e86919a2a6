/*
 * Drives the storybook intro from boot to the camp: a hand-built Intro scene with a stubbed book,
 * hand, atlas editor and music, page data served through Resources, and simulated space presses
 * that turn pages. The test boots straight into the intro in Outro mode and waits for the hand to
 * write the first page on its own. It then clicks through the second page and checks that
 * finishing the book loads the hero camp and records Intro as the previous scene. BuildIntroScene
 * is installed as the scene builder, so the loader calls it when the Intro scene is requested.
 */
using D_I_V_I_N_E;
using GameTests.Support;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GameTests
{
    public class IntroTests : EngineTest
    {
        /// <summary>
        /// A blank 4x4 texture wrapped in a sprite whose pivot is its bottom-left corner, used as
        /// each page's image.
        /// </summary>
        private static Sprite Page()
        {
            var tex = new Texture2D(4, 4);
            return Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.zero);
        }

        /// <summary>The "Intro" scene: the storybook with its book, hand, quill and text camera; the music and menus it reads.</summary>
        private static void BuildIntroScene()
        {
            // The audio and message-box objects the intro reads are built first.
            ProfilesUi.Audio();
            ProfilesUi.MessageBox();
            var music = new GameObject("Soundtrack");
            // The soundtrack object stays inactive while its component is added and wired, so
            // Unity runs Awake only after the wiring is done.
            music.SetActive(false);
            CampWiring.Add<AudioSoundtrack>(music);
            music.SetActive(true);

            var go = new GameObject("IntroManager");
            // Same deferral: IntroManager's Awake runs only at the SetActive(true) below, after
            // every reference and setting has been assigned.
            go.SetActive(false);
            var intro = go.AddComponent<IntroManager>();
            CampWiring.Fill(intro);
            intro.Book.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            intro.Hand.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            // The atlas editor on the book gets front and back page textures, their copies, a
            // blend material and the intro's text camera.
            var atlas = intro.Book.gameObject.AddComponent<SpineAtlasTextureEditor>();
            atlas.SourceTextureRef = new Texture2D(8, 8);
            atlas.SourceTextureCopyRef = new Texture2D(8, 8);
            atlas.SourceTextureRef_BackPage = new Texture2D(8, 8);
            atlas.SourceTextureCopyRef_BackPage = new Texture2D(8, 8);
            atlas.blendMat = new Material(Shader.Find("Blend"));
            atlas.CameraTextRef = intro.TextCamera;
            intro.HandMovementSpeedDuringMoveToFirst = 20;
            intro.HandMovementSpeedDuringWriting = 20;
            intro.HandAnimationMaxTimeScale = 1;
            intro.HandAnimationTimeScaleAcceleration = 5;
            intro.FadeController = new Helper.FadeCharactersController(null, Vector2.zero);
            intro.HandIdlePosition.position = new Vector3(-5, 0, 0);
            go.SetActive(true);
        }

        /// <summary>
        /// Builds a PagesData prefab with one page per localization key, each with a blank sprite
        /// and no start clips, and registers it at IntroPages/Pages_ plus the mode, where the intro
        /// looks up the pages for that display type.
        /// </summary>
        private static void RegisterPages(string mode, params string[] keys)
        {
            var prefab = EngineLoop.CreatePrefab("Pages_" + mode, typeof(PagesData));
            var pages = new IntroManager.Page[keys.Length];
            for (int i = 0; i < keys.Length; i++)
                pages[i] = new IntroManager.Page { TextKey = keys[i], Image = Page(), ClipsToPlayAtStart = new AudioClip[0] };
            prefab.GetComponent<PagesData>().Pages = pages;
            Resources.Register("IntroPages/Pages_" + mode, prefab);
        }

        /// <summary>
        /// Space is held for one frame and then released, and three more frames pass so the intro
        /// reacts before the next assert.
        /// </summary>
        private static void Click()
        {
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Space, false);
            EngineLoop.RunFrames(3);
        }

        [Fact]
        public void PagesAreWrittenInTurnThenTheOutroGoesToTheCamp()
        {
            RegisterPages("Outro", "Intro.Page1", "Intro.Page2");
            // The builder is set before boot, so loading the Intro scene runs BuildIntroScene.
            EngineLoop.SceneBuilders[SceneLoader.Intro] = scene => BuildIntroScene();
            BootScene.Build(GameBoot.GameBootOptions.IntroScene, 0, IntroManager.DisplayType.Outro);
            // Waits until the manager exists and the loading transition has finished; a failure
            // message carries the last exception.
            Assert.True(EngineLoop.RunUntil(() => IntroManager.Instance != null && !LoadingManager.Instance.IsAnimating, 600), "" + EngineLoop.LastException);
            var intro = IntroManager.Instance;

            // The hand rests, moves to the first character and writes the whole first page by itself.
            Assert.True(EngineLoop.RunUntil(() => intro.HasWriteForCurrentPage && intro.CurrentHandState == IntroManager.HandState.Idle, 3000), "" + EngineLoop.LastException);
            Assert.Equal(LocalizationManagerText("Intro.Page1"), intro.Text.text);
            Assert.Equal(0, EngineLoop.ExceptionCount);

            // The first click turns the page; the wait covers the page-change animation, after
            // which the index is 1.
            Click();
            Assert.True(EngineLoop.RunUntil(() => !intro.IsAnimatingPageChange, 600));
            Assert.Equal(1, intro.CurrentPageIndex);

            // A click starts the second page at once, a second one reveals it whole, a third leaves.
            Click();
            Click();
            // The second click shows the whole text at once, so it is checked with no waiting.
            Assert.Equal(LocalizationManagerText("Intro.Page2"), intro.Text.text);
            Assert.True(intro.HasWriteForCurrentPage);
            Click();
            Assert.True(intro.IsFinished);
            // The camp scene must actually finish loading; only then is the previous scene
            // checked.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(SceneLoader.HeroCamp).isLoaded, 600));
            Assert.Equal(PlayerProfile.SceneId.Intro, PlayerProfile.PreviousScene);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        private static string LocalizationManagerText(string key) => Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(key);
    }
}
