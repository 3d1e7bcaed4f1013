/*
 * Helpers that play out ability results in battle. ThrowablePlayer schedules projectiles from an
 * AnimEffectData: play queues one ThData per throwable and update counts down each delay and
 * spawns the object through ThrowFactory. The first, primary projectile's hit callback applies its
 * interaction and ends the arena command. TargetData and AbilityUsingData carry per-target
 * results. AbilityUsingHelper applies server-sent stack parameters, builds loot fly-text and plays
 * death or damage animations and effects. It also gathers chain-ability targets in one static
 * UseChainData, ordered by distance, until playChainInteraction starts them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Battle1;
using BattleLogic1;
using Battle;
using BattleClientProtocol;
using RPG;
using Units;
using Loot;
using Common;
using System.IO;
using Common.Logger;


namespace Battle
{
public class ThrowablePlayer
{
    /// <summary>
    /// Per-projectile state: remainStart counts down seconds to the spawn, and alreadyCreate flips
    /// once the object exists.
    /// </summary>
    public class ThData
    {
        public bool alreadyCreate;
        public Throwable obj;
        public ThrowableData thd;
        public Vector3 targetPt;
        public Transform targetTransform;
        public InteractionData interactionData;
        public bool isPrimary;
        /// <summary>
        /// _create overwrites this default with the throwable's start delay.
        /// </summary>
        public float remainStart = float.Epsilon;
    }

    /// <summary>
    /// Must be set before update, play or any hit callback, since all of them dereference _parent.
    /// </summary>
    public void setParent(UnitStack stack)
    {
        _parent = stack;
    }

    /// <summary>
    /// A run still in progress is ended first by _forceEnding. Then one entry is queued per
    /// throwable and the first becomes primary. Without throwables nothing is queued and _isPlayed
    /// keeps its value.
    /// </summary>
    public void play(AnimEffectData aed, Vector3 targetPt, Transform currTargTransf, InteractionData interactionData)
    {
        if (_isPlayed)
        {
            _forceEnding();
        }

        if (aed != null && aed.throwable != null && aed.throwable.Count > 0)
        {
            foreach (ThrowableData thd in aed.throwable)
            {
                ThData th = _create(thd, targetPt, currTargTransf, interactionData);
                if (th != null)
                {
                    _list.AddLast(th);
                }
            }
            if (_list.Count == 0)
            {
                _log.Error("Can't create data for throwable objects.");
            }
            else
            {
                // Only the primary entry gets the hit callback and interaction data, so only it
                // reports the command end on hit.
                _list.First.Value.isPrimary = true;
                _isPlayed = true;
            }
        }
    }

    /// <summary>
    /// Called each frame with the elapsed seconds. Example: delay 0.5 and dTime 0.2 give 0.3, 0.1,
    /// then -0.1, so the object spawns on the third call. Spawned entries stay in the list until
    /// hit or forced ending.
    /// </summary>
    public void update(float dTime)
    {
        for (LinkedListNode<ThData> ln = _list.First; ln != null; ln = ln.Next)
        {
            ThData td = ln.Value;
            if (!td.alreadyCreate)
            {
                td.remainStart -= dTime;
                if (td.remainStart <= float.Epsilon)
                {
                    Throwable.InitData initData = new Throwable.InitData();
                    // Direction is the parent's facing at spawn time, and TransformPoint turns the
                    // stored local offset into a world position.
                    initData.direction = _parent.gameObj.transform.forward;
                    if (td.isPrimary) {
                        initData.hitCallback = _hitToTarget;
                        initData.interactionData = td.interactionData;
                    } else {
                        // Secondary projectiles have no callback, so they leave the list only
                        // through _forceEnding.
                        initData.hitCallback = null;
                        initData.interactionData = null;
                    }

                    initData.parent = _parent.gameObj;
                    initData.prefab = td.thd.prefab;
                    initData.startPos = _parent.gameObj.transform.TransformPoint(td.thd.startPos);
                    initData.targetPoint = td.targetPt;
                    initData.targetTransform = td.targetTransform;

                    td.obj = ThrowFactory.singleton.create(ref initData);
                    // Returning here skips the later entries this frame; the failed entry stays
                    // uncreated with an expired delay, so the next update tries it again.
                    if (null == td.obj)
                    {
                        _log.Error("Error create throwable object for unitId={0}", _parent.id);
                        return;
                    }

                    // While the primary projectile flies the manager flag is cleared, and
                    // commandManager.ended is called from _hitToTarget or _forceEnding.
                    if (td.isPrimary)
                        _parent.manager.needNotifyCmdMngr = false;

                    td.alreadyCreate = true;
                }
            }
        }
    }

    public ThrowablePlayer()
    {
    }

//---------------- private

    private static readonly Logger _log = Logger.get(typeof(ThrowablePlayer));

    private UnitStack _parent;
    private bool _isPlayed;
    private LinkedList<ThData> _list = new LinkedList<ThData>();

    /// <summary>
    /// Ends the current run at once: the primary's command is ended even if its object never
    /// spawned, and pending interactions are applied before their objects are destroyed.
    /// </summary>
    private void _forceEnding()
    {
        LinkedListNode<ThData> next;
        for (LinkedListNode<ThData> ln = _list.First; ln != null; ln = next) {
            // Next is read before Remove, because a removed node's Next becomes null.
            next = ln.Next;
            if (ln.Value.isPrimary)
 {
                _parent.player.arena.commandManager.ended();
            }
            _list.Remove(ln);
            if (ln.Value.obj == null)
                continue;
            // An interaction still pending is applied now, so its result is not lost when the
            // object is destroyed.
            if (ln.Value.obj.interactionData != null && ln.Value.obj.interactionData.isInit)
            {
                _parent.player.interaction(ln.Value.obj.interactionData);
            }

            // DestroyImmediate removes the object within this frame.
            UnityEngine.Object.DestroyImmediate(ln.Value.obj.gameObject);
        }
        _isPlayed = false;
    }

    private ThData _create(ThrowableData thd, Vector3 targetPt, Transform currTargTransf, InteractionData interactionData)
    {
        ThData res = new ThData();
        res.remainStart = thd.startDelay;
        res.thd = thd;
        res.targetPt = targetPt;
        res.targetTransform = currTargTransf;
        // Each entry stores the result of getCopy rather than the caller's instance;
        // interactionData must not be null here.
        res.interactionData = interactionData.getCopy() as InteractionData;
        return res;
    }

    /// <summary>
    /// Hit callback of the primary projectile: it applies the interaction, removes the matching
    /// entry, ends the command if that entry is primary and clears _isPlayed once the list is
    /// empty. The object is destroyed with a delay in every case.
    /// </summary>
    private void _hitToTarget(Throwable obj)
    {
        if (obj.interactionData != null && obj.interactionData.isInit)
        {
            _parent.player.interaction(obj.interactionData);
        }
        for (LinkedListNode<ThData> ln = _list.First; ln != null; ln = ln.Next)
        {
            if (ln.Value.obj.Equals(obj))
            {
                if (ln.Value.isPrimary) {
                    _parent.player.arena.commandManager.ended();
                }
                _list.Remove(ln);
                if (_list.Count == 0) {
                    _isPlayed = false;
                }
                break;
            }
        }
        obj.destroyWithDelay();
    }

}

/// <summary>
/// Result for one target of an ability use. In playInteractionAnimation_old, needPlayDeathAnim
/// takes precedence over needPlayDmgAnim.
/// </summary>
public class TargetData
{
    public UnitStack stack;
    public TryActionResult tryActionResult;
    public UnityEngine.Object effect;
    public Battle.ChangedParamsData changedParamsData;
    public bool needPlayDmgAnim;
    public bool needPlayDeathAnim;
}

/// <summary>
/// isInit is true after set() and false after reset().
/// </summary>
public class AbilityUsingData
{
    public bool isInit { get { return _inited; } }

    public UnitStack targetCast;
    public RPG.AbilityBase abil;
    public List<TargetData> mainTargets = new List<TargetData>();
    public Dictionary<uint, LinkedList<PostAbilityData>> postAbilities;
    public ApplyChainAbilData applyChainAbilData;

    /// <summary>
    /// targetCast survives reset, and postAbilities is emptied in place rather than nulled.
    /// </summary>
    public void reset()
    {
        _inited = false;
        mainTargets.Clear();
        if (postAbilities != null)
            postAbilities.Clear();
        abil = null;
        applyChainAbilData = null;
    }

    public void set()
    {
        _inited = true;
    }

    /// <summary>
    /// mainTargets receives the same TargetData references. postAbilities becomes a new dictionary
    /// that shares the source's linked lists, and applyChainAbilData gets a new object filled by
    /// its own copyFrom.
    /// </summary>
    public void copyFrom(AbilityUsingData aud)
    {
        _inited = aud.isInit;
        targetCast = aud.targetCast;
        abil = aud.abil;

        mainTargets.Clear();
        mainTargets.AddRange(aud.mainTargets);
        if (aud.postAbilities == null) {
            postAbilities = null;
        }
        else {
            postAbilities = new Dictionary<uint, LinkedList<PostAbilityData>>(aud.postAbilities);
        }

        if (aud.applyChainAbilData == null) {
            applyChainAbilData = null;
        }
        else {
            applyChainAbilData = new ApplyChainAbilData();
            applyChainAbilData.copyFrom(aud.applyChainAbilData);
        }
    }

    private bool _inited;

    private static readonly Logger _log = Logger.get(typeof(AbilityUsingData));
    private static Logger _logger { get { return _log; } }
}

public static class AbilityUsingHelper
{
    /// <summary>
    /// Only CurrHealth and CurrUnitCount are applied; other names and null entries are ignored.
    /// Convert.ToUInt32 throws on values it cannot convert to an unsigned integer. A unit count of
    /// zero switches the target from the damage animation to the death animation.
    /// </summary>
    public static void parseAndSetStackParams(UnitStack us, List<StackParam> list, TargetData td)
    {
        if (us != null && list != null)
        {
            int cnt = list.Count;
            if (cnt > 0)
            {
                for (int i = 0; i < cnt; ++i)
                {
                    StackParam sp = list[i];
                    if (sp != null) {
                        switch (sp.paramName) {
                            case ChangedPrms.CurrHealth:
                                us.currHealth = System.Convert.ToUInt32(sp.value);
                                break;
                            case ChangedPrms.CurrUnitCount:
                                us.count = System.Convert.ToUInt32(sp.value);
                                if (us.count == 0 && td != null) {
                                    td.needPlayDmgAnim = false;
                                    td.needPlayDeathAnim = true;
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the stack id is unknown. Loot fly-text is added only when the target stack
    /// is not owned by the current player.
    /// </summary>
    public static TargetData prepareTargetData(BattleClientProtocol.Target target, UnitStack caster, RPG.AbilityBase abil, Arena arena, ChangedParamsParser.AbilityUsingType type)
    {
        TargetData res = new TargetData();
        res.stack = arena.units.getUnitStackById(target.stackId);
        if (res.stack == null)
        {
            _log.Error("Can't get stack by id={0}.", target.stackId);
            return null;
        }

        res.tryActionResult = target.tryActionResult;
        res.needPlayDmgAnim = isNeedPlayDmgAnim_old(abil);

        if (target.lootedData != null && arena.currPlayer.objectId != res.stack.ownerObjId) {
            // res.changedParamsData is created here when it does not hold an object yet.
            if (res.changedParamsData == null) {
                res.changedParamsData = new Battle.ChangedParamsData();
            }
            if (res.changedParamsData.forFlyText == null) {
                res.changedParamsData.forFlyText = new List<FlyTextParamsData>();
            }

            parseLootedInfo_old(arena, res.changedParamsData.forFlyText, target.lootedData);
        }

        return res;
    }

    /// <summary>
    /// One fly-text line is added for money, then one per known item; unknown item ids are logged
    /// and skipped.
    /// </summary>
    public static void parseLootedInfo_old(Arena arena, List<FlyTextParamsData> list, BattleLootInfo lootInfo)
    {
        if (lootInfo.money > 0) {
            FlyTextParamsData ftp = new FlyTextParamsData(TextManager.Singleton.ParseAndFormat("ChangedParam_Loot", "textures/items/HeroItem_Quest_gold_bar", lootInfo.money), arena.arenaForm.flyVelocitySlow);
            list.Add(ftp);
        }
        if (lootInfo.loot != null && lootInfo.loot.Count > 0) {
            lootInfo.loot.ForEach((BattleLootInfo.Item item) => {
                ItemDesc itemDesc = GameCore.getSession().itemsConstructor.getBaseItemDesc(item.id);
                if (itemDesc == null) {
                    _log.Error("AbilityUsingHelper.parseLootedInfo(): can't get item by id={0}.", item.id);
                } else {
                    // The icon path loses its extension and gains a "textures/" prefix. Example:
                    // "items\sword.png" becomes "textures/items/sword", with any backslashes
                    // turned into '/'.
                    string icon = System.IO.Path.GetDirectoryName(itemDesc.icon);
                    icon = System.IO.Path.Combine(icon, System.IO.Path.GetFileNameWithoutExtension(itemDesc.icon));
                    icon = System.IO.Path.Combine("textures/", icon);
                    icon = icon.Replace('\\', '/');

                    FlyTextParamsData ftp = new FlyTextParamsData(TextManager.Singleton.ParseAndFormat("ChangedParam_Loot", icon, item.count), arena.arenaForm.flyVelocitySlow);
                    list.Add(ftp);
                }
            });
        }
    }

    /// <summary>
    /// Damage animation plays for Damage and Dot abilities, and for Vampiric ones only when they
    /// drain MaxHealth.
    /// </summary>
    public static bool isNeedPlayDmgAnim_old(RPG.AbilityBase ability)
    {
        bool needPlay = false;
        if (ability != null) {
            if (ability.classAbility == RPG.ClassAbility.Damage || ability.classAbility == RPG.ClassAbility.Dot) {
                needPlay = true;
            }
            else if (ability.classAbility == RPG.ClassAbility.Vampiric) {
                RPG.VampiricAbility va = ability as RPG.VampiricAbility;
                needPlay = va.vampiredParam == RpgParams.MaxHealth;
            }
        }
        return needPlay;
    }

    /// <summary>
    /// An empty name returns null without logging. Chain effects use their own folder, so "fire"
    /// with isChain becomes "prefabs/effects_chain/fire".
    /// </summary>
    public static UnityEngine.Object getEffectPrefab(string name, bool isChain)
    {
        UnityEngine.Object res = null;
        if (string.IsNullOrEmpty(name) == false)
        {
        string path = isChain ? "prefabs/effects_chain/" + name : "prefabs/effects/" + name;
        res = ResourcesEx.LoadResources<UnityEngine.Object>(path);
        if (null == res)
        {
            _log.Error("Effect name='{0}' not found", path);
        }
        }
        return res;
    }

    /// <summary>
    /// effectLen stays Epsilon unless an effect is played. Death wins over damage, and a vampiric
    /// caster that targets itself plays no damage animation. The second playOnce argument is true
    /// only when the target is not the caster.
    /// </summary>
    public static void playInteractionAnimation_old(TargetData td, UnitStack caster, RPG.AbilityBase abil, out float effectLen)
    {
        effectLen = float.Epsilon;

        if (td.needPlayDeathAnim)
        {
            td.stack.manager.playOnce("death", td.stack.id != caster.id);
        }
        else if (td.needPlayDmgAnim && !(td.stack.id == caster.id && abil.classAbility == ClassAbility.Vampiric))
        {
            td.stack.manager.playOnce("damage", td.stack.id != caster.id);
            td.stack.manager.playOnce("idle", false);
        }

        if (td.stack.updateStackData != null)
        {
            td.stack.updateStackData(td.stack.id);
        }

        if (td.changedParamsData != null)
        {
            td.stack.showLogChat(td.changedParamsData.forLog);
            td.stack.showFlyText(td.changedParamsData.forFlyText);
        }

        if (null != td.effect)
        {
            UnityEngine.Vector3 offs = td.stack.getPointEffectTarget(abil);
            td.stack.player.playEffectOnce(td.effect, offs, out effectLen);
        }
    }

    /// <summary>
    /// Chooses the animation from target.isDead instead of TargetData flags. On death it also
    /// removes the root/stun visuals, and it always finishes by showing the ability's permanent
    /// effect on the target. The receiver effect prefab is loaded on each call.
    /// </summary>
    public static void playInteractionAnimation(UnitStackBase caster, UnitStackBase target, RPG.AbilityBase abil, out float effectLen, ChangedParamsData logData)
    {
        effectLen = float.Epsilon;

        if (target.isDead)
        {
            target.unitModel.manager.playOnce("death", false);
            target.unitModel.player.rootStunShockManager.remove();
        }
        else if (isNeedPlayDmgAnim(abil, target.id == caster.id))
        {
            target.unitModel.manager.playOnce("damage", false);
            target.unitModel.manager.playOnce("idle", false);
        }

        if (target.unitModel.updateStackData != null)
        {
            target.unitModel.updateStackData(target.id);
        }

        if (logData != null)
        {
            target.unitModel.showLogChat(logData.forLog);
            target.unitModel.showFlyText(logData.forFlyText);
        }

        UnityEngine.Object eff = getEffectPrefab(abil.recieverEffect, false);
        if (null != eff)
        {
            UnityEngine.Vector3 offs = target.unitModel.getPointEffectTarget(abil);
            target.unitModel.player.playEffectOnce(eff, offs, out effectLen);
        }

        target.unitModel.player.rootStunShockManager.showPermanentAffected(abil);
    }

    /// <summary>
    /// Vampiric example: draining MaxHealth gives true for a target but false for the caster
    /// itself, so the caster shows no damage animation.
    /// </summary>
    public static bool isNeedPlayDmgAnim(RPG.AbilityBase ability, bool isCaster)
    {
        bool needPlay = false;
        if (ability != null)
        {
            if (ability.classAbility == RPG.ClassAbility.Damage || ability.classAbility == RPG.ClassAbility.Dot)
            {
                needPlay = true;
            }
            else if (ability.classAbility == RPG.ClassAbility.Vampiric)
            {
                RPG.VampiricAbility va = ability as RPG.VampiricAbility;
                needPlay = va.vampiredParam == RpgParams.MaxHealth && !isCaster;
            }
        }
        return needPlay;
    }

    /// <summary>
    /// Must run before a new chain is gathered: addDataInChainList sets caster and ability only
    /// while caster is null, so old values would otherwise remain.
    /// </summary>
    public static void resetChainList()
    {
        _dataForUseChainAbil.reset();
    }

    /// <summary>
    /// The first call fixes the caster, ability and between-target effect. A primary target
    /// overwrites the previous one, and left and right targets share a Pair per distance. Example:
    /// Left at 2, Right at 2, then Left at 1 gives items [dist 1: left] and [dist 2: left and
    /// right].
    /// </summary>
    public static void addDataInChainList(UnitStackBase caster, Battle1.TargetData td, RPG.AbilityBase ab, Battle.ChangedParamsData data)
    {
        UseChainData c = _dataForUseChainAbil;
        if (c.caster == null) {
            c.caster = caster;
            c.ability = ab;
            c.effectBetweenTarget = AbilityUsingHelper.getEffectPrefab(ab.effectBetweenTargetForChain, true);
        }

        switch (td.chainAttackQueueNum)
        {
            case Battle1.TargetData.ChainQueueNum.Primary:
                c.primary.set(td.stack, data);
                break;
            case Battle1.TargetData.ChainQueueNum.Left: {
                    var e = new UseChainData.Entry();
                    e.set(td.stack, data);
                    c.addLeft(e, td.distanceToCastTarget);
                }
                break;
            case Battle1.TargetData.ChainQueueNum.Rigth: {
                    var e = new UseChainData.Entry();
                    e.set(td.stack, data);
                    c.addRight(e, td.distanceToCastTarget);
                }
                break;
        }
    }

    /// <summary>
    /// Plays the primary target at once, then hands all the data to the caster's chainAbilityHelper
    /// starting from index 0.
    /// </summary>
    public static void playChainInteraction()
    {
        UseChainData c = _dataForUseChainAbil;
        if (c.caster == null || c.ability == null || c.primary == null) {
            return;
        }

        float effectLen;
        AbilityUsingHelper.playInteractionAnimation(c.caster, c.primary.stack, c.ability, out effectLen, c.primary.data);

        c.caster.unitModel.chainAbilityHelper.tryShowNext(0, c);
    }

    /// <summary>
    /// items stays sorted by ascending dist, and each dist occurs in at most one Pair.
    /// </summary>
    public class UseChainData
    {
        public class Pair
        {
            public Entry left;
            public Entry right;
            /// <summary>
            /// -1 until the first entry sets the distance.
            /// </summary>
            public int dist = -1;
        }

        public class Entry
        {
            public ChangedParamsData data;
            public UnitStackBase stack;

            public void reset()
            {
                data = null;
                stack = null;
            }

            public void set(UnitStackBase stack, ChangedParamsData data)
            {
                this.stack = stack;
                this.data = data;
            }
        }

        public RPG.AbilityBase ability;
        public UnitStackBase caster;
        public UnityEngine.Object effectBetweenTarget;
        public Entry primary = new Entry();
        public List<Pair> items = new List<Pair>();

        public void reset()
        {
            primary.reset();
            items.Clear();
            caster = null;
            ability = null;
            effectBetweenTarget = null;
        }

        /// <summary>
        /// Adding at a distance already present replaces that Pair's left entry; addRight does the
        /// same for the right side.
        /// </summary>
        internal void addLeft(Entry e, uint dist)
        {
            Pair p = _findPairByDist((int)dist);
            if (p == null)
            {
                p = new Pair();
                p.left = e;
                p.dist = (int)dist;
                _addByDist(p);
            }
            else
            {
                p.left = e;
            }
        }

        internal void addRight(Entry e, uint dist)
        {
            Pair p = _findPairByDist((int)dist);
            if (p == null)
            {
                p = new Pair();
                p.right = e;
                p.dist = (int)dist;
                _addByDist(p);
            }
            else
            {
                p.right = e;
            }
        }

        /// <summary>
        /// Inserts before the first Pair with a greater dist. Example: dists [1, 3] plus 2 goes to
        /// index 1, giving [1, 2, 3].
        /// </summary>
        private void _addByDist(Pair pair)
        {
            int cnt = items.Count;
            if (cnt == 0) {
                items.Add(pair);
            }
            else {
                for (int i = 0; i < cnt; ++i) {
                    if (items[i].dist > pair.dist) {
                        items.Insert(i, pair);
                        return;
                    }
                }
                items.Add(pair);
            }
        }

        private Pair _findPairByDist(int dist)
        {
            return items.Find(p => dist == p.dist);
        }
    }

    /// <summary>
    /// One instance shared by every chain use; resetChainList clears its contents rather than
    /// replacing it.
    /// </summary>
    private static readonly UseChainData _dataForUseChainAbil = new UseChainData();

    private static readonly Logger _log = Logger.get(typeof(AbilityUsingHelper));
}

} //namespace Battle
