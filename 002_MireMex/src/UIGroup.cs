/*
 * Describes one named UI screen: its parts and the optional atlas they share.
 */
using System.Collections.Generic;

namespace MireMex
{
	public class UIGroup
	{
		public string Name { get; set; }
		public List<UIPart> Parts { get; set; }
		public string TextureAtlas { get; set; }
	}
}
