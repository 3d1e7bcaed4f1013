/*
 * Puts a sub node's JointWidget into the current location's form and ties it to this GameObject's
 * transform and the adventure camera. Assigning widget detaches any previous widget and, for a
 * non-null value, calls initWidget. initWidget fetches the session through GameCore and logs and
 * returns early if the widget, session, location or form is missing. Each widget is inserted
 * before the shared static SubNodesZAnchor, or before the form's first child when no anchor is
 * set.
 */
using UnityEngine;
using Common.Logger;
using Logic;
using Gui;

public class SubNodeBehaviour : MonoBehaviour
{
    #region Static
    public static Widget SubNodesZAnchor { get; set; }
    #endregion

    #region Data
    private JointWidget         _widget    = null;
    private Logger              _log       = Logger.get(typeof(SubNodeBehaviour));
    #endregion

    #region Properties
    public NodeBehaviour                parent      { get; set; }
    #endregion

    #region Wigdet
    public JointWidget widget
    {
        get
        {
            return _widget;
        }
        set
        {
            //----------------------------------------------------------
            if (_widget != null)
            {
                // The old widget is detached first so a replaced widget does not stay in the form;
                // assigning null only detaches.
                _widget.DetachSelf();
            }

            //----------------------------------------------------------
            _widget = value;
            if (_widget != null)
            {
                initWidget();
            }
            //----------------------------------------------------------
        }
    }
    #endregion

    #region Subnode info
    public SubNodeInfo info { get; set; }
    #endregion

    #region Initialization
    public void initWidget()
    {
        if (widget == null)
        {
            _log.Warn("Failed to initialize subnode widget. Widget is null.");
            return;
        }

        LogicSession session = GameCore.getSession();
        if (session == null)
        {
            _log.Error("Failed to initialize subnode widget. Session is null.");
            return;
        }

        if (session.location == null || session.location.form == null)
        {
            _log.Error("Failed to initialize subnode widget. Can't reach location form.");
            return;
        }

        // Adding subnode widget
        if (SubNodesZAnchor != null)
        {
            // Inserting before the shared anchor keeps every sub node widget at the same place in
            // the form's child order.
            session.location.form.AddChildBefore(widget, SubNodesZAnchor);
        }
        else
        {
            _log.Warn("Subnodes Z anchor is null. Treating first adventure form child as Z anchor.");
            session.location.form.AddChildBefore(widget, session.location.form.FirstChild);
        }

        // Transformations
        widget.Camera = Location.instance.adventureCamera.GetComponent<Camera>();
        // The widget follows this GameObject's transform as projected through the camera set
        // above.
        widget.ObjectTransform = gameObject.transform;
    }
    #endregion
}
