/*
 * Rotation direction choice: shortest, longest, left or right; SHORTEST is the default value.
 */
namespace Storybook
{
	public enum RotationSide
	{
		SHORTEST,
        LONGEST,
        LEFT,
        RIGHT
	}
}
