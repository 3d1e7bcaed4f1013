// Stand-in for the Unity engine's UI components the game touches: Text, Selectable, Dropdown (they keep their values and draw nothing).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public void Select() { }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        private List<OptionData> mOptions = new List<OptionData>();

        public List<OptionData> options
        {
            get { return mOptions; }
            set { mOptions = value; }
        }

        public int value { get; set; }

        public void ClearOptions()
        {
            mOptions.Clear();
            value = 0;
        }
    }
}
