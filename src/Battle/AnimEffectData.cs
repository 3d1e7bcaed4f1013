/*
 * Describes the effects attached to one animation. An AnimEffectData names the animation and owns
 * lists of EffectData and ThrowableData that callers fill after construction. Each EffectData
 * holds timed effect objects, and each ThrowableData holds a prefab to spawn after a delay at a
 * position.
 */
namespace Battle
{
    using System.Collections.Generic;
    using UnityEngine;

    public class AnimEffectData
    {
        public readonly string name = string.Empty;
        public readonly List<EffectData> effects = null;
        public readonly List<ThrowableData> throwable = null;
        /// <summary>
        /// Starts as NaN, so until something assigns it, it compares false with every number,
        /// including itself.
        /// </summary>
        public float startDmgAnimTime = float.NaN;

        public AnimEffectData(string name, int count)
        {
            // Both checks only log an error, and construction then goes on with the given values.
            if (string.IsNullOrEmpty(name)) { Debug.LogError("Null or empty animation name."); }
            if (count <= 0) { Debug.LogError("Effects count is zero."); }

            this.name = name;
            // count is only the initial capacity, so the list starts empty.
            this.effects = new List<EffectData>(count);
            this.throwable = new List<ThrowableData>();
        }
    }

    public class EffectData
    {
        public readonly List<GameObject> instances = null;
        public readonly float delayStartTime = float.Epsilon;
        public readonly float lifeTime = float.Epsilon;

        public EffectData(GameObject instance, float delayStartTime, float lifeTime)
        {
            if (null == instance) { Debug.LogError("Null or empty effect name."); }
            if (delayStartTime < 0f) { Debug.LogError(string.Format("Incorrect effect start time={0}.", delayStartTime)); }
            if (lifeTime < float.Epsilon) { Debug.LogError(string.Format("Incorrect effect life time={0}.", lifeTime)); }

            int count = instance.transform.childCount;
            this.instances = new List<GameObject>(count);
            this.instances.Add(instance);
            // The list holds the given object followed by its direct children, because enumerating
            // a Transform yields only immediate children. Grandchildren are not added.
            foreach(Transform t in instance.transform)
            {
                this.instances.Add(t.gameObject);
            }

            this.delayStartTime = delayStartTime;
            this.lifeTime = lifeTime;
        }
    }

    public class ThrowableData
    {
        public readonly Object prefab = null;
        public readonly float startDelay = 0f;
        public readonly Vector3 startPos = Vector3.zero;

        public ThrowableData(Object prefab, float startDelay, Vector3 startPos)
        {
            this.prefab = prefab;
            this.startDelay = startDelay;
            this.startPos = startPos;
        }
    }
}
