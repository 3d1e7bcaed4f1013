/*
 * Keeps one selection effect over a cell. show removes any previous effect, then instantiates the
 * self or enemy prefab at the cell. show(null) and hide remove it: a self effect is destroyed at
 * once, while an enemy effect plays its flip animation and is destroyed after half a second.
 * cellId reports the selected cell, or -1 when there is none.
 */
using Common.Logger;
using UnityEngine;


public class CellSelect : MonoBehaviour
{
	private const string ANIM_FLIP = "fx_unit_select_flip";

	private static readonly Logger _log = Logger.get(typeof(CellSelect));

	private int _cellId = -1;
	
	private GameObject _currSelect;
	private bool _self;
	private float _delayDestroyEnemySelect = 0.5f;

	public GameObject selectSelfPrefab;
	public GameObject selectEnemyPrefab;


	public int cellId { get { return _cellId; } }
	public void show(Cell cell, bool self)
	{
		if (null == cell)
		{
			_cellId = -1;
			
			if (null != _currSelect)
			{
				if (_self)
				{
					Destroy(_currSelect);
				}
				else
				{
					_currSelect.animation.Play(ANIM_FLIP);
					Destroy(_currSelect, _delayDestroyEnemySelect);
				}
				_currSelect = null;
			}
			return;
		}

		// Goes through the null branch first, so at most one effect exists at a time.
		hide();

		_cellId = cell.id;
		_self = self;

		
		// instantiate the new current select
		GameObject prefab = self ? selectSelfPrefab : selectEnemyPrefab;
		_currSelect = Instantiate(prefab, cell.transform.position, Quaternion.AngleAxis(0, Vector3.up)) as GameObject;
		
		// if enemy
		if (!self)
		{
			// setup animation "open close"
			_currSelect.animation[ANIM_FLIP].wrapMode = WrapMode.Once;
			// Stops any auto-played animation, so the flip plays only when the selection is
			// removed.
			_currSelect.animation.Stop();
		}
	}
	public void hide()
	{
		show(null, false);
	}
	

	void Start()
	{
		hide();
		if (null == selectSelfPrefab)
		{
			_log.Fatal("Not set effect for 'unit select self'");
		}
		if (null == selectEnemyPrefab)
		{
			_log.Fatal("Not set effect for 'unit select enemy'");
		}
	}

	public void OnDestroy()
	{
        Destroy(_currSelect);
		_currSelect = null;
		_cellId = -1;

		selectEnemyPrefab = null;
		selectSelfPrefab = null;
        // Runs after the prefab references are dropped, so unused assets can be unloaded.
        Resources.UnloadUnusedAssets();
	}
} // class CellSelect
