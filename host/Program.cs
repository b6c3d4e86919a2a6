// The start: sets the boot option from the arguments as the inspector would, builds the boot scene and
// runs the stand-in engine's player loop for a number of frames, or until Application.Quit.
using System;
using D_I_V_I_N_E;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        var option = args.Length > 0 ? Enum.Parse<GameBoot.GameBootOptions>(args[0], true) : GameBoot.GameBootOptions.MainMenu;
        int frames = args.Length > 1 ? int.Parse(args[1]) : 300;
        int questIndex = args.Length > 2 ? int.Parse(args[2]) : 0;
        var intro = args.Length > 3 ? Enum.Parse<IntroManager.DisplayType>(args[3], true) : IntroManager.DisplayType.Intro;

        string home = Environment.GetEnvironmentVariable("HOME");
        if (!string.IsNullOrEmpty(home))
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "Documents"));

        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[Scene] loaded " + scene.name + " (" + mode + ")");
        SceneManager.sceneUnloaded += scene => Console.WriteLine("[Scene] unloaded " + scene.name);

        BootScene.Build(option, questIndex, intro);
        int ran = EngineLoop.RunFrames(frames);
        Console.WriteLine("[Host] " + option + ": " + ran + " frames, " + EngineLoop.ExceptionCount + " exceptions");
        return EngineLoop.ExceptionCount == 0 ? 0 : 1;
    }
}
