/*
 * Assigns explicit values 0 to 5 to six effect kinds.
 */
namespace MireMex
{
	public enum ComicEffectType
	{
        None            = 0,
        Mirror          = 1,
        WarpIn          = 2,
        WarpOut         = 3,
        Switch          = 4,
        LifePanel       = 5,
	}
}
