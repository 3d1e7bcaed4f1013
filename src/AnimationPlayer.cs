/*
 * Drives one unit model's animations, sounds, effects and thrown objects on top of the Unity
 * Animation component. _play either plays a clip at once, dropping anything queued, or appends it
 * to a queue. Each Update counts down the current entry, fires its end callback, then starts the
 * next queued entry or clears the busy state. Starting an entry plays its sound and the effect
 * data built in Awake, and either launches throwables at once or arms a timer that later runs
 * interaction. Awake must finish before Start and the first Update, which show the start pose and
 * then reveal the model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Battle;
using Battle1;
using BattleLogic1;
using Common.Logger;
using SharedTypes;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(SoundPlayer))]
[RequireComponent(typeof(AnimationSpeed))]
public class AnimationPlayer : MonoBehaviour
{
  public AnimationPlayer()
  {
  }

  /// <summary>
  /// Reads the flag shared by all instances, which stays true while any unit on the arena is still
  /// marked busy.
  /// </summary>
  public static bool isPlayedAnims()
  {
    return _commonBusyFlag;
  }

  public EffectsPlayer effectsPlayer
  {
    get
    {
      return _effectsPlayer;
    }
  }


  public ThrowablePlayer throwablePlayer
  {
    get
    {
      return _throwablePlayer;
    }
  }

  public UnitStack stack
  {
    get
    {
      return _stack;
    }
  }

  public AnimationManager manager
  {
    get
    {
      return _manager;
    }
  }

  public AbilityUsingData abilityUsingData
  {
    get
    {
      return _abilityUsingData;
    }
  }

  public Arena arena { get; private set; }

  public AnimationSpeed animsSpeed
  {
    get
    {
      return _animsSpeed;
    }
  }

  public RootStunShockManager rootStunShockManager { get; private set; }

  public bool isPlayedRare
  {
    get
    {
      return _playedRare;
    }
  }

  /// <summary>
  /// Setting true always raises the shared flag. Setting false clears it only when no stack on the
  /// arena still has a busy player, and clears it directly when there is no arena.
  /// </summary>
  public bool isBusy
  {
    get
    {
      return _isBusy; 
    }
    private set
    { 
      _isBusy = value;
      if (_isBusy)
      {
        _commonBusyFlag = true;
      }
      else if (_commonBusyFlag)
      {
        if (null != arena)
        {
          // Returning early leaves the shared flag raised because another unit is still playing.
          foreach (UnitStack stk in arena.units.stackUnits)
          {
            if (null != stk && stk.player.isBusy)
            {
              return;
            }
          }
        }
        _commonBusyFlag = false;
      }
    }
  }

  /// <summary>
  /// True only when the contra, clock and slew clips all exist; it is set once in Awake.
  /// </summary>
  public bool isCanRotate { get; private set; }

  public void setArena(Arena arena)
  {
    this.arena = arena;
  }

  /// <summary>
  /// A missing clip name is logged and replaced by idle, so the method always returns true. A
  /// forced play also discards every queued request along with its callbacks.
  /// </summary>
  internal bool _play(string animationName,
            Action<AnimationState> startCallback,
            Action<AnimationState> endCallback,
            bool force)
  {
    if (!isPresent(animationName))
    {
      _log.Error("Animation '{0}' not found, {1}.", animationName, name);
      animationName = "idle";
    }

    if (force)
    {
      _playForce(animationName, startCallback, endCallback);
    }
    else
    {
      _addPlayQueue(animationName, startCallback, endCallback);
    }

    return true;
  }

  /// <summary>
  /// Linear scan by state name, so the cost grows with the number of clips.
  /// </summary>
  public bool isPresent(string animationName)
  {
    foreach (AnimationState ast in animation)
    {
      if (animationName == ast.name)
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// An already running rotation is logged and cancelled before the new one starts. The duration is
  /// the real-time clip length, length divided by speed: a 1.2 s clip at speed 2 turns over 0.6 s.
  /// </summary>
  public void setSmoothRotation(AnimClip ac)
  {
    if (_smoothRotation.isActive)
    {
      _log.ErrorA("Smooth rotation already active.");
      _smoothRotation.deActivate();
    }

    AnimationState ast = animation[ac.animName];
    _smoothRotation.activate(ac.addAngle, ast.length/ast.speed);
  }

  public void resetSmoothRotation()
  {
    _smoothRotation.deActivate();
  }

  /// <summary>
  /// Before the ability is resolved, the caster's view is snapped to its logic cell and facing.
  /// Counter attacks go to _processCounterAttack and reset the data afterwards. Other abilities go
  /// through tryUsing_srv, and its effects length output is ignored. Uninitialised data is logged
  /// but still processed.
  /// </summary>
  public void interaction(InteractionData data)
  {
    if (!data.isInit)
    {
      _log.Error("Not init interaction data, stackId={0}", stack.unitStackBase.id);
    }
    if (data.caster.cell.id != data.caster.unitModel.cell.id)
    {
      data.caster.moveToCellForLife(data.caster.unitModel.cell.cellBase);
    }
    data.caster.setDirection(data.caster.unitModel.visualDir);
    if (data.isCounterAttack)
    {
      arena.bl.abilityUsingProcessor._processCounterAttack(data.caster, 
        data.targetCast, data.ability, data.counterAttackTargets);
      data.reset();
    }
    else
    {
      float effectsLen;
      arena.bl.abilityUsingProcessor.tryUsing_srv(data.ability, 
        data.caster, data.targetCast, out effectsLen, data.isFriendSpell);
    }
  }

  /// <summary>
  /// A dead stack is placed on its dead cell and shown on the last death frame. A living one starts
  /// idle at a random phase, so the idle loops of different units are not aligned.
  /// </summary>
  public void playStartAnim()
  {
    if (stack.isDead)
    {
      stack.deadCell.setDeadUnit(stack);
      playDeathAnim(true);
    }
    else
    {
      playIdleAnimAndSoundRndFrame(false);
    }
  }

  /// <summary>
  /// Setting normalizedTime to 1 before Play shows the final pose at once instead of playing the
  /// fall.
  /// </summary>
  public void playDeathAnim(bool lastFrame)
  {
    _isSetDeathAnim = true;
    if (lastFrame)
    {

      animation["death"].normalizedTime = 1f;
    }
    animation.Play("death");
  }

  /// <summary>
  /// When forResurrect is true, only the death marker is cleared. Otherwise the phase is a random
  /// fraction in [0,1), and the idle sound is offset by the same fraction: phase 0.25 on a 4 s clip
  /// starts the sound at 1 s.
  /// </summary>
  public void playIdleAnimAndSoundRndFrame(bool forResurrect)
  {
    _isSetDeathAnim = false;
    if (!forResurrect)
    {
      float time = (float)_rnd.NextDouble();
      animation["idle"].normalizedTime = time;
      animation.Play("idle");

      AudioClip clip;
      if (_sounds.TryGetValue("idle", out clip))
      {
        _soundPlayer.Play(clip, true, clip.length*time);
      }
    }
  }

  /// <summary>
  /// Switches the pose only when the visual death marker disagrees with the logic state, so a pose
  /// already shown is not restarted.
  /// </summary>
  public void synchroAnimByLogicState(bool forResurrect)
  {
    if (stack.unitStackBase.isDead)
    {
      if (!_isSetDeathAnim)
      {
        playDeathAnim(true);
      }
    }
    else if (_isSetDeathAnim)
    {
      playIdleAnimAndSoundRndFrame(forResurrect);
    }
  }

  public void playEffectOnce(UnityEngine.Object prefab, Vector3 pt, out float effectLen)
  {
    playEffectOnce(prefab, pt, out effectLen, gameObject.transform.rotation);
  }

  /// <summary>
  /// effectLen stays float.Epsilon if the instance is not a GameObject. If the instance lacks
  /// EffectPlayOnce, it is destroyed after 1 s and 1 is reported.
  /// </summary>
  public void playEffectOnce(UnityEngine.Object prefab, Vector3 pt, out float effectLen, Quaternion rotation)
  {
    effectLen = float.Epsilon;
    var effectGo = Instantiate(prefab, pt, rotation) as GameObject;
    if (null != effectGo)
    {
      var effectPlay = effectGo.GetComponent<EffectPlayOnce>();
      if (null == effectPlay)
      {
        _log.Error("Component '{0}' not found in effect - '{1}'.", typeof(EffectPlayOnce).Name, effectGo.name);
        Destroy(effectGo, 1);
        effectLen = 1f;
      }
      else
      {
        effectLen = effectPlay.actualTimeLife;
      }
    }
    else
    {
      _log.Error("Can't Instantiate effect from prefab - '{0}'", prefab.name);
    }
  }

  /// <summary>
  /// The order matters. Speeds are set before _initStartDamageAnim, which divides clip length by
  /// speed. _parseListEffectsByAnim replaces _dataList before damage timings are merged into it.
  /// The single &amp; evaluates all three isPresent checks.
  /// </summary>
  void Awake()
  {
    _effectsPlayer = new EffectsPlayer(this);
    rootStunShockManager = new RootStunShockManager(this);
    _initAnimSpeed();

    var bones = _getBonesData(RootDummy);
    if (null != bones)
    {
      _getRemovedGo(bones);
      _parseListEffectsByAnim(bones);
    }
    else
    {
      _log.ErrorA("Can't get bones data for '{0}'",  name);
    }

    _manager = new AnimationManager(this);
    _stack = new UnitStack(this);
    _initSounds();
    _initStartDamageAnim();
    _skipRareCount = skipRareCount;
    isCanRotate = isPresent("contra") & isPresent("clock") & isPresent("slew");
  }

    /// <summary>
    /// Every state gets a coefficient from AnimationSpeed, and unlisted names receive its default.
    /// </summary>
    private void _initAnimSpeed()
    {
        _animsSpeed = GetComponent<AnimationSpeed>();
        if (null == _animsSpeed)
        {
          _log.Fatal("Component 'AnimationSpeed' not found for '{0}'.", gameObject.name);
            return;
        }

        foreach (AnimationState state in animation)
        {
            state.speed = _animsSpeed.getSpeedCoeff(state.name);
        }
    }

  /// <summary>
  /// Each state takes the first clip with the same name, and break stops the search there. The
  /// duplicate-key branch therefore fires only when two states share a name.
  /// </summary>
  private void _initSounds()
  {
    // foreach animation state we try get sound from audioClipList
    foreach (AnimationState ast in animation)
    {
      foreach (AudioClip ac in audioClipList)
      {
        if (ac.name == ast.name)
        {
          try
          {
            _sounds.Add(ast.name, ac);
          }
          catch (ArgumentException ex)
          {
            _log.Error("Duplicate key in _sounds dict: gameObjectName = {0}, animationClipName = {1}, soundName = {2}",
                gameObject.name, ast.name, ac.name);
            _log.Error(ex.Message);
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// Entries have the form name:fraction, parsed with invariant culture. The fraction is clamped to
  /// [float.Epsilon, 1] and scaled by the real-time length: "attack:0.5" on a 2 s clip at speed 1
  /// gives 1 s. The result is merged into existing effect data, or new data is created for that
  /// name.
  /// </summary>
  private void _initStartDamageAnim()
  {
    char[] sep = { ':' };
    foreach (string s in startDamageAnimation)
    {
      if (string.IsNullOrEmpty(s))
      {
        continue;
      }

      var tokens = s.Split(sep);
      if (tokens.Length != 2)
      {
        _log.ErrorA("Incorrect data for start damage animation time ({0}), unit-'{1}'",
                    s, gameObject.name);
        continue;
      }
      tokens[0] = tokens[0].Trim();
      tokens[1] = tokens[1].Trim();
      if (string.IsNullOrEmpty(tokens[0]) || string.IsNullOrEmpty(tokens[1]))
      {
        _log.ErrorA("Incorrect data for start damage animation time ({0}), unit-'{1}'",
                    s, gameObject.name);
        continue;
      }

      float rtTime = float.Epsilon;
      try
      {
        rtTime = float.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture);
      }
      catch (Exception e)
      {
        _log.ErrorA("Error parse time start damage animation ({0}), unit-'{1}'. Msg-'{2}'",
                    tokens[1], gameObject.name, e.Message);
        continue;
      } 
      if (rtTime < float.Epsilon)
      {
        rtTime = float.Epsilon;
      }
      if (rtTime > 1f)
      {
        rtTime = 1f;
      }

      AnimationState ast = animation[tokens[0]];
      var astFullTime = ast.length/ast.speed;
      rtTime *= astFullTime;
      if (rtTime > astFullTime)
      {
        _log.Error("Time start 'damage animation({0})' more 'animation length({1})', unit-'{2}', animName-'{3}'.",
          rtTime, astFullTime, gameObject.name, tokens[0]);
        rtTime = astFullTime;
      }

      if (_dataList.ContainsKey(tokens[0]))
      {
        _dataList[tokens[0]].startDmgAnimTime = rtTime;
      }
      else
      {
        AnimEffectData aed = new AnimEffectData(tokens[0], 1);
        aed.startDmgAnimTime = rtTime;
        _dataList.Add(tokens[0], aed);
      }
    }
  }

  /// <returns>Returns null if error</returns>
  private Transform[] _getBonesData(string root)
  {
    if (string.IsNullOrEmpty(root))
    {
      Debug.LogError(string.Format("Null or empty rootDummy bone for '{0}'.", name));
      return null;
    }

    var tr = transform.FindChild(root);
    if (null == tr || ! ((bool)tr))
    {
      Debug.LogError(string.Format("RootDummy bone({0}) for game object '{1} not found.'",
        root, name));
      return null;
    }

    // Get bone array
    var bones = tr.GetComponentsInChildren<Transform>(true);
    if (null == bones || 0 == bones.Length)
    {
      Debug.LogError(string.Format("Can't get childs component from RootDummy bone({0}), game object '{1}'.",
        root, name));
      return null;
    }
    rootDummyTransform = bones[0];
    return bones;
  }

  /// <summary>
  /// The dictionary capacity follows the list size. Each non-empty entry is parsed against the
  /// bones, and its effect instances are deactivated so they stay hidden until played.
  /// </summary>
  private void _parseListEffectsByAnim(Transform[] bones)
  {
    // parse onFrame effect for anim
    int count = 0;
    if (null != listEffectsByAnim)
    {
      count = listEffectsByAnim.Count;
    }
    _dataList = new Dictionary<string, AnimEffectData>(count);
    if (null != listEffectsByAnim)
    {
      foreach (string eff in listEffectsByAnim)
      {
        if (string.IsNullOrEmpty(eff))
        {
          continue;
        }

        AnimEffectData data = AnimDataParser.parse(eff, gameObject, bones);
        if (null == data)
        {
          _log.Error("Invalid parse data({0}) for {1}.", eff, name);
          continue;
        }

        _dataList.Add(data.name, data);

        // detach all effects
        if (null != data.effects)
        {
          foreach (var evd in data.effects)
          {
            if (null != evd.instances)
            {
              foreach (var inst in evd.instances)
              {
                inst.active = false;
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Idle is forced to loop, which is what lets the idle entry end early while the clip keeps
  /// running.
  /// </summary>
  void Start()
  {
    _smoothRotation = new SmoothRotation(transform);
    animation["idle"].wrapMode = WrapMode.Loop;
    _soundPlayer = GetComponent<SoundPlayer>();
    if (null == _soundPlayer)
    {
      _log.Error("Can't get component 'SoundPlayer' for {0}", gameObject.name);
    }
  }

  /// <summary>
  /// The first frame runs _onFirstUpdate. After that, throwables, the play queue, rotation, effects
  /// and the stack's ability helpers all advance by the same frame delta.
  /// </summary>
  void Update()
  {
    if (_firstUpdate)
    {
      _firstUpdate = false;
      _onFirstUpdate();
    }

    float dTime = Time.deltaTime;

    _throwablePlayer.update(dTime);
    _updateAnimPlay(dTime);
    _smoothRotation.update(dTime);
    _effectsPlayer.update(dTime);

    // update abilityHelpers
    if (null != stack)
    {
      stack.postAbilityHelper.update(dTime);
      stack.chainAbilityHelper.update(dTime);
    }
  }

  void _addPlayQueue(string animationName,
                     Action<AnimationState> startCallback,
                     Action<AnimationState> endCallback)
  {
    PlayData pd = _createPlayData(animationName, startCallback, endCallback);
    _queue.Enqueue(pd);
  }

  void _playForce(string animationName,
                  Action<AnimationState> startCallback,
                  Action<AnimationState> endCallback)
  {
    animation.Stop();
    _queue.Clear();
    _currPlay = _createPlayData(animationName, startCallback, endCallback);
    _playForce(_currPlay);
  }

  PlayData _createPlayData(string animationName,
                           Action<AnimationState> startCallback,
                           Action<AnimationState> endCallback)
  {
    AnimationState ast = animation[animationName];
    PlayData pd = new PlayData(ast, startCallback, endCallback);
    return pd;
  }

  /// <summary>
  /// An entry counts as finished once less than half a frame remains, so it ends on the nearest
  /// frame: remainTime 0.02 minus dTime 0.016 leaves 0.004, which is below 0.008, so it ends now.
  /// Idle and rare entries keep remainTime at float.Epsilon, so they finish on their first Update.
  /// </summary>
  void _updateAnimPlay(float dTime)
  {
    if (null != _currPlay)
    {
      _currPlay.remainTime -= dTime;
      if (_currPlay.remainTime < dTime/2f) // is last frame
      {
        // inform about completed
        if (null != _currPlay.endCallback)
        {
          _currPlay.endCallback(_currPlay.ast);
        }
        _currPlay = null;

        // go to next animation in queue
        if (_queue.Count > 0)
        {
          _currPlay = _queue.Dequeue();
          _playForce(_currPlay);
        }
        else
        {
          isBusy = false;
        }
      }

      // check remainTimeStartDmgAnimToTarg
      if ((null != _currPlay) && (!float.IsNaN(_currPlay.remainTimeStartDmgAnimToTarg)))
      {
        _currPlay.remainTimeStartDmgAnimToTarg -= dTime;
        if (_currPlay.remainTimeStartDmgAnimToTarg <= dTime/2f) // time out
        {
          _currPlay.remainTimeStartDmgAnimToTarg = float.NaN;
          interaction(manager.interactionData);
        }
      }
    }
    else if (_queue.Count > 0)
    {
      _currPlay = _queue.Dequeue();
      _playForce(_currPlay);
    }
  }

  /// <summary>
  /// For death, a camera death animation can retime the clip to match the camera: a 2 s clip with a
  /// 4 s camera animation gets speed 0.5 and remainTime 4. The clip is rewound, and the start
  /// callback runs before Play.
  /// </summary>
  void _playForce(PlayData pd)
  {
    bool isDeath = false;
    if ("death" == pd.animName)
    {
      _isSetDeathAnim = true;
      isDeath = true;
      if (null != arena && null != arena.arenaCamera)
      {
        var cameraEventAnimation = arena.arenaCamera.GetComponent<CameraEventAnimation>();
        float animTime = float.Epsilon;
        if (null != cameraEventAnimation)
        {
          if (stack.unitStackBase.unitBase.unitDescription.cameraAnimOfDeathEnabled &&
            cameraEventAnimation.PlayDeathUnitAnimation(transform.position,
              arena.arenaCamera.transform.position, out animTime))
          {
            pd.ast.speed = pd.ast.length/animTime;
            pd.remainTime = animTime;
          }
        }
      }
    }
    pd.ast.time = 0;
    // inform about started
    if (null != pd.startCallback)
    {
      pd.startCallback(pd.ast);
    }
    animation.Play(pd.animName);
    isBusy = true;
    _playedRare = false;

    // The corpse goes onto the stack's current cell, or onto its dead cell when it has none, and
    // the outline under the mouse is removed.
    if (isDeath)
    {
      var buf = (null == stack.cell) ? stack.deadCell : stack.cell;
      if (null != buf)
      {
        buf.setDeadUnit(stack);
        UnitOutlineHelper.mouseLeaveCell(buf, arena);
      }
    }
    else if ("rare" == pd.animName)
    {
      _playedRare = true;
    }

    // When no sound matches, a null clip is passed. Looping clips request looping sound.
    AudioClip clip = null;
    _sounds.TryGetValue(pd.animName, out clip);
    _soundPlayer.Play(clip, WrapMode.Loop == pd.ast.wrapMode);

    // Effects start immediately. Throwables fire now only when no damage start time is set;
    // otherwise the timer is armed, and _updateAnimPlay runs interaction later.
    if (_dataList.ContainsKey(pd.animName))
    {
      AnimEffectData data = _dataList[pd.animName];
      _effectsPlayer.playAuto(data);

      if (Single.IsNaN(data.startDmgAnimTime))
      {
        Transform currTargTransf;
        Vector3 thPt = _getThTargetPoint(out currTargTransf);
        _throwablePlayer.play(data, thPt, currTargTransf, manager.interactionData);
      }
      else
      {
        pd.remainTimeStartDmgAnimToTarg = data.startDmgAnimTime;
      }
    }
  }

  /// <summary>
  /// Converts the target model's local throwDestinationPoint to world space. Without initialised
  /// interaction data, it falls back to this unit's own position.
  /// </summary>
  Vector3 _getThTargetPoint(out Transform currTargTransf)
  {
    if (manager.interactionData.isInit)
    {
      currTargTransf = manager.interactionData.targetCast.unitModel.gameObj.transform;
      return currTargTransf.TransformPoint(
        manager.interactionData.targetCast.unitModel.player.throwDestinationPoint);
    }
    currTargTransf = transform;
    return transform.position;
  }

  /// <summary>
  /// A rare clip plays only while idle. Successful rolls with probability rareChance are first
  /// spent on skipping: with skipRareCount 2, the third success plays rare and resets the counter.
  /// </summary>
  void _endIdle()
  {
    if (!isBusy && (RandomStatic.NextDouble() < rareChance))
    {
      if (_skipRareCount > 0)
      {
        _skipRareCount--;
      }
      else
      {
        manager.playOnce("rare", false);
        _skipRareCount = skipRareCount;
      }
    }
  }

  /// <summary>
  /// Returns to idle unless some other clip is already playing.
  /// </summary>
  void _endRare()
  {
    _playedRare = false;
    if (!isBusy)
    {
      manager.playOnce("idle", false);
    }
  }

  /// <summary>
  /// A NaN delay shows the model at once. Otherwise Invoke calls _showModel by name after the
  /// delay, and the unit stays busy until then.
  /// </summary>
  void _onFirstUpdate()
  {
    playStartAnim();
    if (float.IsNaN(_delayBeforeVisible))
    {
      _showModel();
    }
    else
    {
      isBusy = true; // Do not allow play other anim
      Invoke("_showModel", _delayBeforeVisible);
    }

    var cellBase = stack.unitStackBase.getPlaceCellRef();
    if (null != cellBase)
    {
      cellBase.cellClient.stackId = cellBase.cellClient.stackId;
    }
  }

  void _showModel()
  {
    stack.unitOutlineHelper.showRenderModel();
    isBusy = false;
  }

  /// <summary>
  /// Takes effect only if called before the first Update.
  /// </summary>
  public void setDelayBeforeVisible(float delay)
  {
    _delayBeforeVisible = delay;
  }

  /// <summary>
  /// Destroys the prefixed bones collected in Awake and empties the list, so later calls do
  /// nothing.
  /// </summary>
  void _onRemove()
  {
    if ((null != _listRemovedGo) && (0 != _listRemovedGo.Count))
    {
      _listRemovedGo.ForEach(delegate(GameObject go) { Destroy(go); });
      _listRemovedGo.Clear();
    }
  }

  /// <summary>
  /// Matches the prefix case-insensitively. The list is created lazily and stays null when no bone
  /// matches.
  /// </summary>
  void _getRemovedGo(Transform[] bones)
  {
    foreach (Transform value in bones)
    {
      if (value.name.StartsWith(prefixRemovedGo, StringComparison.OrdinalIgnoreCase))
      {
        if (null == _listRemovedGo)
        {
          _listRemovedGo = new List<GameObject>();
        }
        _listRemovedGo.Add(value.gameObject);
      }
    }
  }

  private static readonly Logger _log = Logger.get(typeof(AnimationPlayer));
  /// <summary>
  /// One generator shared by all instances, used for random idle phases.
  /// </summary>
  private static System.Random _rnd = new System.Random();
  private static bool _commonBusyFlag = false;

  public const string prefixRemovedGo = "_removed";
  public string checkedAnimationName = String.Empty;

  public List<string> listEffectsByAnim;
  public List<string> startDamageAnimation;
  public List<AudioClip> audioClipList = new List<AudioClip>();
  public string RootDummy = string.Empty;
  public Vector3 throwDestinationPoint = Vector3.up;
  public Vector3 effectHeadPoint = new Vector3(0f, 1.8f, 0f);
  public Vector3 effectBodyPoint = new Vector3(0f, 0.9f, 0f);

  [HideInInspector]
  public Transform rootDummyTransform;

  public float rareChance = 0.4f;
  public int skipRareCount = 2;

  List<GameObject> _listRemovedGo;
  bool _isSetDeathAnim;
  int _skipRareCount;
  bool _playedRare;
  /// <summary>
  /// Keyed by clip name. _parseListEffectsByAnim replaces this dictionary when bones are found.
  /// </summary>
  Dictionary<string, AnimEffectData> _dataList = new Dictionary<string, AnimEffectData>();
  EffectsPlayer _effectsPlayer;
  /// <summary>
  /// The running entry, or null when nothing is playing; _queue holds the entries waiting behind
  /// it.
  /// </summary>
  PlayData _currPlay;

  Queue<PlayData> _queue = new Queue<PlayData>();
  AnimationManager _manager;
  UnitStack _stack;

  AnimationSpeed _animsSpeed;
  bool _isBusy;
  SoundPlayer _soundPlayer;
  SmoothRotation _smoothRotation;
  
  private Dictionary<string, AudioClip> _sounds = new Dictionary<string, AudioClip>();
  private ThrowablePlayer _throwablePlayer = new ThrowablePlayer();
  private AbilityUsingData _abilityUsingData = new AbilityUsingData();

  /// <summary>
  /// Turns the transform around Y at a constant rate for a fixed time. The rate is the gap between
  /// NeighborsMath.radEqual60 and the angle's magnitude, divided by the time and converted to
  /// degrees. The sign of the angle decides the direction of the turn.
  /// </summary>
  private class SmoothRotation
  {
    public SmoothRotation(Transform transform)
    {
      _transform = transform;
    }

    public bool isActive
    {
      get
      {
        return _active;
      }
    }

    public void activate(float angle, float time)
    {
      _remainTime = time;
      if (angle >= 0)
      {
        _delta = -Battle.Geometry.rad2deg(
          (NeighborsMath.radEqual60 - angle)/time);
      }
      else
      {
        _delta = Battle.Geometry.rad2deg(
          (NeighborsMath.radEqual60 - Mathf.Abs(angle))/time);
      }
      _active = true;
    }

    public void deActivate()
    {
      _active = false;
    }

    /// <summary>
    /// Stops once less than half a frame remains, and that last partial step is not applied.
    /// </summary>
    public void update(float dTime)
    {
      if (isActive)
      {
        _remainTime -= dTime;
        if (_remainTime <= dTime/2)
        {
          _active = false;
          return;
        }

        Vector3 angles = _transform.rotation.eulerAngles;
        angles.y -= dTime*_delta; 
        _transform.rotation = Quaternion.Euler(angles);
      }
    }

    bool _active;
    Transform _transform;
    float _remainTime = float.Epsilon;
    float _delta = float.Epsilon;
  }

  /// <summary>
  /// For idle and rare, remainTime stays at float.Epsilon instead of length/speed, so the queue
  /// treats them as finished on the next frame while the clip keeps playing.
  /// </summary>
  private class PlayData
  {
    public PlayData(AnimationState ast, 
                    Action<AnimationState> startCallback, 
                    Action<AnimationState> endCallback)
    {
      this.ast = ast;
      this.startCallback = startCallback;
      this.endCallback = endCallback;

      if (("idle" == ast.name) || ("rare" == ast.name))
      {
        return;
      }
      remainTime = ast.length/ast.speed;
    }

    public string animName
    {
      get
      {
        return ast.name;
      }
    }

    public AnimationState ast;
    public Action<AnimationState> startCallback;
    public Action<AnimationState> endCallback;
    public float remainTime = float.Epsilon;
    /// <summary>
    /// NaN means no damage timing is pending for this entry.
    /// </summary>
    public float remainTimeStartDmgAnimToTarg = Single.NaN;
  }

  bool _firstUpdate = true;
  float _delayBeforeVisible = float.NaN;
}
