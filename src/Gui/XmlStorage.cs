// Layout grammar of every form (Resources/forms/<FormName>.xml) and custom widget
// (Resources/widgets/<TypeName or alias>.xml), as Manager.LoadWidget/ReadWidget reads it:
//
//   <form name="InfoMessageForm" rect="0;0;400;300" ...>      head element: the widget being loaded
//       <image name="back" rect="0;0;400;300" image="..."/>    child element: a widget to create
//       <richtext name="title" rect="20;10;360;30" text="Title">
//           <button name="inner" .../>                          children nest to any depth
//       </richtext>
//   </form>
//
// - The file holds one root element, the head. Its element name is not used (the form or custom
//   widget that loads the file is the widget); by custom it is "form" or "widget". A form's head
//   carries no "name": the form keeps the name it was opened with.
// - Every child element name is a widget type name or alias: Factory.CreateWidget resolves it
//   through the "widget" descriptions of config/gui and then the factories (BaseFactory names such
//   as "widget", "image", "richtext", "button", "panel"...; user widget type names; unknown names
//   give a plain Widget). Children are added to their parent in file order, after their own
//   attributes and children are read.
// - Every XML attribute is one widget attribute, value as text. For each element the name is looked
//   up on a widget of that element's type (the loading widget for the head, a sample widget made by
//   the Factory for children):
//     1. a [Bind]/[BindAttribute] key of the type ("name", "rect", "visible", "enable", "clip",
//        "cursor", "want_focus", ...): set through Widget.bindAttribute (user id int.MaxValue);
//     2. an indexed attribute of the type (GetAttributeIndex >= 0, e.g. ImageWidget's "image"): set
//        by that index;
//     3. any other name: set by name, and a Widget keeps it as a user attribute.
// - Text, comments and processing instructions are ignored.
// Values use the forms of Common.Convert: rect "x;y;width;height", size "width;height", vector
// "x;y", indent "left;right;top;bottom" (';', ',' or spaces between the numbers), colour hex
// "RRGGBB" or "AARRGGBB", bool "true"/"false", enums by member name.
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

namespace Gui
{
	/// <summary>
	/// A parsed layout file: a tree of nodes, each with its widget name, its attributes already
	/// resolved against the widget type, and its children.
	/// </summary>
	public class XmlStorage
	{
		/// <summary>
		/// One element of the layout.
		/// </summary>
		public class Node
		{
			private string mWidgetName;
			private List<string> mNames = new List<string>();
			private List<string> mValues = new List<string>();
			private List<int> mIds = new List<int>();
			private List<Node> mChildren = new List<Node>();

			public Node(string theWidgetName)
			{
				mWidgetName = theWidgetName;
			}

			public string WidgetName()
			{
				return mWidgetName;
			}

			public int AttributesNumber()
			{
				return mNames.Count;
			}

			/// <summary>
			/// True for attributes the widget type knows: bound keys (id int.MaxValue) and indexed
			/// attributes (id = index).
			/// </summary>
			public bool IsUserAttributeID(int theIndex)
			{
				return mIds[theIndex] >= 0;
			}

			public int AttributeID(int theIndex)
			{
				return mIds[theIndex];
			}

			public string AttributeName(int theIndex)
			{
				return mNames[theIndex];
			}

			public string AttributeValue(int theIndex)
			{
				return mValues[theIndex];
			}

			public int ChildrenNumber()
			{
				return mChildren.Count;
			}

			public Node GetChild(int theIndex)
			{
				return mChildren[theIndex];
			}

			public void AddAttribute(string theName, string theValue, int theId)
			{
				mNames.Add(theName);
				mValues.Add(theValue);
				mIds.Add(theId);
			}

			public void AddChild(Node theChild)
			{
				mChildren.Add(theChild);
			}
		}

		/// <summary>
		/// Sample widgets by element name, used only to resolve attribute names of child elements.
		/// </summary>
		private static Dictionary<string, Widget> sSamples = new Dictionary<string, Widget>();
		private static HashSet<string> sSamplesInProgress = new HashSet<string>();
		private static Widget sPlainSample = null;

		private Node mHead = null;

		public XmlStorage()
		{
		}

		public XmlStorage(Widget theWidget, string theFilePath)
			: this(theWidget, ResourcesEx.LoadResources<TextAsset>(theFilePath))
		{
		}

		public XmlStorage(Widget theWidget, TextAsset theText)
		{
			if (theText == null)
			{
				return;
			}
			try
			{
				XmlTextReader aReader = new XmlTextReader(new System.IO.MemoryStream(theText.bytes, false));
				aReader.XmlResolver = null;
				aReader.WhitespaceHandling = WhitespaceHandling.None;
				while (aReader.Read())
				{
					if (aReader.NodeType == XmlNodeType.Element)
					{
						mHead = ReadNode(aReader, theWidget);
						break;
					}
				}
				aReader.Close();
			}
			catch (XmlException e)
			{
				Debug.LogError("Bad xml \"" + theText.name + "\": " + e.Message);
				mHead = null;
			}
		}

		public Node Head()
		{
			return mHead;
		}

		private Node ReadNode(XmlTextReader theReader, Widget theWidget)
		{
			Node aNode = new Node(theReader.Name);
			if (theWidget == null)
			{
				theWidget = GetSample(theReader.Name);
			}
			if (theReader.MoveToFirstAttribute())
			{
				do
				{
					aNode.AddAttribute(theReader.Name, theReader.Value, ResolveAttribute(theWidget, theReader.Name));
				}
				while (theReader.MoveToNextAttribute());
				theReader.MoveToElement();
			}
			if (theReader.IsEmptyElement)
			{
				return aNode;
			}
			int aDepth = theReader.Depth;
			while (theReader.Read())
			{
				if (theReader.NodeType == XmlNodeType.EndElement && theReader.Depth == aDepth)
				{
					break;
				}
				if (theReader.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				aNode.AddChild(ReadNode(theReader, null));
			}
			return aNode;
		}

		private static int ResolveAttribute(Widget theWidget, string theName)
		{
			if (theWidget == null)
			{
				return -1;
			}
			if (theWidget.wantAttribute(theName))
			{
				return int.MaxValue;
			}
			return theWidget.GetAttributeIndex(theName);
		}

		private static Widget GetSample(string theWidgetName)
		{
			Widget aSample = null;
			if (sSamples.TryGetValue(theWidgetName, out aSample))
			{
				return aSample;
			}
			// A widget whose own layout holds its own type, or that can't be made, is resolved as a
			// plain Widget: its bound keys are those every widget has.
			if (sSamplesInProgress.Contains(theWidgetName))
			{
				return PlainSample();
			}
			sSamplesInProgress.Add(theWidgetName);
			try
			{
				aSample = Factory.Singleton.CreateWidget(theWidgetName);
			}
			catch (Exception e)
			{
				Debug.LogError("Can't create widget \"" + theWidgetName + "\": " + e.Message);
				aSample = PlainSample();
			}
			sSamplesInProgress.Remove(theWidgetName);
			sSamples[theWidgetName] = aSample;
			return aSample;
		}

		private static Widget PlainSample()
		{
			if (sPlainSample == null)
			{
				sPlainSample = new Widget();
			}
			return sPlainSample;
		}
	}
}
