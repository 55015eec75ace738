/*
 * String constants for the tag names used to label objects.
 */
namespace Solrovik
{
	public sealed class TagManager
	{
		public const string Player = "Player";
		public const string Enemy = "Enemy";
		public const string Building = "Building";
	}
}
