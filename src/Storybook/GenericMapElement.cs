/*
 * Map element typed from the Inspector, identified by its parent's name.
 */
namespace Storybook
{
	public class GenericMapElement : MapElement 
	{
		public MapElementType genericElementType;

		void Awake()
		{
			ElementType = genericElementType;
			ElementIdByString = transform.parent.name;
		}
	}
}
