using UnityEngine;
using Xunit;

// The game keeps its state in statics (engine scene, GUI manager, GameCore, session), as the engine's one process does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    static class StartupScene
    {
        // The startup scene's one GameObject as the player builds it (PermissionsChecker, GuiInit, GuiSystem, GameCore);
        // a core left by an earlier test goes first, as in a new process.
        public static GameObject Build()
        {
            if (GameCore.instance != null)
            {
                Object.DestroyImmediate(GameCore.instance.gameObject);
                GameCore.instance = null;
            }
            var scene = new GameObject("GameCore");
            foreach (string name in new[] { "PermissionsChecker", "GuiInit", "GuiSystem", "GameCore" })
                scene.AddComponent(typeof(GameCore).Assembly.GetType(name));
            return scene;
        }
    }
}
