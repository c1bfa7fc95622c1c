/*
 * Closes the referenced view when the configured input action is pressed, optionally only once the
 * view is idle, and never while a dialog is active.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
	public class CloseViewOnButtonUI : MonoBehaviour
	{
		#region Inspector

		[SerializeField]
		private ViewController m_view = null;

		[SerializeField]
		[ActionIdProperty(typeof(InputConsts.Action))]
		private int m_action = 0;

		[SerializeField]
		private bool m_waitPageOpening = true;

		#endregion

		#region Update

		private void Update()
		{
			//Check if page is open
			if (!m_waitPageOpening || m_view.IsIdle)
			{
				if (!DialogUI.HasDialogActive && InputReader.Instance.GetButtonDown(m_action))
				{
					m_view.ExitView();
				}
			}
		}

		#endregion
	}
}
