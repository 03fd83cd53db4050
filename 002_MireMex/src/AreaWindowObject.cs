/*
 * Holds area window layout data: Initialize deserializes, from a fixed XML path, a list of groups,
 * each listing part names with the position to add. Template stays null until Initialize runs.
 */
using System.Collections.Generic;
using Serializer = System.Serializer;
using Microsoft.Xna.Framework;

namespace MireMex
{
	public class AreaWindowObject
	{
		public const string FileName = "./Application/Content/AreaWindowSetting.xml";

		public List<AreaWindowGroup> Template { get; private set; }

		public void Initialize()
		{
			this.Template = Serializer.Load<List<AreaWindowGroup>>(FileName, false);
		}
	}

	public class AreaWindowGroup
	{
		public List<AreaWindowPart> Parts { get; set; }
	}

	public class AreaWindowPart
	{
		public string AddPartsName { get; set; }

		public Vector2 AddPosition { get; set; }
	}
}
