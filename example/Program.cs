// The example host: starts the game's scene, then plays each line typed on standard input.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

SceneManager.RegisterScene(0, FactoryScene.Build);
Engine.StartGame(typeof(GameManager).Assembly);
Engine.RunFrames(1);
string line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        Console.Write(Host.Run(line));
    }
    catch (Exception e)
    {
        Console.WriteLine($"error: {e.Message}");
    }
}
