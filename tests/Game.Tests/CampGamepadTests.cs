/*
 * This test drives the hero camp with a virtual gamepad. After a HeroCamp boot set to prefer the
 * gamepad, the first press makes the pad the active input and turns off the keyboard and mouse
 * input. The d-pad, the left stick and the face buttons then move the selection hand, select a
 * hero and open and close the blacksmith shop. Each step is checked through the gamepad input's
 * current selection, current root and prompt text.
 */
using D_I_V_I_N_E;
using GameTests.Support;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

namespace GameTests
{
    public class CampGamepadTests : EngineTest
    {
        private static void Press(ButtonControl button)
        {
            // Each press is held for one frame, and 30 frames follow the release, so the input
            // handler and any animation it starts have finished before the next check.
            InputState.Press(button);
            CampTests.Run(1);
            InputState.Release(button);
            CampTests.Run(30);
        }

        [Fact]
        public void PadHoversSelectsAHeroAndOpensAShop()
        {
            // The pad is added and the pad camp registered before the boot is built, so the camp
            // finds the device once it loads.
            var pad = InputSystem.AddDevice<Gamepad>();
            PadCamp.RegisterPadCamp();
            var boot = BootScene.Build(GameBoot.GameBootOptions.HeroCamp);
            // The preference is set on the boot object before any frame runs, while the boot is
            // still in progress.
            boot.PcInputPreference = GameBoot.PcUserInputPreference.UseGamepad;
            CampTests.First = null;
            // The camp can take up to 600 frames to finish loading.
            Assert.True(EngineLoop.RunUntil(() => HeroCamp.Instance != null && HeroCamp.Instance.HasFinishLoading, 600));
            Press(pad.buttonSouth); // the first press makes the pad the primary one
            var input = HeroCampGamepadInput.Instance;
            Assert.True(EngineLoop.RunUntil(() => input.InitFinished, 120));
            Assert.False(HeroCampKeyboardMouseInput.Instance.enabled);
            var camp = HeroCamp.Instance;

            // D-pad right jumps the hand onto the barbarian; he is hovered and A selects him.
            Press(pad.dpad.right);
            var barbarian = camp.GetHeroWithId(PrefabLibrary.BarbarianId);
            Assert.Same(barbarian.GetComponent<GamepadInteractable>(), input.CurrentSelectedInterable);
            // A hovered hero shows two prompts, selecting and viewing stats, joined by a newline.
            Assert.Equal(input.SelectHero_CachedLocal + "\n" + input.ViewHeroStats_CachedLocal, input.HerocampGamepadPrompts.text);
            Press(pad.buttonSouth);
            Assert.True(camp.IsHeroSelected(PrefabLibrary.BarbarianId));

            // The left stick walks the hand to the blacksmith (open after four won quests); A opens his shop on its slots, B closes it.
            for (int i = 0; i < 4; i++)
                PlayerProfile.Instance.ActiveProfile.QuestProgressList.Add(new PlayerProfile.QuestProgressData { CompletedAttempts = 1 });
            var smith = GameObject.Find("BlacksmithTrigger").GetComponent<GamepadInteractable>();
            // The stick is held down and to the right until the hand reaches the blacksmith, for
            // at most 300 frames, then released. This keeps the hand from moving past it.
            InputState.Set(pad.leftStick, new Vector2(1, -1).normalized);
            Assert.True(EngineLoop.RunUntil(() => input.CurrentSelectedInterable == smith, 300), "the hand never reached the blacksmith");
            InputState.Set(pad.leftStick, Vector2.zero);
            CampTests.Run(2);
            // A hovered building shows only the open prompt.
            Assert.Equal(input.Open_CachedLocal, input.HerocampGamepadPrompts.text);
            Press(pad.buttonSouth);
            var shop = UIBlacksmithScreen.Instance.ShopHandler;
            Assert.True(UIBlacksmithScreen.Instance.IsVisible());
            // Opening the shop moves gamepad navigation into the shop's slots.
            Assert.Same(shop.Root_Slots, input.CurrentRoot);
            CampTests.Run(60);
            // B closes the shop; 60 frames on each side allow for its open and close animations.
            Press(pad.buttonEast);
            CampTests.Run(60);
            Assert.False(UIBlacksmithScreen.Instance.IsVisible());
            CampTests.NoExceptions();
        }
    }
}
