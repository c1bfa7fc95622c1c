/*
 * Offers the last-awakened instance as a global access point and initialises the save system once
 * a dialog has been supplied. InitSaveSystem does nothing until SetDialog provides a dialog. The
 * first call after that initialises the save system with the dialog, then the options save
 * structures, and later calls just return true.
 */
using UnityEngine;
namespace Storybook
{
    public class SaveSystemInitUtil : MonoBehaviour
    {
        //------------------------------------------------------------------
        private static SaveSystemInitUtil s_inst;
        //-----------------------------------------------------
        private bool m_initCalled = false;
        //-----------------------------------------------------
        [SerializeField]
        private SaveSystem m_saveSystem = null;
        //-----------------------------------------------------
        private DialogUI m_dialog = null;
        //-----------------------------------------------------
        public static SaveSystemInitUtil Instance { get {return s_inst; } }
        //-----------------------------------------------------
        public void Awake()
        {
            // Each new instance replaces the previous one as Instance.
            s_inst = this;
        }
        //-----------------------------------------------------
        public bool InitSaveSystem()
        {
            // Callers such as GameSettingsLoader poll this every frame until it returns true.
            if (m_dialog != null && !m_initCalled)
            {
                m_initCalled = true;
                m_saveSystem.Initialize(m_dialog);
                OptionsSystem.Instance.InitSaveStructures();
            }
            return m_initCalled;
        }
        //-----------------------------------------------------
        public void ReinitSlots()
        {
            OptionsSystem.Instance.ReinitSaveSlots();
        }
        //-----------------------------------------------------
        public void SetDialog(DialogUI dialog)
        {
            m_dialog = dialog;
        }
    }
}
