/*
 * Editor-side component that removes hidden generated objects and lists loaded objects for
 * diagnostics. Because of [ExecuteInEditMode], its Awake and OnDestroy run in the editor as well.
 * Both destroy every loaded GameObject whose hideFlags equal DontSave | HideAndDontSave. Static
 * clear destroys loaded objects whose names contain "EmptyTransparent" or end with "(Clone)", and
 * logs how many it removed. showObjects returns a numbered list of every named loaded object. The
 * spawn-cell helpers turn a cell id into a spawn slot by checking the hero layer first and then
 * the enemy layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SharedTypes;
using Common.Logger;
using Battle;
using Battle1;

[ExecuteInEditMode]
public class EditorArenaHex : MonoBehaviour {

    private static readonly Logger _log = Logger.get(typeof(EditorArenaHex));

    public GameObject editorCellPrefab;

    public string grid = string.Empty;

    void Awake() {
        _release();
    }
    /// <summary>
    /// колхоз
    /// </summary>
    private SpawnCellInf _getSpawnCellInf(int cellId, ArenaLoader loader) {
        var res = _getSpawnCellInfByLayer(Battle1.Layers.LAYER_HERO_10, cellId, loader);
        if (null == res) {
            res = _getSpawnCellInfByLayer(Battle1.Layers.LAYER_ENEMY_10, cellId, loader);
        }

        return res;
    }
    /// <summary>
    /// колхоз
    /// </summary>
    private SpawnCellInf _getSpawnCellInfByLayer(Battle1.Layers layer, int cellId, ArenaLoader loader) {
        // The layer is found by comparing its name with the enum value, and the cell's index in
        // that layer's items becomes the spawn slot. Example: items [12, 40, 7] with cellId 40
        // gives slot 1.
        var layer10s = loader.layers.Find(l=> l.name == layer);
        if (null != layer10s) {
            int index = layer10s.items.IndexOf(cellId);
            if (index >= 0) { // List (hero|enemy)_10 содержит {int spawn slot} 0..{(MAX_CELLS / 2) - 1}
                return new SpawnCellInf(layer, index);
            }
        }
        return null;
    }
    /// <summary>
    /// Get rid of all instantiated unused stuff.
    /// </summary>
    void _release() {
        var list = Resources.FindObjectsOfTypeAll(typeof(GameObject));
        if (null != list) {
            foreach (var item in list) {
                // The hideFlags test is an exact equality on the combined value, not a bit test.
                if (null != item && ((GameObject)item).hideFlags == (HideFlags.DontSave | HideFlags.HideAndDontSave)) {
                    DestroyImmediate(item);
                }
            }
        }
    }

    void OnDestroy() {
        _release();
    }

    public static void clear() {
        var arr = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
        if (null != arr) {

            string txt = string.Empty;

            int n = 0;
            for (int i = 0; i < arr.Length; ++i) {
                if (null != arr[i] && false == string.IsNullOrEmpty(arr[i].name)) {
                    // "EmptyTransparent" is matched case-sensitively, while the "(Clone)" suffix
                    // ignores case.
                    if (arr[i].name.Contains("EmptyTransparent") || arr[i].name.EndsWith("(Clone)", StringComparison.InvariantCultureIgnoreCase)) {
                        txt += string.Format("{0}) {1}{2}", n, arr[i].name, Environment.NewLine);
                        ++n;
                        DestroyImmediate(arr[i]);
                    }
                }
            }

            // The count and the numbered list of destroyed names go out at error level, numbered
            // from 0.
            _log.Error("creare count={0}{1}{2}", n, Environment.NewLine, txt);
        }
    }

    public static string showObjects() {
        var arr = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
        if (null != arr) {

            var txt = string.Empty;

            int n = 0;
            for (int i = 0; i < arr.Length; ++i) {
                if (null != arr[i] && false == string.IsNullOrEmpty(arr[i].name)) {
                    ++n;
                    // Numbering here starts at 1, unlike clear, and only named objects are
                    // counted.
                    txt += string.Format("{0}) name='{1}' type='{2}'{3}", n, arr[i].name, arr[i].GetType().Name, Environment.NewLine);
                }
            }

            _log.Error("found objects' count={0}", n);

            return txt;
        }
        else {
            // Null is returned only when FindObjectsOfTypeAll itself gives null.
            return null;
        }
    }

}
