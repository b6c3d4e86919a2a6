/*
 * Covers two debug scenes. Miniature builds a grid object with one child, which the combat
 * simulation moves as the visible figure. The first test sets up audio and a CombatSimulation on
 * inactive objects, fills their fields and then activates them, so the components start with
 * complete data. Pressing Space must play the attack sound, move the attacker's figure and then
 * the defender's, and return both to their cells' render positions. The second test captures
 * console output to check the gamepad button log, the stats text and a demo scene load.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace GameTests
{
    public class DebugSceneTests : EngineTest
    {
        private static GameObject Miniature(string name, int x, int y)
        {
            var go = new GameObject(name);
            go.AddComponent<MapObject>().GridPosition = new Vector2Int(x, y);
            new GameObject("Clothes").transform.SetParent(go.transform);
            return go;
        }

        [Fact]
        public void CombatSimulationPlaysAnAttackOnSpace()
        {
            // 4410 samples at 44100 Hz make a 0.1 second stereo clip.
            var attackSfx = AudioClip.Create("attack", 4410, 2, 44100, false);
            var audio = new GameObject("Audio");
            // Kept inactive so Awake does not run until all its components and references are
            // added.
            audio.SetActive(false);
            audio.AddComponent<GameSettings>();
            var manager = audio.AddComponent<AudioManager>();
            manager.OneOffSource = audio.AddComponent<AudioSource>();
            audio.AddComponent<AudioFiles>().MiniatureAttackSfx = new[] { attackSfx };
            audio.SetActive(true);

            var scene = new GameObject("CombatSimulation");
            scene.SetActive(false);
            var sim = scene.AddComponent<CombatSimulation>();
            sim.Attacker = Miniature("Attacker", 2, 3);
            sim.Defender = Miniature("Defender", 3, 3);
            sim.HitPushbackDistanceRatio = 0.8f;
            sim.HitPushbackTimeLength = sim.HitRetractTimeLength = 0.2f;
            scene.SetActive(true);
            EngineLoop.Frame();

            Input.SetKey(KeyCode.Space, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Space, false);
            var lunge = sim.Attacker.transform.GetChild(0);
            var hit = sim.Defender.transform.GetChild(0);
            // After 20 frames the sound has played and the attacker's figure has moved off its
            // rest position. The defender's figure moves later.
            EngineLoop.RunFrames(20);
            Assert.Same(attackSfx, manager.OneOffSource.LastPlayedClip);
            Assert.NotEqual(Vector3.zero, lunge.localPosition);
            EngineLoop.RunFrames(15);
            Assert.NotEqual(Vector3.zero, hit.localPosition);
            EngineLoop.RunFrames(60);
            // Once the attack ends, both figures are back at exactly the render coordinates of
            // their grid cells.
            Assert.Equal(Queries.GetRenderCoordinatesFromGridCell(2, 3), lunge.localPosition);
            Assert.Equal(Queries.GetRenderCoordinatesFromGridCell(3, 3), hit.localPosition);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void DebugHelpersShowStatsLogPadButtonsAndLoadDemoScenes()
        {
            var go = new GameObject("Debug");
            go.SetActive(false);
            var stats = go.AddComponent<DebugStats>();
            stats.StatsText = go.AddComponent<TextMeshProUGUI>();
            stats.ExtraDebugText = "seed 7";
            go.AddComponent<DebugGamepad>();
            go.AddComponent<BokehSceneSelect>();
            go.SetActive(true);
            var pad = InputSystem.AddDevice<Gamepad>();

            var log = new StringWriter();
            TextWriter console = Console.Out;
            bool silent = Debug.Silent;
            // Logging is unsilenced and the console redirected into a StringWriter. The finally
            // block restores both even when a step throws.
            Debug.Silent = false;
            Console.SetOut(log);
            try
            {
                EngineLoop.RunFrames(60);
                InputState.Press(pad.aButton);
                EngineLoop.Frame();
                InputState.Release(pad.aButton);
                EngineLoop.Frame();
            }
            finally { Console.SetOut(console); Debug.Silent = silent; }
            Assert.Contains("[Log] b down", log.ToString());
            Assert.Contains("[Log] b up", log.ToString());
            // One line with an integer fps and milliseconds with one decimal, then the extra text,
            // then the resolution, joined by \n.
            Assert.Matches(@"^\d+ fps \d+\.\d ms\nseed 7\nResolution: \d+x\d+$", stats.StatsText.text);

            go.GetComponent<BokehSceneSelect>().LoadBokehDemo03();
            EngineLoop.Frame();
            Assert.True(SceneManager.GetSceneByName("Bokeh03").isLoaded);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
