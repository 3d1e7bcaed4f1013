/*
 * Puts the player's pawn on the map as a Gui.PlayerPawnJointWidget in the location form. CreateGUI
 * builds the widget at this object's transform, and later calls refresh it through
 * updatePlayerWidget.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Player : MonoBehaviour
{
    private Gui.PlayerPawnJointWidget _player;
 
    /// <summary>
    /// When set, the pawn widget is inserted before this widget; otherwise it goes before the
    /// form's first child.
    /// </summary>
    public static Gui.Widget playerZAnchor { get; set; }

    /// <summary>
    /// Refreshes the pawn widget; nothing happens before CreateGUI has made one.
    /// </summary>
    public void SetInNode(bool inNode)
    {
        updatePlayerWidget();        
    }

    public void CreateGUI()
    {
        if (Location.instance.form == null)
        {
            return;
        }
        _player = new Gui.PlayerPawnJointWidget();

        if (null != playerZAnchor)
        {
            Location.instance.form.AddChildBefore(_player, playerZAnchor);
        }
        else
        {
            Location.instance.form.AddChildBefore(_player, Location.instance.form.FirstChild);
        }

        _player.ObjectTransform = gameObject.transform;
        _player.Camera = Location.instance.adventureCamera.GetComponent<Camera>();
        _player.init();
     }

     public void updatePlayerWidget()
     {
         if (_player != null)
             _player.updatePlayerWidget();
     }
    private void OnMouseDown()
    {
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
