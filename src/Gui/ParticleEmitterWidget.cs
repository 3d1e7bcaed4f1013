using System;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Plays a particle prefab (PrefabName, a Resources path such as "prefabs/gui_effects/...")
    /// over the widget. The instance is placed at the centre of the widget's world rect in the
    /// GUI camera's space (one unit a GUI pixel, origin at the middle of the scaled screen, y up).
    /// A run lasts LifeTime seconds, or with LifeTime 0 the longest maxEnergy of the prefab's
    /// emitters; then it stops, or with Loop it starts over. Start, Stop and Release go to the
    /// Listener.
    /// </summary>
    public class ParticleEmitterWidget : AnchorWidget
    {
        public new const string TypeName = "particle_emmiter";

        [Widget.Bind("prefab")]
        protected string mPrefabName = string.Empty;
        [Widget.Bind("loop")]
        protected bool mLoop;
        [Widget.Bind("lifetime")]
        protected float mLifeTime;

        protected GameObject mEffectObject;
        protected ParticleEmitter[] mEmitters;
        protected float mTime;
        protected bool mRun;

        public ParticleEmitterListener Listener { get; set; }

        public string PrefabName
        {
            get { return mPrefabName; }
            set
            {
                if (mPrefabName != value)
                {
                    // A new prefab drops the old instance; the next start loads the new one.
                    ReleaseEffect();
                    mPrefabName = value;
                }
            }
        }

        public bool Loop
        {
            get { return mLoop; }
            set { mLoop = value; }
        }

        public float LifeTime
        {
            get { return mLifeTime; }
            set { mLifeTime = value; }
        }

        public bool IsRunning
        {
            get { return mRun; }
        }

        public ParticleEmitterWidget()
        {
            if (GetType() == typeof(ParticleEmitterWidget))
                Reset();
        }

        #region Methods

        /// <summary>
        /// Starts (or restarts) the effect, loading the prefab the first time; false when it cannot
        /// be loaded.
        /// </summary>
        public bool StartEffect()
        {
            if (mEffectObject == null && !CreateEffect())
                return false;

            SetEmit(true);
            mTime = 0;
            mRun = true;
            UpdateEffectPosition();

            if (Listener != null)
                Listener(this, ParticleEmitterEvent.Start);
            return true;
        }

        /// <summary>
        /// Starts a fresh instance of the effect, dropping the old one with its particles.
        /// </summary>
        public bool StartEffectEx()
        {
            ReleaseEffect();
            return StartEffect();
        }

        /// <summary>
        /// Stops emitting; particles already out live on until the instance is released.
        /// </summary>
        public bool StopEffect()
        {
            if (!mRun)
                return false;

            mRun = false;
            SetEmit(false);

            if (Listener != null)
                Listener(this, ParticleEmitterEvent.Stop);
            return true;
        }

        /// <summary>
        /// Destroys the effect instance.
        /// </summary>
        public bool ReleaseEffect()
        {
            if (mEffectObject == null)
                return false;

            mRun = false;
            GameObject.Destroy(mEffectObject);
            mEffectObject = null;
            mEmitters = null;

            if (Listener != null)
                Listener(this, ParticleEmitterEvent.Release);
            return true;
        }

        protected bool CreateEffect()
        {
            if (string.IsNullOrEmpty(mPrefabName))
                return false;

            GameObject aPrefab = ResourcesEx.LoadResources<GameObject>(mPrefabName);
            if (aPrefab == null)
            {
                Debug.LogError("Can't load particle prefab \"" + mPrefabName + "\"");
                return false;
            }

            mEffectObject = GameObject.Instantiate(aPrefab) as GameObject;
            if (mEffectObject == null)
                return false;

            mEmitters = mEffectObject.GetComponentsInChildren<ParticleEmitter>(true);
            return true;
        }

        protected void SetEmit(bool theEmit)
        {
            if (mEmitters == null)
                return;
            foreach (ParticleEmitter aEmitter in mEmitters)
                if (aEmitter != null)
                    aEmitter.emit = theEmit;
        }

        /// <summary>
        /// LifeTime, or the longest emitter energy when LifeTime is 0.
        /// </summary>
        protected float GetDuration()
        {
            if (mLifeTime > 0)
                return mLifeTime;
            float aDuration = 0;
            if (mEmitters != null)
                foreach (ParticleEmitter aEmitter in mEmitters)
                    if (aEmitter != null)
                        aDuration = Math.Max(aDuration, aEmitter.maxEnergy);
            return aDuration;
        }

        protected void UpdateEffectPosition()
        {
            if (mEffectObject == null)
                return;
            Geom2d.Size aScreen = Manager.Singleton.ScaledSize;
            Geom2d.Vector aCenter = WorldRect.Center;
            mEffectObject.transform.position = new Vector3(aCenter.x - aScreen.Width / 2, aScreen.Height / 2 - aCenter.y, 0);
            mEffectObject.SetActive(mWorldVisible);
        }

        #endregion

        #region IWidget implementation

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            ParticleEmitterWidget aEmitter = theWidget as ParticleEmitterWidget;
            if (aEmitter != null)
            {
                mPrefabName = aEmitter.mPrefabName;
                mLoop = aEmitter.mLoop;
                mLifeTime = aEmitter.mLifeTime;
            }
            return this;
        }

        public override void Reset()
        {
            ReleaseEffect();
            base.Reset();

            mPrefabName = string.Empty;
            mLoop = false;
            mLifeTime = 0;
            mTime = 0;
            mRun = false;
            Listener = null;
        }

        public override Widget Clone()
        {
            return new ParticleEmitterWidget().Copy(this);
        }

        #endregion

        #region IWidgetEventHandler implementation

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            UpdateEffectPosition();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (!mRun)
                return;

            mTime += theDelta;
            float aDuration = GetDuration();
            if (aDuration > 0 && mTime >= aDuration)
            {
                if (mLoop)
                    mTime -= aDuration;
                else
                    StopEffect();
            }
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            ReleaseEffect();
        }

        public override void OnRelease()
        {
            base.OnRelease();
            ReleaseEffect();
        }

        #endregion
    }
}
