/*
 * Describes comic sequences loaded from XML: the static Initialize fills a shared list of named
 * groups, each with a BGM name and an ordered list of panels giving the image name, seconds on
 * screen and effect. Name and BGM are read as XML attributes.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Serializer = System.Serializer;
using Microsoft.Xna.Framework;

namespace MireMex
{
	public class ComicDataObject
	{
		public const string FileName = "./Application/Content/ComicSetting.xml";

		public const string ComicEndingName = "Ending";

		public const string ComicFinalAreaName = "Area6Clear";

		public static List<ComicDataGroup> Template { get; private set; }

		public static void Initialize(string filename)
		{
			Template = Serializer.Load<List<ComicDataGroup>>(filename, false);
		}
	}

	public class ComicDataGroup
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string BGM { get; set; }

		public List<ComicPanelData> Parts { get; set; }
	}

	public class ComicPanelData
	{
		public string PanelName { get; set; }

		public float DisplaySecond { get; set; }

		public ComicEffectType EffectName { get; set; }
	}
}
