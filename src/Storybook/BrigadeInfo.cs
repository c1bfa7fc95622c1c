/*
 * Drives a row of brigade columns, one per hero in the menu database, and arrow-key navigation
 * across them. OnEnable looks up the brigade in the scene by id. It pairs column i with hero i and
 * marks the column unlocked when a brigade character has that hero's id, and it deactivates
 * columns that have no hero. Update runs only while input is enabled. On the first such frame
 * after OnEnable it clears the selection and starts a coroutine that selects the first element of
 * column 0 one frame later. Up and down move within the focused column. Left and right move to an
 * adjacent unlocked column on the same row, and every refused move plays an audio event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace Storybook
{

    public class BrigadeInfo : MonoBehaviour
    {
        /// <summary>
        /// Together with the static fake_firstTime, this marks every owned hero as changed, once
        /// per process, on the first enable of any instance that has the flag set.
        /// </summary>
        [SerializeField]
        bool m_DEBUG_fakeNewItems;
        [SerializeField]
        ObjectId m_cantSelectNextAudioEvent;
        [SerializeField]
        private ObjectId m_brigadeId;
        [SerializeField]
        private List<BrigadeComponentInfo> m_componentsList = new List<BrigadeComponentInfo>();
        /// <summary>
        /// Index of the focused column. Left and right moves keep it between 0 and Count - 1.
        /// </summary>
        int m_selectedComponent = 0;
        /// <summary>
        /// Static, so every BrigadeInfo instance shares it.
        /// </summary>
        static bool fake_firstTime = true;
        protected SoundComponentUI MySoundComponent
        {
            get { return m_soundComponent; }
        }

        SoundComponentUI m_soundComponent;

        /// <summary>
        /// Update returns at once while this is false.
        /// </summary>
        bool enableInput;

        public bool EnableInput
        {
            set { enableInput = value; }
        }

        public ObjectId SelectedItemId
        {
            get {
                // Indexing the list throws if m_componentsList is empty.
                return m_componentsList[m_selectedComponent].SelectedItemId;
            }
        }

        /// <summary>
        /// OnEnable sets this to true so that the next input-enabled Update resets the selection.
        /// </summary>
        bool m_firstFrame = true;

        void Awake()
        {
            m_soundComponent = GetComponent<SoundComponentUI>();
        }

        /// <summary>
        /// Each missing piece logs an error and returns before any column is updated, so the
        /// columns keep their previous state.
        /// </summary>
        void OnEnable()
        {
            if (SceneReferenceSystem.Instance == null)
            {
                Debug.LogError("Unable to get reference to SceneReferenceSystem");
                return;
            }
            GameObject brigadeObj = SceneReferenceSystem.Instance.Get(m_brigadeId);
            if (brigadeObj == null)
            {
                Debug.LogError("Unable to get reference to Brigade");
                return;
            }
            Brigade brigade = brigadeObj.GetComponent<Brigade>();
            if (brigade == null)
            {
                Debug.LogError("Unable to get Brigade component");
                return;
            }
            List<Character> characterList = brigade.CharacterList;
            BrigadeUI_DB brigadeDB = MenuDB.Instance.BrigadeUI;

            if (m_DEBUG_fakeNewItems && fake_firstTime)
            {
                fake_firstTime = false;

                ItemsStatusChangeListener listener = ItemsStatusChangeListenerSystem.Instance.GetListenerOfType(EChangingStatusItemType.eBrigadeCharacter);
                // A hero counts as owned when some character's characterId equals its Id. This is
                // a linear scan, so 4 heroes and 3 characters make at most 12 comparisons.
                for (int i = 0; i < brigadeDB.Heroes.Count; i++)
                {
                    bool isUnlocked = false;
                    for (int j = 0; j < characterList.Count; j++)
                    {
                        if (characterList[j].characterId == brigadeDB.Heroes[i].Id)
                        {
                            isUnlocked = true;
                            break;
                        }
                    }


                    if (isUnlocked)
                        listener.SetItemChanged(EChangingStatusItemType.eBrigadeCharacter, brigadeDB.Heroes[i].Id);

                }
            }



            // Columns and heroes are matched by index. For example, with 5 columns and 3 heroes,
            // columns 0–2 are filled and columns 3 and 4 are deactivated.
            for (int i = 0; i < m_componentsList.Count; i++)
            {
                if (i < brigadeDB.Heroes.Count)
                {
                    bool isUnlocked = false;
                    for (int j = 0; j < characterList.Count; j++)
                    {
                        if (characterList[j].characterId == brigadeDB.Heroes[i].Id)
                        {
                            isUnlocked = true;
                            break;
                        }
                    }

                    m_componentsList[i].UpdateFromBrigade(brigadeDB.Heroes[i], isUnlocked);
                }
                else
                {
                    m_componentsList[i].gameObject.SetActive(false);
                }
            }
            // Re-arms the first-frame selection reset for each enable.
            m_firstFrame = true;
        }

        public void StartUnlockAnimaton(ObjectId item)
        {
            // Columns are asked in order, and the first one that claims the item stops the search,
            // so at most one column animates a given id.
            for (int i = 0; i < m_componentsList.Count; i++)
            {
                if (m_componentsList[i].StartUnlockAnimaton(item))
                    return;
            }
        }

        public void UpdateItemStatus(ObjectId item)
        {

            for (int i = 0; i < m_componentsList.Count; i++)
            {
                // Stops at the first column that reports it handled the item.
                if (m_componentsList[i].UpdateItemStatus(item))
                    return;
            }
        }

        void SelectFirstElement()
        {
            StartCoroutine(OnSelectFirstItemCoroutine());
        }

        IEnumerator OnSelectFirstItemCoroutine()
        {
            // Waits one frame after Update cleared the EventSystem selection before selecting
            // again.
            yield return null;
            int prevSel = m_selectedComponent;
            m_selectedComponent = 0;
            // Mute and Unmute on the target column, and the freeze on the previous column's new
            // marker, wrap only the SelectFirstElement call.
            m_componentsList[m_selectedComponent].Mute();
            m_componentsList[prevSel].FreezeNewMarker();
            m_componentsList[m_selectedComponent].SelectFirstElement();
            m_componentsList[m_selectedComponent].Unmute();
            m_componentsList[prevSel].UnfreezeNewMarker();
        }

        void Update()
        {
            if (!enableInput)
                return;
            
            if (m_firstFrame)
            {
                EventSystem.current.SetSelectedGameObject(null);
                SelectFirstElement();
                m_firstFrame = false;
            }



            InputReader input = InputReader.Instance;

            if (input.GetButtonDown(InputConsts.Action.MenuUp))
            {
                if (m_selectedComponent >= 0)
                {
                    // The current element is deselected before the move, even when the move is
                    // refused.
                    m_componentsList[m_selectedComponent].DeselectCurrentElement();
                    if (!m_componentsList[m_selectedComponent].SelectPreviousElement())
                    {
                        PlayCantSelectNextAudio();
                    }
                }
            }
            else if (input.GetButtonDown(InputConsts.Action.MenuDown))
            {
                if (m_selectedComponent >= 0)
                {
                    m_componentsList[m_selectedComponent].DeselectCurrentElement();

                    if (!m_componentsList[m_selectedComponent].SelectNextElement())
                    {
                        PlayCantSelectNextAudio();
                    }
                }
            }
            else if (input.GetButtonDown(InputConsts.Action.MenuLeft))
            {
                // A left move needs a column to the left that is unlocked. For example, on column
                // 2 with column 1 locked, focus stays on column 2 and the refusal sound plays.
                if (m_selectedComponent > 0 && m_componentsList[m_selectedComponent - 1].IsUnlocked())
                {
                    // The row index is carried into the target column, so the sideways move keeps
                    // the same row.
                    int currentElement = m_componentsList[m_selectedComponent].SelectedElement;

                    m_componentsList[m_selectedComponent].DeselectCurrentElement();
                    m_selectedComponent -= 1;
                    m_componentsList[m_selectedComponent].SelectElement(currentElement);
                }
                else {
                    PlayCantSelectNextAudio();
                }
            }
            else if (input.GetButtonDown(InputConsts.Action.MenuRight))
            {
                // A right move needs a next column that exists and is unlocked. On the last column
                // this always plays the refusal sound.
                if (m_selectedComponent >= 0 && m_selectedComponent < m_componentsList.Count - 1 && m_componentsList[m_selectedComponent + 1].IsUnlocked())
                {
                    int currentElement = m_componentsList[m_selectedComponent].SelectedElement;

                    m_componentsList[m_selectedComponent].DeselectCurrentElement();
                    m_selectedComponent += 1;
                    m_componentsList[m_selectedComponent].SelectElement(currentElement);
                }
                else {
                    PlayCantSelectNextAudio();
                }
            }
        }

        private void PlayCantSelectNextAudio()
        {
            // Plays nothing unless both the sound component and the event id are set.
            if (m_soundComponent != null && m_cantSelectNextAudioEvent != null) {
                m_soundComponent.PlayEvent(m_cantSelectNextAudioEvent);
            }
        }
    }
}
