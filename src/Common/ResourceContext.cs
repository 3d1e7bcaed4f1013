/*
 * Maps a CastleStructureResource to its lower-cased enum name. That name is used both inside the
 * castle.resource.<name> text id and as the resource_<name> icon id, and only these two keys are
 * answered.
 */
using System;
using SharedTypes;

namespace Common
{
	public class ResourceContext : Context
	{
		private CastleStructureResource _resource;

		public ResourceContext(CastleStructureResource resource)
		{
			this._resource = resource;
		}

		public override void resolve(string key, ref string value, ref bool result)
		{
			if (result)
			{
				return;
			}
			if (key != null)
			{
				if (key == "resource.name")
				{
					value = TextManager.Singleton.ParseAndFormat(string.Format("castle.resource.{0}", this._resource.ToString().ToLower()));
					result = true;
					return;
				}
				if (key == "resource.icon")
				{
					value = "resource_" + this._resource.ToString().ToLower();
					result = true;
					return;
				}
			}
		}
	}
}
