/*
 * A custom widget that adds nothing beyond its type name "close" and the usual reset when
 * constructed directly.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Gui
{
    public class CloseWidget : CustomWidget
    {
        #region init
        
        public new const string TypeName = "close";

        public CloseWidget()
        {
            if ( GetType() == typeof(CloseWidget) )
            {
                Reset();
            }
        }

        #endregion

        #region overrides

        public override string GetTypeName()
        {
            return TypeName;
        }

        #endregion
    }
}
