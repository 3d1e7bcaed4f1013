/*
 * Parses a text description of the effects tied to one animation into an AnimEffectData. The text
 * is split on ':' or ';'. The first item names an animation that must exist on the GameObject's
 * Animation component, and each later item is split on '/'. Five-part items become throwable
 * descriptions through _getThrowableData, which loads a prefab from resources. Three-part items
 * become timed effects bound to the first bone whose GameObject name matches. A bad item is logged
 * and skipped, so the result can hold fewer entries than there were items.
 */
using System;
using UnityEngine;
using Common.Logger;

namespace Battle
{
public class AnimDataParser
{
    /// <summary>
    /// Returns null only when the inputs, the item list or the animation lookup are invalid;
    /// otherwise it returns data, even if every effect item was rejected.
    /// </summary>
    public static AnimEffectData parse(string rawData, GameObject go, Transform[] bones)
    {
        if (string.IsNullOrEmpty(rawData) || null == go || bones == null) {
            Debug.LogError(string.Format("invalid incoming data"));
            return null;
        }

        // Example: "attack:0.2/0.8/fx_hand;0.5/0/1/0/arrow" yields "attack", "0.2/0.8/fx_hand" and
        // "0.5/0/1/0/arrow", since ':' and ';' both separate items.
        string[] items = rawData.Split(separatorItems);
        if (items == null || items.Length < 2 || string.IsNullOrEmpty(items[0])) {
            Debug.LogError(string.Format("invalid incoming data"));
            return null;
        }

        AnimationState animState = null;
        // The AnimationState is needed later for length and speed, which turn clip fractions into
        // seconds.
        if (!_animationIsPresent(go.animation, items[0], out animState)) {
            _log.Error("Animation '{0}' not found.", items[0]);
            return null;
        }

        AnimEffectData res = new AnimEffectData(items[0], items.Length-1);
        
        for (int n = 1; n < items.Length; ++n)
        {
            string s = items[n].Trim();
            // Empty items, as produced by "a::b" or a trailing separator, are logged and skipped.
            if (string.IsNullOrEmpty(s)) {
                _log.Error("Invalid effects data({0}) for animation '{1}'", s, items[0]);
                continue;
            }


            string[] parts = s.Split(separatorSlesh);
            // Five parts are read as start, x, y, z and prefab name.
            if (parts.Length == 5) {
                ThrowableData thrd = _getThrowableData(parts, animState);
                if (thrd == null) {
                    _log.ErrorA("Can't parse throwable data({0}) for animation '{1}', '{2}'", s, items[0], go.name);
                    continue;
                }
                res.throwable.Add(thrd);
                continue;
            }

            // Three parts are read as start, end and bone name.
            string effectName = parts.Length == 3 ? parts[2].Trim() : null;
            if (parts.Length != 3 || string.IsNullOrEmpty(effectName))
            {
                _log.Error("Invalid effect descriptoin({0}) for animation '{1}'", s, items[0]);
                continue;
            }

            // только статические эффекты

            float st, end;
            try {
                // InvariantCulture makes '.' the decimal mark whatever the system locale.
                st = float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                end = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) {
                _log.Error("Can't parse effect times '{0}:{1}', - {2}.", items[0], s, e.ToString());
                continue;
            }

            // The start is clamped to [Epsilon, 1] as a fraction of the clip and then scaled to
            // seconds, while the end is clamped in seconds to [Epsilon, clip duration] and not
            // scaled. Example: length 2, speed 1, "0.25/5/fx" gives start 0.5 and end 2.
            if (st < float.Epsilon) st = float.Epsilon;
            if (st > 1.0f) st = 1.0f;
            if (end < float.Epsilon) end = float.Epsilon;
            // The clip duration is length divided by speed, so speed 2 halves it.
            if (end > animState.length / animState.speed) end = animState.length / animState.speed;

            st *= animState.length / animState.speed;

            GameObject ambientObject = null;
            // The first bone with a matching name is used, and its effect is added once below.
            foreach (Transform t in bones)
            {
                if (t.gameObject.name == effectName) {
                    ambientObject = t.gameObject;
                    break;
                }
            }

            // A missing bone only drops this effect; the loop goes on with the remaining items.
            if (null == ambientObject)
            {
                string str = string.Format("Can't find effect-{0} in game object-{1}", effectName, go.name);
                Debug.LogError(str);
            }
            else {
                res.effects.Add(new EffectData(ambientObject, st, end));
            }
        }
        return res;
    }

    /// <summary>
    /// Returns null on an empty prefab name, a prefab that fails to load or an unparsable number;
    /// t[0] is the start fraction and t[1..3] the local start offset.
    /// </summary>
    private static ThrowableData _getThrowableData(string[] t, AnimationState ast)
    {
        _log.Assert(5 == t.Length, "Need comment");

        string nm = t[4].Trim();
        if (string.IsNullOrEmpty(nm)) {
            _log.ErrorA("Prefab name is empty.");
            return null;
        }

        // Example: name "arrow" becomes "models/Combat/Throwable/arrow/Prefab/arrow"; the name is
        // used as both folder and file.
        nm = string.Format("{0}/{1}/Prefab/{1}", PathToThrowableObject, nm);
        UnityEngine.Object prfb = ResourcesEx.Load<UnityEngine.Object>(nm);
        if (null == prfb) {
            _log.ErrorA("Can't load prefab - '{0}'", nm);
            return null;
        }

        float st, x, y, z;
        try {
            st = float.Parse(t[0], System.Globalization.CultureInfo.InvariantCulture);
            x = float.Parse(t[1], System.Globalization.CultureInfo.InvariantCulture);
            y = float.Parse(t[2], System.Globalization.CultureInfo.InvariantCulture);
            z = float.Parse(t[3], System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e) {
            _log.ErrorA(e.Message);
            return null;
        }

        // The clamp and scaling match the effect start in parse, so the value passed on is a delay
        // in seconds.
        if (st < float.Epsilon) st = float.Epsilon;
        if (st > 1.0f) st = 1.0f;

        st *= ast.length / ast.speed;

        return new ThrowableData(prfb, st, new Vector3(x, y, z));
    }

    /// <summary>
    /// Linear scan by exact name; enumerating an Animation yields its AnimationStates.
    /// </summary>
    private static bool _animationIsPresent(Animation availAnim, string animName, out AnimationState animationState)
    {
        foreach (AnimationState s in availAnim)
        {
            if (animName == s.name) {
                animationState = s;
                return true;
            }
        }
        animationState = null;
        return false;
    }

    public const string PathToThrowableObject = "models/Combat/Throwable";

    public const int ThrowableDescItemsCount = 5;

    /// <summary>
    /// Item separators; every later item is split again with separatorSlesh.
    /// </summary>
    public static char[] separatorItems = new char[] { ':', ';' };
    public static char[] separatorSlesh = new char[] { '/' };

    private static readonly Logger _log = Logger.get(typeof(AnimDataParser));
}

} //namespace Battle
