/*
 * On start, hands the assigned dialog to the save-system init helper if that helper instance
 * exists.
 */
using UnityEngine;

namespace Storybook
{
    public class SystemDialogAssigner : MonoBehaviour
    {
        [SerializeField]
        DialogUI m_systemDialog;

        void Start()
        {
            if (SaveSystemInitUtil.Instance != null)
            {
                SaveSystemInitUtil.Instance.SetDialog(m_systemDialog);
            }
        }
    }
}
