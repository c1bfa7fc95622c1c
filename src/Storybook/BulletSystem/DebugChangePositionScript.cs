/*
 * On each left mouse press, moves this object to the main camera's world point under the cursor,
 * with z forced to 10.
 */
using UnityEngine;

namespace Storybook.BulletSystem
{
	class DebugChangePositionScript : MonoBehaviour
	{
		// Update is called once per frame
		void Update()
		{
			bool clicked = Input.GetMouseButtonDown(0);

			if (clicked)
			{
				gameObject.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, 10);
			}
		}
	}
}
