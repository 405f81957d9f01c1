/**
 * The host's part, as Unity's player does it: set the engine's paths, create the GameLauncher game object,
 * and run frames, about 30 a second, until Application.Quit(). The downloads go to ./PersistentData.
**/
using System.IO;
using System.Threading;
using UnityEngine;

Application.persistentDataPath = Path.GetFullPath("PersistentData");
new GameObject("GameLauncher").AddComponent<Civil.GameLauncher>();
while (!Engine.QuitRequested)
{
    Engine.RunFrame(1f / 30f);
    Thread.Sleep(33);
}
