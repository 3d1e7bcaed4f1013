/*
 * Controls how one unit stack is drawn: an outline pass for selection and mouse-over, plus the
 * transparency, visibility and fades of the render parts registered with it. Outlines work by
 * rebuilding the material array of the first registered renderer, so they appear only after at
 * least one TransparentCorpse has registered through addRenderItem. The static mouse handlers
 * decide which hovered stack gets an outline while an ability is being aimed. setOutlineMaterials
 * prefers per-unit custom materials and falls back to the arena's defaults.
 */
using System.Collections.Generic;
using Common.Logger;
using UnityEngine;

namespace Battle
{
    public class UnitOutlineHelper
    {
        private static readonly Logger _log = Logger.@get(typeof(UnitOutlineHelper));

        private UnitStack _stack;

        private Material _outlineSelfMaterial;

        private Material _outlineMouseOverSelfMaterial;

        private Material _outlineEnemyMaterial;

        /// <summary>
        /// Starts at the enum's default value and changes only when a material change actually
        /// takes place.
        /// </summary>
        private OutLineStackType _currOutlineType;

        private List<TransparentCorpse> _renderItems;

        public OutLineStackType currOutlineType
        {
            get
            {
                return _currOutlineType;
            }
        }

        public UnitOutlineHelper(UnitStack parent)
        {
            _stack = parent;
        }

        /// <summary>
        /// The material layout is [outline, base] with an outline and [base] without one, so the
        /// base material is taken from index 1 when two exist. Example: from [base], Self gives
        /// [self outline, base] with the base texture copied onto the outline, and switching to
        /// None gives [base] again. A call with the current type, or one made before any render
        /// item exists, is ignored and does not record the type.
        /// </summary>
        public void setOutlineType(OutLineStackType type)
        {
            if ((_currOutlineType != type) &&
                _renderItems != null &&
                _renderItems.Count > 0)
            {
                var rndrModel = _renderItems[0].renderer;

                _currOutlineType = type;

                Material outlineMaterialIssue = null;

                switch (type)
                {
                    case OutLineStackType.Enemy:
                        outlineMaterialIssue = _outlineEnemyMaterial;
                        break;

                    case OutLineStackType.MouseOverSelf:
                        outlineMaterialIssue = _outlineMouseOverSelfMaterial;
                        break;

                    case OutLineStackType.Self:
                        outlineMaterialIssue = _outlineSelfMaterial;
                        break;

                    default:
                        break;
                }

                var mats = rndrModel.materials;
                Material heroMat = null;

                if (mats.Length > 1)
                {
                    heroMat = mats[1];
                }
                else
                {
                    heroMat = mats[0];
                }

                if (null == outlineMaterialIssue)
                {
                    mats = new Material[1];

                    mats[0] = heroMat;
                }
                else
                {
                    outlineMaterialIssue.mainTexture = heroMat.mainTexture;
                    mats = new Material[2];

                    mats[0] = outlineMaterialIssue;
                    mats[1] = heroMat;
                }

                rndrModel.materials = mats;
            }
        }

        public void setOutlineMaterials(ArenaUnits units, Arena arena)
        {
            _outlineEnemyMaterial = _getOutlineMtrlHelper(units.customOutlineEnemyMaterial, arena.outlineEnemyMaterial);

            _outlineMouseOverSelfMaterial = _getOutlineMtrlHelper(units.customOutlineMouseOverSelfMaterial, arena.outlineMouseOverSelfMaterial);

            _outlineSelfMaterial = _getOutlineMtrlHelper(units.customOutlineSelfMaterial, arena.outlineSelfMaterial);
        }

        /// <summary>
        /// Acts only on a live stack on a cell whose stackId is above zero, while an ability is
        /// active and the stack is a valid target for it. The selected stack is left alone so it
        /// keeps its own outline. Own stacks get MouseOverSelf and all others get Enemy, and the
        /// stack is remembered for mouseLeaveCell.
        /// </summary>
        public static void mouseEnterCell(Cell cell, Arena arena)
        {
            if (null != cell && cell.stackId > 0)
            {
                var ust = arena.units.getUnitStackById(cell.stackId);

                if (ust != null &&
                    !ust.isDead &&
                    arena.abilityProcessor.activeAbility != null)
                {
                    if (!arena.abilityProcessor.targetIsPresent(ust))
                    {
                        return;
                    }

                    if (arena.selectedUnit.stack != null &&
                        ust.id == arena.selectedUnit.stack.id)
                    {
                        //selected unit
                        return;
                    }

                    if (ust.ownerObjId == arena.currPlayer.objectId)
                    {
                        ust.unitOutlineHelper.setOutlineType(OutLineStackType.MouseOverSelf);
                    }
                    else
                    {
                        ust.unitOutlineHelper.setOutlineType(OutLineStackType.Enemy);
                    }
                    arena.arenaHelper.stackUnderMouse = ust;
                }
            }
        }

        /// <summary>
        /// Works from stackUnderMouse and clears it first. The selected stack keeps its outline.
        /// </summary>
        public static void mouseLeaveCell(Cell cell, Arena arena)
        {
            var ust = arena.arenaHelper.stackUnderMouse;

            arena.arenaHelper.stackUnderMouse = null;

            if (ust != null)
            {
                if (arena.selectedUnit.stack != null &&
                    ust.id == arena.selectedUnit.stack.id)
                {
                    //selected unit
                    return;
                }

                ust.unitOutlineHelper.setOutlineType(OutLineStackType.None);
            }
        }

        /// <summary>
        /// This and the next methods forward to every registered render item and do nothing before
        /// the first item registers.
        /// </summary>
        public void setUnitAsTransparentCorpse()
        {
            if (_renderItems != null)
            {
                _renderItems.ForEach(it => { it.setAsTransparent(); });
            }
        }

        public void setUnitAsNormalCorpse()
        {
            if (_renderItems != null)
            {
                _renderItems.ForEach(it => { it.setAsNormal(); });
            }
        }

        public void hideRenderModel()
        {
            if (_renderItems != null)
            {
                _renderItems.ForEach(it => { it.hide(); });
            }
        }

        public void showRenderModel()
        {
            if (_renderItems != null)
            {
                _renderItems.ForEach(it => { it.show(); });
            }
        }

        public void startChengeAlphaForRenderModel(float start, float end, float time)
        {
            if (_renderItems != null)
            {
                _renderItems.ForEach(it => { it.startChengeAlphaForRenderModel(start, end, time); });
            }
        }

        /// <summary>
        /// Called from TransparentCorpse.Start; the list is created on first use.
        /// </summary>
        public void addRenderItem(TransparentCorpse item)
        {
            if (_renderItems == null)
            {
                _renderItems = new List<TransparentCorpse>(1);
            }
            _renderItems.Add(item);
        }

        private Material _getOutlineMtrlHelper(Material matCustom, Material matBase)
        {
            if (null == matCustom)
            {
                return matBase;
            }
            return matCustom;
        }

        private Renderer _getComponent<T>(string name) where T : Renderer
        {
            var aRendrs = _stack.gameObj.transform.GetComponentsInChildren<T>();

            if (aRendrs != null)
            {
                foreach (var item in aRendrs)
                {
                    if (item.name == name)
                    {
                        return item;
                    }
                }
            }

            return null;
        }
    }
}
