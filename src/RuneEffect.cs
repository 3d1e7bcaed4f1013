/*
 * Keeps a rune effect alive while it emits for timeEmit seconds, then tells the arena's command
 * manager that the command has ended. After that it destroys the object once the rest of
 * commonTimeLife has passed.
 */
using System.Collections;
using UnityEngine;
using Battle;

public class RuneEffect : MonoBehaviour {
    private Arena _arena;

    public float commonTimeLife = 2.5f;
    public float timeEmit = 2f;
        
    private float _timeoutBeforeDestroy = float.Epsilon;

    /// <summary>
    /// The arena must be set before emission ends; without it, or without a command manager, no end
    /// notification is sent.
    /// </summary>
    public void setArena(Arena arena) {
        _arena = arena;
    }

    void Start() {
        // A total lifetime shorter than the emit time is logged and raised to timeEmit.
        if (commonTimeLife < timeEmit) {
            string msg = string.Format("RuneEffect game object name={0}, timeEmit={1}, commonTimeLife={2}", gameObject.name, timeEmit, commonTimeLife);
            Debug.LogError(msg);
            commonTimeLife = timeEmit;
        }

        // Example: with the defaults 2.5 and 2, the object is destroyed 0.5 s after emission ends.
        if (commonTimeLife == timeEmit) {
            _timeoutBeforeDestroy = float.Epsilon;
        }
        else {
            _timeoutBeforeDestroy = commonTimeLife - timeEmit;
        }

        StartCoroutine(_waitWhileEmit());
    }

    private IEnumerator _waitWhileEmit() {
        yield return new WaitForSeconds(timeEmit);
        _onEndEmit();
        Destroy(this.gameObject, _timeoutBeforeDestroy);
    }

    private void _onEndEmit() {
        if (null != _arena && null != _arena.commandManager) {
            _arena.commandManager.ended();
        }
    }
}
