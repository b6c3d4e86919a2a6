/*
 * These tests put camera and screen effects through the engine loop after a main-menu boot.
 * CameraRig builds a world camera tilted 20 degrees and wires the shake system to its virtual
 * camera. The tests check that keys, scroll and focus move CameraManagement, and that the zoom
 * tweens move along the tilted forward axis. They also check that shakes and pooled visual effects
 * leave the transform as they found it, that speech bubbles fade with the right alpha and return
 * to the pool, and that the loading screen and screen faders reach the expected alpha and scale.
 */
using D_I_V_I_N_E;
using Lanrotec.CShake;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    public class CameraEffectsTests : EngineTest
    {
        /// <summary>
        /// Components are added while the object is inactive, so their Awake waits until the caller
        /// has set fields and activates it.
        /// </summary>
        private static GameObject Inactive(string name, params System.Type[] types)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in types) go.AddComponent(t);
            return go;
        }

        /// <summary>The game board's camera rig: the world camera (a tilted Camera and the virtual camera with its noise), the scene bounds and the shake system.</summary>
        internal static WorldCameraManager CameraRig()
        {
            var rig = Inactive("World Camera", typeof(WorldCameraManager), typeof(WorldCameraSceneSetup));
            var world = rig.GetComponent<WorldCameraManager>();
            var cam = new GameObject("Camera");
            cam.transform.SetParent(rig.transform);
            // A -20 degree pitch gives the camera a forward vector with y = sin 20°, about 0.342.
            // Because of that, the zoom assertions can see movement along forward in the y
            // coordinate.
            cam.transform.rotation = Quaternion.Euler(-20f, 0f, 0f);
            world.CameraRef = cam.AddComponent<Camera>();
            world.VirtualCameraRef = cam.AddComponent<CinemachineVirtualCamera>();
            cam.AddComponent<CinemachineBasicMultiChannelPerlin>();

            var shake = Inactive("ShakeSystem", typeof(CameraShake), typeof(ShakeSystem));
            shake.GetComponent<CameraShake>().shakeType = CameraShake.ShakeType.LocalPosition;
            shake.GetComponent<ShakeSystem>().Shaker = shake.GetComponent<CameraShake>();
            // The shake system drives both the CameraShake component and the noise on the world's
            // virtual camera, whose amplitude the shake test reads.
            shake.GetComponent<ShakeSystem>().VirtualCamera = world.VirtualCameraRef;
            // The rig is activated before the shake system, so the virtual camera is set up by the
            // time ShakeSystem wakes.
            rig.SetActive(true);
            shake.SetActive(true);
            return world;
        }

        private static void Boot()
        {
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            EngineLoop.RunFrames(200);
        }

        [Fact]
        public void CameraPansZoomsAndFocuses()
        {
            Boot();
            var world = CameraRig();
            var go = Inactive("GameCamera", typeof(CameraManagement));
            var camera = go.GetComponent<CameraManagement>();
            // The zoom limits are both negative. A normalized zoom of 1 is the end reached by
            // repeated positive scroll.
            camera.MinimumZoom = -70f;
            camera.MaximumZoom = -30f;
            go.SetActive(true);
            // The pointer is put in the middle of the screen before any frame runs with this
            // camera, so the pointer starts away from the screen edges.
            Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            camera.ResetToPosition(new Vector3(10f, 5f, -50f));
            EngineLoop.RunFrames(2);

            Input.SetKey(KeyCode.RightArrow, true);
            EngineLoop.RunFrames(30);
            Input.SetKey(KeyCode.RightArrow, false);
            // 30 frames of right arrow from x = 10 must bring the scroll target to about x = 20,
            // so roughly 10 units.
            Assert.InRange(camera.NewScrollingPosition.x, 19.5f, 20.5f);

            for (int i = 0; i < 30; i++)
            {
                // Each frame gets a new scroll value of 120; after 30 of them, 120 idle frames let
                // the zoom settle at its limit.
                InputState.Set(Mouse.current.scroll, new Vector2(0f, 120f));
                EngineLoop.Frame();
            }
            EngineLoop.RunFrames(120);
            Assert.Equal(1f, camera.GetCurrentZoomNormalized(), 2);

            // Focusing moves only x and y of the local position, to the given point, within 300
            // frames.
            camera.FocusOnPosition(new Vector2(3f, 4f));
            EngineLoop.RunFrames(300);
            Assert.Equal(3f, go.transform.localPosition.x, 2);
            Assert.Equal(4f, go.transform.localPosition.y, 2);

            // Both zoom tweens move along the camera's own forward axis.
            Vector3 before = go.transform.localPosition;
            camera.PlayZoomOutAnimation();
            EngineLoop.RunUntil(() => !camera.IsPlayingZoomAnimation, 200);
            Vector3 zoomedOut = go.transform.localPosition;
            // Zooming out moves the camera back along forward by ZoomOutDistanceEffect, so y
            // changes by -distance × forward.y. For example, a distance of 10 changes y by about
            // -3.42.
            Assert.Equal(-camera.ZoomOutDistanceEffect * world.CameraRef.transform.forward.y, zoomedOut.y - before.y, 2);
            camera.PlayZoomInAnimation();
            // Zoom-in first places the camera ZoomInDistanceEffect behind the zoomed-out point
            // along forward, with no frame in between. It then tweens forward, back to
            // zoomedOut.y.
            Assert.Equal(zoomedOut.y - camera.ZoomInDistanceEffect * world.CameraRef.transform.forward.y, go.transform.localPosition.y, 2);
            Assert.True(EngineLoop.RunUntil(() => !camera.IsPlayingZoomAnimation, 200));
            Assert.Equal(zoomedOut.y, go.transform.localPosition.y, 2);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void ShakeEffectMovesTheCameraAndLeavesItWhereItWas()
        {
            // The effect prefab is registered under its Resources path before the boot, so
            // VisualEffectsManagement can load it by name.
            var effect = EngineLoop.CreatePrefab("DefaultShakeEffect", typeof(ShakeEffectClientObject));
            Resources.Register("Prefabs/Effects/DefaultShakeEffect", effect);
            Boot();
            var world = CameraRig();
            // (5, 2, -40) is the rest position; the shake must move away from it and end back at
            // it.
            world.transform.position = new Vector3(5f, 2f, -40f);
            EngineLoop.Frame();

            VisualEffectsManagement.Instance.PlayEffect("DefaultShakeEffect", Vector3.zero);
            float furthest = 0f;
            for (int i = 0; i < 60; i++)
            {
                EngineLoop.Frame();
                furthest = Mathf.Max(furthest, Vector3.Distance(world.transform.position, new Vector3(5f, 2f, -40f)));
            }
            // Some frame within the 60 must be more than 0.05 away from rest, and the last must be
            // within 0.001 of it.
            Assert.True(furthest > 0.05f);
            Assert.True(Vector3.Distance(new Vector3(5f, 2f, -40f), world.transform.position) < 0.001f);

            // The noise amplitude takes the second argument, 3, on the next frame and is back to 0
            // within 40 frames.
            ShakeSystem.Instance.Play(0.5f, 3f, 2f);
            var noise = world.VirtualCameraRef.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            EngineLoop.Frame();
            Assert.Equal(3f, noise.AmplitudeGain);
            EngineLoop.RunFrames(40);
            Assert.Equal(0f, noise.AmplitudeGain);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void PooledEffectKeepsItsSizeAcrossReuse()
        {
            var prefab = EngineLoop.CreatePrefab("Healing", typeof(SpriteRenderer), typeof(VisualEffectClientObject));
            prefab.transform.localScale = new Vector3(2f, 2f, 2f);
            var fx = prefab.GetComponent<VisualEffectClientObject>();
            fx.Sprites = new[] { new Sprite(), new Sprite() };
            fx.SpriteRenderer = prefab.GetComponent<SpriteRenderer>();
            fx.ManualPlay = true;
            // With the random scale fixed at 1.5 and the prefab at 2, every play must give 2 × 1.5
            // = 3. If the random scale were applied to the scale of a reused instance, the second
            // play would give 4.5.
            fx.RandomMinScale = fx.RandomMaxScale = new Vector3(1.5f, 1.5f, 1.5f);
            Resources.Register("Prefabs/Effects/Healing", prefab);
            Boot();

            for (int i = 0; i < 3; i++)
            {
                var played = VisualEffectsManagement.Instance.PlayEffect("Healing", Vector3.zero);
                Assert.Equal(3f, played.transform.localScale.x, 3);
                // Each play must deactivate within 60 frames, so the next loop can take the same
                // object from the pool.
                Assert.True(EngineLoop.RunUntil(() => !played.activeSelf, 60));
            }
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void SpeechBubbleFadesInAndOut()
        {
            Boot();

            var displayer = Inactive("Bubble", typeof(TransformFollower));
            var pivot = new GameObject("Pivot");
            pivot.transform.SetParent(displayer.transform);
            var background = pivot.AddComponent<SpriteRenderer>();
            var text = new GameObject("Text").AddComponent<TextMeshPro>();
            text.transform.SetParent(pivot.transform);
            var system = Inactive("MessageSystem", typeof(MessageSystem)).GetComponent<MessageSystem>();
            // The displayer is handed to the system as a free displayer; the system takes it for a
            // message and must give it back when done.
            system.AvailableMessageDisplayers.Add(displayer);
            system.MessageDisplayerBounds = new Bounds(Vector3.zero, new Vector3(4f, 2f, 0f));
            system.gameObject.SetActive(true);
            var hero = new GameObject("Hero").transform;
            hero.position = new Vector3(7f, 3f, 0f);
            // 60 frames run before the message is sent, so the system starts with no message
            // showing.
            EngineLoop.RunFrames(60);

            system.AddMessageToQueue(new MessageData("Hello", hero));
            EngineLoop.RunFrames(2);
            Assert.True(displayer.activeSelf);
            Assert.Equal("Hello", text.text);
            // After two frames the bubble is active, shows the text and sits at the hero's
            // position.
            Assert.Equal(hero.position, displayer.transform.position);
            EngineLoop.RunFrames(40);
            // After 40 frames the background alpha has reached its shown value of 0.5.
            Assert.Equal(0.5f, background.color.a, 2);

            float highest = 0f;
            EngineLoop.RunUntil(() =>
            {
                // The alpha is only sampled while a message routine runs and the pivot is above
                // its display offset. The range checked below shows the bubble is fading out as it
                // rises, not vanishing at once.
                if (system.ActiveMessageRoutines.Count > 0 && pivot.transform.localPosition.y > system.DisplayPositionRelativeToCharacter.y)
                    highest = Mathf.Max(highest, background.color.a);
                return !displayer.activeSelf;
            }, 200);
            Assert.False(displayer.activeSelf);
            Assert.InRange(highest, 0.01f, 0.5f);
            // Once hidden, the displayer is back in the free list, and the list still holds only
            // that one.
            Assert.Single(system.AvailableMessageDisplayers);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void ScreensFadeAndTheLoadingScreenShowsAtOnceAfterAFadedHide()
        {
            Boot();
            var loading = LoadingManager.Instance;
            // The false argument gives an animated hide, which the test waits out; Show(true) then
            // makes the fade screen fully opaque with no frame in between.
            loading.Hide(false);
            Assert.True(EngineLoop.RunUntil(() => !loading.IsAnimating, 120));
            Assert.False(loading.FadeScreen.gameObject.activeSelf);
            loading.Show(true);
            Assert.True(loading.FadeScreen.gameObject.activeSelf);
            Assert.Equal(1f, loading.FadeScreen.color.a);

            var root = Inactive("Screen", typeof(UIScreenFader));
            var fader = root.GetComponent<UIScreenFader>();
            fader.FadeInLength = fader.FadeOutLength = 0.5f;
            fader.FadeInFromScale = 0.8f;
            fader.FadeOutToScale = 1.2f;
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(root.transform);
            label.color = new Color(1f, 1f, 1f, 0.6f);
            // The fader records the children's colours before the fade in. This is why the label
            // goes back to its own alpha of 0.6 rather than to 1.
            fader.PrepareToFadeIn(root);
            fader.FadeIn(false);
            EngineLoop.RunFrames(15);
            // Halfway through the 0.5 second fade, the label's alpha is between 0 and its target.
            Assert.InRange(label.color.a, 0.01f, 0.59f);
            Assert.True(EngineLoop.RunUntil(() => !fader.IsPerformingAnyKindOfFade(), 60));
            Assert.Equal(0.6f, label.color.a, 3);
            // The fade in ends at scale 1 after starting from FadeInFromScale 0.8.
            Assert.Equal(1f, root.transform.localScale.x);
            fader.FadeOut(false);
            // The fade out ends by deactivating the root, with the label's alpha at 0.
            Assert.True(EngineLoop.RunUntil(() => !root.activeSelf, 60));
            Assert.Equal(0f, label.color.a);

            // BounceEaseIn starts slowly, BounceEaseOut quickly.
            Assert.InRange(Interpolations.GetValue(0f, 1f, InterpolationTypeId.BounceEaseIn, 0f, 1f, 0.25f), 0f, 0.1f);
            Assert.InRange(Interpolations.GetValue(0f, 1f, InterpolationTypeId.BounceEaseOut, 0f, 1f, 0.25f), 0.4f, 0.5f);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
