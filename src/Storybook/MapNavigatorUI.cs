/*
 * Pans and zooms a scaled map page inside a fixed root rectangle from menu input every frame, then
 * pushes the page back into bounds. Panning moves the page's anchoredPosition and zooming changes
 * its uniform localScale. Both follow one rule: anchoredPosition is held in scaled units, so every
 * scale change must rescale the position too. Other code places the page with MoveToTarget and
 * SetZoom, and switches the per-frame handling on or off with SetNavigationActive.
 */
using UnityEngine;

#region Storybook
namespace Storybook
{
	public class MapNavigatorUI : MonoBehaviour
	{
		#region Members

		[SerializeField]
		RectTransform m_root = null;

		[SerializeField]
		RectTransform m_page = null;

		/// <summary>
		/// Current uniform scale of the page; ApplyZoom clamps it to the range from m_minZoom to
		/// m_maxZoom before it is used.
		/// </summary>
		[SerializeField]
		float m_currentZoom = 1.0f;

		[SerializeField]
		float m_maxZoom;

		[SerializeField]
		float m_minZoom;

		[SerializeField]
		Vector2 m_scrollSpeed = Vector2.one;

		[SerializeField]
		float m_zoomSpeed = 1f;

		/// <summary>
		/// Picks the bounds rule. True keeps the root area covered by the page, or centres the page
		/// on any axis where it is smaller than the root. False only keeps the page over the root's
		/// origin point.
		/// </summary>
		[SerializeField]
		bool m_keepCameraInsideMap;

		/// <summary>
		/// Gates all of Update; while false the page is not panned, zoomed or pulled back into
		/// bounds.
		/// </summary>
		bool m_navigationActive = true;
		#endregion

		#region Unity callback methods

		void Start( )
		{

		}

		void Update( )
		{
			if (m_navigationActive)
			{
				if ( InputReader.Instance.GetButton(InputConsts.Action.MenuLeft) ) {
					// The pan step is divided by the current scale, so at scale 2 with a speed of
					// 400 the page moves 200 units per second.
					m_page.anchoredPosition += new Vector2( -(m_scrollSpeed.x / m_page.localScale.x) * Time.deltaTime, 0 );
				}
				if ( InputReader.Instance.GetButton(InputConsts.Action.MenuRight) ) {
					m_page.anchoredPosition += new Vector2( (m_scrollSpeed.x / m_page.localScale.x) * Time.deltaTime, 0 );
				}
				if ( InputReader.Instance.GetButton(InputConsts.Action.MenuUp) ) {
					m_page.anchoredPosition += new Vector2( 0 , (m_scrollSpeed.x / m_page.localScale.x) * Time.deltaTime);
				}
				if ( InputReader.Instance.GetButton(InputConsts.Action.MenuDown) ) {
					m_page.anchoredPosition += new Vector2( 0 , -(m_scrollSpeed.x / m_page.localScale.x) * Time.deltaTime);
				}

				var inputReader = InputReader.Instance;

				float zoomAxis = inputReader.GetAxis(InputConsts.Action.MenuRightVertical);

				// The zoom axis is integrated over time and ApplyZoom then clamps the result, so
				// holding the stick past a limit leaves the zoom at that limit.
				m_currentZoom += zoomAxis * m_zoomSpeed * Time.deltaTime;

				ApplyZoom();

				Vector2 keepMapInTarget = Vector2.zero;
				Vector2 rootTopLeftCorner	= new Vector2(m_root.rect.xMin, m_root.rect.yMin);
				Vector2 rootDownRightCorner	= new Vector2(m_root.rect.xMax, m_root.rect.yMax);
				// Page corners are brought into the root's space by scaling the page rect and
				// adding anchoredPosition. For example, xMax 500 at scale 2 with position -200
				// gives 800.
				Vector2 worldDownRightCorner	= new Vector2(m_page.rect.xMax * m_page.localScale.x, (m_page.rect.yMax * m_page.localScale.y)) + m_page.anchoredPosition;
				Vector2 worldTopLeftCorner		= new Vector2(m_page.rect.xMin * m_page.localScale.x, (m_page.rect.yMin * m_page.localScale.y)) + m_page.anchoredPosition;

				//Keep Map CameraInside Map
				if ( m_keepCameraInsideMap )
				{
					// When the scaled page is shorter than the root, its offset is cancelled so
					// that anchoredPosition.y ends at zero.
					if( (worldDownRightCorner.y - worldTopLeftCorner.y ) < (rootDownRightCorner.y - rootTopLeftCorner.y) )
					{
						Vector2 currPosition = m_page.anchoredPosition;
						keepMapInTarget.y = -currPosition.y;
					}
					else
					{
						// Only one edge is corrected per axis. The max edge is pulled out to the
						// root's max edge first, and the min edge is checked only when the max
						// edge already lies outside.
						if ( worldDownRightCorner.y < rootDownRightCorner.y)
						{
							keepMapInTarget.y = -(worldDownRightCorner.y - rootDownRightCorner.y);
						}
						else if (worldTopLeftCorner.y > rootTopLeftCorner.y)
						{
							keepMapInTarget.y = -(worldTopLeftCorner.y - rootTopLeftCorner.y);
						}
					}

					if( (worldDownRightCorner.x - worldTopLeftCorner.x ) < (rootDownRightCorner.x - rootTopLeftCorner.x ) )
					{
						keepMapInTarget.x = -m_page.anchoredPosition.x;
					}
					else
					{
						if ( worldDownRightCorner.x < rootDownRightCorner.x)
						{
							keepMapInTarget.x = -(worldDownRightCorner.x - rootDownRightCorner.x);
						}
						else if (worldTopLeftCorner.x > rootTopLeftCorner.x)
						{
							keepMapInTarget.x = - (worldTopLeftCorner.x - rootTopLeftCorner.x);
						}

					}
				}
				else // Keep CameraOutside Black area
				{
					// The page is shifted just far enough that its extent still includes the root
					// origin; a max edge at -30 gives a shift of +30.
					if ( worldDownRightCorner.y < 0)
					{
						keepMapInTarget.y = -worldDownRightCorner.y;
					}
					else if ( worldTopLeftCorner.y > 0)
					{
						keepMapInTarget.y = -worldTopLeftCorner.y;
					}


					if ( worldDownRightCorner.x < 0)
					{
						keepMapInTarget.x = -worldDownRightCorner.x;
					}
					else if ( worldTopLeftCorner.x > 0)
					{
						keepMapInTarget.x = -worldTopLeftCorner.x;
					}
				}

				// The correction runs after zooming, so a zoom step that exposes an edge is fixed
				// in the same frame.
				if( keepMapInTarget != Vector2.zero )
				{
					m_page.anchoredPosition = m_page.anchoredPosition + keepMapInTarget;
				}

			}

		}

