/*
 * Moves the game between scenes by unloading some and loading others additively behind a loading
 * screen. The loading methods each just start LoadGameRoutine with a fixed pair of scene-name
 * arrays. The routine shows LoadingManager and waits for its animation, then stops tweens, resets
 * time and recycles visual effects. It starts the unloads and preloads each new scene with
 * activation held back. Finally it frees unused assets, activates the new scenes in array order
 * and hides the loading screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : SingletonMonoBehaviour<SceneLoader>
{
    /// <summary>
    /// These names go to SceneManager, so each must match a scene in the build.
    /// </summary>
    public const string BoardScene = "GameBoard";
    public const string CreatorScene = "Creator";
    public const string GameScene = "Game";
    public const string MenuScene = "Animations";
    public const string HeroCamp = "HeroCamp";
    public const string Intro = "Intro";

    /*
    Animations = main menu
    GameBoard = world map
    Game  = for battle
    */

    public void LoadGameFromGameBoot()
    {
        // Unloads nothing and loads Game before GameBoard, which is also the order in which they
        // activate.
        StartCoroutine(LoadGameRoutine(null, new[] {GameScene, BoardScene}));
    }
    
    public void LoadGameFromMenu()
    {
        // Activation order here is GameBoard, then Game, the reverse of LoadGameFromGameBoot.
        StartCoroutine(LoadGameRoutine(new [] {MenuScene}, new [] {BoardScene, GameScene}));
    }

    public void LoadGameFromHeroCamp()
    {
        Debug.Log("Load game from herocamp");
        StartCoroutine(LoadGameRoutine(new[] { HeroCamp }, new[] { GameScene }));
    }

    public void LoadGameFromDemo()
    {
        StartCoroutine(LoadGameRoutine(new [] {MenuScene}, new [] {BoardScene, GameScene}));
    }

    public void LoadGameFromIntro()
    {
        StartCoroutine(LoadGameRoutine(new[] { Intro }, new[] { BoardScene, GameScene }));
    }

    public void LoadGameFromCreator()
    {
        StartCoroutine(LoadGameRoutine(new [] {CreatorScene }, new [] {GameScene}));
    }

    public void LoadCreatorFromGame()
    {
        StartCoroutine(LoadGameRoutine(new [] {GameScene }, new [] {CreatorScene}));
    }

    public void LoadDemoFromGame()
    {
        StartCoroutine(LoadGameRoutine(new [] {GameScene, BoardScene }, new [] {MenuScene}));
    }

    public void LoadHeroCampFromIntro()
    {
        StartCoroutine(LoadGameRoutine(new [] { Intro }, new [] { BoardScene, HeroCamp }));
    }

    public void LoadHeroCampFromMenu()
    {
        StartCoroutine(LoadGameRoutine(new[] { MenuScene }, new[] { BoardScene, HeroCamp }));
    }

    public void LoadIntroFromMenu()
    {
        StartCoroutine(LoadGameRoutine(new[] { MenuScene }, new[] { Intro }));
    }

    public void LoadMenuFromIntro()
    {
        StartCoroutine(LoadGameRoutine(new[] { Intro }, new[] { MenuScene }));
    }

    public void LoadIntroFromGame()
    {
        StartCoroutine(LoadGameRoutine(new [] {GameScene, BoardScene }, new [] {Intro}));
    }

    public void LoadHeroCampFromGame()
    {
        StartCoroutine(LoadGameRoutine(new [] {GameScene }, new [] {HeroCamp }));
    }

    public void LoadCreatorFromMenu()
    {
        StartCoroutine(LoadGameRoutine(new [] {MenuScene }, new [] {BoardScene, CreatorScene }));
    }

    public void LoadMenuFromGame()
    {
        StartCoroutine(LoadGameRoutine(new [] {GameScene, BoardScene }, new [] {MenuScene}));
    }

    public void LoadMenuFromHeroCamp()
    {
        // The menu and intro routes load HeroCamp together with GameBoard, so leaving HeroCamp for
        // the menu unloads both.
        StartCoroutine(LoadGameRoutine(new [] {HeroCamp, BoardScene }, new [] {MenuScene}));
    }

    public void LoadMenuFromCreator()
    {
        StartCoroutine(LoadGameRoutine(new [] {CreatorScene, BoardScene }, new [] {MenuScene}));
    }

    public void ReloadGame()
    {
        // Unloads and reloads Game; the unload is only started, not awaited, before the new load
        // of the same name begins.
        StartCoroutine(LoadGameRoutine(new[] { GameScene }, new[] { GameScene }));
    }

    public void LoadMainMenuFromGamepadDetected()
    {
        StartCoroutine(LoadGameRoutine(new[] { "GamepadSelection" }, new[] { MenuScene }));
    }

    public void LoadGamepadDetected()
    {
        // The routes with nothing to unload pass true for showLoadingImmediately, which goes
        // straight to LoadingManager.Show.
        StartCoroutine(LoadGameRoutine(null, new[] { "GamepadSelection"}, true));
    }

    public void LoadMainMenu()
    {
        StartCoroutine(LoadGameRoutine(null, new[] { MenuScene }, true));
    }

    public void LoadSplash()
    {
        StartCoroutine(LoadGameRoutine(null, new[] { "Splash" }, true));
    }

    public void Load(string sceneToUnload, string[] sceneToLoad, bool showLoadingImmediately = false)
    {
        // A null or empty sceneToUnload becomes a null array, so nothing is unloaded; sceneToLoad
        // must hold at least one name, because the routine logs its first entry.
        string [] unloadObjectsParam = null;

        if (!string.IsNullOrEmpty(sceneToUnload))
        {
            unloadObjectsParam = new[] {sceneToUnload};
        }

        StartCoroutine(LoadGameRoutine(unloadObjectsParam, sceneToLoad, showLoadingImmediately));
    }

    private IEnumerator LoadGameRoutine(string[] sceneToUnload, string[] sceneToLoad, 
        bool showLoadingImmediately = false,
        float delayBetweenScenes = 0f,
        Action onBlackScreen = null)
    {
        // Reads index 0, so an empty sceneToLoad throws here before anything else happens.
        Debug.Log("loading : " + sceneToLoad[0]);

        SingletonMonoBehaviour<LoadingManager>.Instance.Show(showLoadingImmediately);
        // Waits for the loading screen's show animation to finish so that the teardown below
        // happens while the screen is covered.
        while (SingletonMonoBehaviour<LoadingManager>.Instance.IsAnimating)
        {
            yield return null;
        }

        // Kills every DOTween tween, including tweens in scenes that stay loaded.
        DG.Tweening.DOTween.KillAll();

        // Runs once the screen is covered; none of the public methods pass this callback, so on
        // their routes it stays null.
        if (onBlackScreen != null)
        {
            onBlackScreen.Invoke();
        }

        // TimeController.Instance is null-checked but VisualEffectsManagement.Instance is not, so
        // the latter must exist on every route.
        if (TimeController.Instance != null)
        {
            TimeController.Instance.ResetToOne();
        }

        VisualEffectsManagement.Instance.RecycleAllNow();

        List<AsyncOperation> asyncUnloadOperations = new List<AsyncOperation>();
        if (sceneToUnload != null)
        {
            for (int i = 0; i < sceneToUnload.Length; i++)
            {
                // Unloads start together, and their operations are collected but not awaited; the
                // loads below begin after one frame plus delayBetweenScenes, which every caller
                // leaves at 0.
                AsyncOperation unloadOp = SceneManager.UnloadSceneAsync(sceneToUnload[i]);
                asyncUnloadOperations.Add(unloadOp);
            }
        }

        yield return null;

        yield return new WaitForSeconds(delayBetweenScenes);

        List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        for (int i = 0; i < sceneToLoad.Length; i++)
        {
            AsyncOperation op = SceneManager.LoadSceneAsync(sceneToLoad[i], LoadSceneMode.Additive);
            asyncLoads.Add(op);

            // With activation held back, Unity stops progress at 0.9 once loading is done, so this
            // loop waits until each scene is fully loaded but inactive before starting the next
            // load.
            op.allowSceneActivation = false;

            while (op.progress < 0.9f)
            {
                yield return null;
            }
        }

        yield return null;
        yield return null;

        // Runs while the new scenes are loaded but not yet active and the old ones are unloading,
        // freeing assets that nothing references before activation.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        yield return null;
        yield return null;

        for (int i = 0; i < asyncLoads.Count; i++)
        {
            // Activates scenes one at a time in array order and waits for each, so the first name
            // in sceneToLoad is running before the second activates.
            asyncLoads[i].allowSceneActivation = true;
            while (!asyncLoads[i].isDone)
            {
                yield return null;
            }

            Debug.Log("loaded scene : " + sceneToLoad[i]);
        }

        yield return null;
        yield return null;

        // Two frames and 0.1 s let the new scenes run their first updates before the loading
        // screen is hidden.
        yield return new WaitForSeconds(0.1f);

        SingletonMonoBehaviour<LoadingManager>.Instance.Hide(false);
    }

    public bool HasActiveSceneWithName(string sceneName)
    {
        // SceneManager.sceneCount counts loaded scenes, so this is true for any loaded scene with
        // that name, not only the one SceneManager treats as active.
        int numberOfLoaded = SceneManager.sceneCount;
        for (int i = 0; i < numberOfLoaded; ++i)
        {
            if (SceneManager.GetSceneAt(i).name == sceneName)
            {
                return true;
            }
        }

        return false;
    }
}
