/*
 * Keeps a shadow object under its parent at a fixed height and horizontal offset while its turn
 * follows the parent. Start records the offset and height. LateUpdate then moves and turns the
 * shadow after the frame's Update calls.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
    public Transform shadow;
    public bool		pressedToTheGround;
    private float _height;
    private float _dX;
    private float _dZ;
    
    
    private void Start()
    {
        if (null != shadow)
        {
            shadow.gameObject.active = true;
            Transform[] _childs = shadow.GetComponentsInChildren<Transform>(true);
            if ((_childs != null) && (_childs.Length > 0))
            {
                foreach( Transform _t in _childs  )
                    _t.gameObject.active = true;
            }
            
            // The horizontal offset from the parent is measured once here and reused every frame.
            _dX = (shadow.position - shadow.parent.position).x;
            _dZ = (shadow.position - shadow.parent.position).z;
            // The fixed height is this object's y, not the shadow's.
            _height = transform.position.y;
        }
        else
        {
            // With no shadow assigned, the flag is cleared so LateUpdate never reads the null
            // shadow.
            pressedToTheGround = false;
        }
    }



    private void LateUpdate()
    {
        if (pressedToTheGround)
        {
            Vector3 position = shadow.parent.transform.position;
            
            position.y = _height;
            position.x += _dX;
            position.z += _dZ;
            shadow.transform.position = position;
            
            Quaternion rotation = shadow.parent.transform.rotation;
            // Zeroing the x and z components keeps only the y and w parts of the parent's
            // rotation.
            rotation.x = 0;
            rotation.z = 0;
            shadow.transform.rotation = rotation;
        }

    }
}
