/*
 * A component for one renderer inside a unit model that lets the unit be hidden, shown, drawn
 * see-through, or faded in or out. On Start it finds the root object's AnimationPlayer, registers
 * with that stack's UnitOutlineHelper and hides itself; from then on the helper drives it along
 * with the rest of the unit. Transparency swaps in materialForTransparent when one is set and
 * changes the material alpha. A fade run by Update ends by restoring the original material.
 */
using Common.Logger;
using UnityEngine;

public class TransparentCorpse : MonoBehaviour
{
    public readonly static Logger _log = Logger.@get(typeof(TransparentCorpse));

    public float alphaForTransparent = 0.35f;
    public float alphaForNormal = 1.0f;

    public Material materialForTransparent;

    private Material _originMaterial;

    //smooth show
    private float _remainTime = float.Epsilon;
    private float _fullTime = float.Epsilon;
    private float _startAlpha = float.Epsilon;
    private float _endAlpha = float.Epsilon;
    private bool _isStartSmoothShown = false;

    public void hide()
    {
        renderer.enabled = false;
    }

    public void show()
    {
        renderer.enabled = true;
    }

    public void startChengeAlphaForRenderModel(float start, float end, float time)
    {
        renderer.enabled = true;

        if (null != materialForTransparent)
        {
            renderer.material = materialForTransparent;
        }

        _setTransparent(start);

        _isStartSmoothShown = true;

        _remainTime = _fullTime = time;

        _startAlpha = start;
        _endAlpha = end;
    }

    /// <summary>
    /// This and setAsNormal act only while the renderer is enabled, so a hidden part stays hidden
    /// and untouched.
    /// </summary>
    public void setAsTransparent()
    {
        if (renderer.enabled)
        {
            if (null != materialForTransparent)
            {
                renderer.material = materialForTransparent;
            }
            _setTransparent(alphaForTransparent);
        }
    }

    public void setAsNormal()
    {
        if (renderer.enabled)
        {
            if (null != _originMaterial)
            {
                renderer.material = _originMaterial;
            }
            _setTransparent(alphaForNormal);
        }
    }

    /// <summary>
    /// Logs an error and stays unregistered if this object has no parent, the root has no
    /// AnimationPlayer or there is no renderer.
    /// </summary>
    private void Start()
    {
        var parent = this.transform.parent;
        if (null == parent)
        {
            _log.Error("TransparentCorpse.Start(): You can't set this script in primary game object, name={0}", gameObject.name);
            return;
        }
        while (null != parent.parent)
        {
            parent = parent.parent;
        }
        if (null != parent)
        {
            var anim = parent.GetComponent<AnimationPlayer>();

            if (null == anim)
            {
                _log.Error("TransparentCorpse.Start(): Can't find 'AnimationPlayer' component in primary game object name='{0}', requester game object name='{1}'.", parent.gameObject.name, gameObject.name);
                return;
            }

            if (null == renderer)
            {
                _log.Error("TransparentCorpse.Start(): Can't find 'Renderer' component in this game object name='{0}', primary game object name='{1}'", gameObject.name, parent.gameObject.name);
                return;
            }

            _originMaterial = renderer.material;

            anim.stack.unitOutlineHelper.addRenderItem(this);

            hide();
        }
    }

    /// <summary>
    /// The alpha-test cutoff moves by the same amount as the alpha. Example: alpha going from 1.0
    /// to 0.35 with a cutoff of 0.5 leaves the cutoff at -0.15.
    /// </summary>
    private void _setTransparent(float alpha)
    {
        var col = renderer.material.color;
        float delta = alpha - col.a;
        col.a = alpha;
        renderer.material.color = col;

        if (renderer.material.HasProperty("_Cutoff"))
        {
            float g = renderer.material.GetFloat("_Cutoff");
            renderer.material.SetFloat("_Cutoff", g + delta);
        }
    }

    private void Update()
    {
        if (_isStartSmoothShown)
        {
            _remainTime -= Time.deltaTime;

            // When the fade ends, the original material comes back and the end alpha is set on it.
            if (_remainTime < float.Epsilon)
            {
                if (null != _originMaterial)
                {
                    renderer.material = _originMaterial;
                }

                _setTransparent(_endAlpha);

                _isStartSmoothShown = false;
                _startAlpha = _endAlpha = _remainTime = _fullTime = float.Epsilon;
            }
            else
            {
                // The ratio falls from 1 to 0 and blends from the start alpha toward the end
                // alpha. Example: start 0, end 1 and time 2 give a ratio of 0.75 and an alpha of
                // 0.25 after 0.5 seconds.
                float fullAlpha = _remainTime / _fullTime;

                var tempAlpha = _endAlpha - _endAlpha * fullAlpha + (_startAlpha * fullAlpha);

                _setTransparent(tempAlpha);
            }
        }
    }
}