		#endregion

		#region public interface
		/// <summary>
		/// Goes through ApplyZoom, so the value is clamped and the current position is rescaled to
		/// keep the same map point at the page's anchor.
		/// </summary>
		internal void SetZoom(float startZoom)
		{
			m_currentZoom = startZoom;
			ApplyZoom();
		}

		/// <summary>
		/// Centres the page on a child element by setting the page position to the element's
		/// position negated and multiplied by the current zoom, and sets the scale to match. No
		/// clamping or bounds correction happens here. The object's transform must be a
		/// RectTransform; otherwise target is null and reading its position throws.
		/// </summary>
		public void MoveToTarget(GameObject gameObject)
		{
			var target = gameObject.transform as RectTransform;
			m_page.anchoredPosition = -target.anchoredPosition * m_currentZoom;
			m_page.localScale = new Vector3(m_currentZoom, m_currentZoom, 1.0f);
		}

		public void SetNavigationActive(bool active)
		{
			m_navigationActive = active;
		}
		#endregion
		#region Private methods

		private void ApplyZoom( )
		{
			if (m_currentZoom > m_maxZoom)
				m_currentZoom = m_maxZoom;
			else if (m_currentZoom < m_minZoom)
				m_currentZoom = m_minZoom;

			// The position is divided by the old scale before the new scale is written, which
			// gives the unscaled offset. For example, (100, 0) at scale 2 becomes (50, 0) and then
			// (150, 0) at zoom 3. Swapping these steps would lose the old scale, and localScale.x
			// must be nonzero.
			Vector2 percent = m_page.anchoredPosition / m_page.localScale.x;
			m_page.anchoredPosition = percent * m_currentZoom;

			m_page.localScale = new Vector3(m_currentZoom, m_currentZoom, 1.0f);
		}

		#endregion
	}
}
#endregion
