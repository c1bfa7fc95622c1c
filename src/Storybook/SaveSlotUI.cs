/*
 * A menu button for one gameplay save slot. OnEnable resolves the slot id from m_saveSlotIdx,
 * refreshes the title and play time, and subscribes to slot-deleted events for as long as it stays
 * enabled. For a saved slot, StartSlot loads it asynchronously and then takes the start scene from
 * FormationStartPointSystem. For an empty slot, it makes that slot current and targets
 * m_firstLevelScene. Delete removes a saved slot asynchronously, and OnDeletedDone refreshes the
 * UI. m_interactable blocks a second start or delete while one is under way, and outside callers
 * learn of changes through the public Action fields.
 */
using UnityEngine;
using System;

namespace Storybook
{
    public class SaveSlotUI : ButtonItemUI
    {
        [SerializeField]
        private int m_saveSlotIdx = 0;
        /// <summary>
        /// When true, the scene load starts as soon as the scene is chosen; otherwise only
        /// LevelSystem.SceneToLoad is set.
        /// </summary>
        [SerializeField]
        private bool m_autoproceedAfterLoad = false;
        [SerializeField]
        private string m_firstLevelScene = null;

        [SerializeField]
        private TextMeshLocalizer m_title;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_playTime;
        [SerializeField]
        private ObjectId m_emptySlotTextId;

        /// <summary>
        /// Receives the slot index and whether the slot is empty.
        /// </summary>
        public Action<int,bool> OnSaveSlotSelected;
        public Action OnSaveSlotLoadDone;
        public Action OnSaveSlotDeleteDone;
        public Action OnSaveSlotEmptyStart;

        private ObjectId m_slotId;
        private bool m_isSelected;
        private bool m_interactable = true;
        private SaveSystem m_saveSystem;
        /// <summary>
        /// One message object is reused for every load from this slot.
        /// </summary>
        private SaveGameMessage m_message = new SaveGameMessage();
        /// <summary>
        /// The listeners are created once and kept, so the same instance can later be unsubscribed.
        /// </summary>
        private ListenerMethod<ObjectId, SaveGameMessage> m_onDeleteDoneListener;
        private ListenerMethod<ObjectId, SaveGameMessage> m_onLoadErrorListener;
        private ListenerMethod<ObjectId, SaveGameMessage> m_onLoadDoneListener;

        /// <summary>
        /// Asks the save system on every read, so it reflects deletes immediately.
        /// </summary>
        public bool IsEmpty
        {
            get { return !SaveSystem.Instance.IsSlotSaved(m_slotId);}
        }

        public int SlotIdx
        {
            get {return m_saveSlotIdx;}
        }

        private void OnEnable()
        {
            m_interactable = true;
            // m_saveSystem must be set before UpdateUI and the subscription, since both use it.
            m_saveSystem = SaveSystem.Instance;
            ISaveGameDataConfig saveGameDataConfig = m_saveSystem.SaveGameDataConfig;
            m_slotId = saveGameDataConfig.GetGameplaySlotIdByIndex(m_saveSlotIdx);
            UpdateUI();
            SubscribeToDeleteEvents();
        }        

        private void OnDisable()
        {            
            m_isSelected = false;
            UnsubscribeToDeleteEvents();
        }        

        public void StartSlot()
        {
            // Both branches clear m_interactable, so further presses are ignored until OnEnable or
            // a completed delete sets it again.
            if(m_interactable)
            {
                if(SaveSystem.Instance.IsSlotSaved(m_slotId))
                {
                    m_interactable = false;

                    m_saveSystem = SaveSystem.Instance;
                    SubscribeToSaveEvents();
                    m_saveSystem.LoadSlot(m_slotId,m_message,SaveSystem.OperationMode.ASYNC);
                }
                else
                {
                    m_interactable = false;

                    if(OnSaveSlotEmptyStart != null)
                    {
                        OnSaveSlotEmptyStart();
                    }
                    // Marks the slot that a new game will use before its first scene is chosen.
                    SaveSystem.Instance.SetCurrentGameplaySlotByIndex(m_saveSlotIdx);

                    LevelSystem.Instance.SceneToLoad = m_firstLevelScene;
                    if(m_autoproceedAfterLoad)
                    {
                        LevelSystem.Instance.DoLoadAsync();
                    }
                }
            }
        }

        private void OnLoadDone(ObjectId slotId,SaveGameMessage saveGameMessage)
        {
            if(OnSaveSlotLoadDone != null)
            {
                OnSaveSlotLoadDone();
            }
            
            // Dropping the listeners keeps later loads from other slots out of this handler.
            UnsubscribeToSaveEvents();

            // The scene to load is asked for only after the slot has finished loading.
            string startScene = FormationStartPointSystem.Instance.GetStartScene();                
            LevelSystem.Instance.SceneToLoad = startScene;
            if(m_autoproceedAfterLoad)
            {
                LevelSystem.Instance.DoLoadAsync();
            }
        }

        private void OnDeletedDone(ObjectId slotId,SaveGameMessage saveGameMessage)
        {            
            // Deletion events arrive for every slot, so only this slot's id is handled.
            if(slotId == m_slotId)
            {
                UpdateUI();
                // Re-reports the selection with the new empty state, e.g. deleting the selected
                // slot reports (index, true).
                if(OnSaveSlotSelected != null && m_isSelected)
                {
                    OnSaveSlotSelected(m_saveSlotIdx,!SaveSystem.Instance.IsSlotSaved(slotId));
                }
                if(OnSaveSlotDeleteDone != null)
                {
                    OnSaveSlotDeleteDone();
                }
                // Delete subscribed the load listeners as well, so they are removed here.
                UnsubscribeToSaveEvents();
                m_interactable = true;
            }
        }

        private void OnLoadError(ObjectId slotId,SaveGameMessage saveGameMessage)
        {
            // Only the listeners are removed; m_interactable stays false.
            UnsubscribeToSaveEvents();
        }

        private void SubscribeToDeleteEvents()
        {
            if(m_onDeleteDoneListener == null)
            {
                m_onDeleteDoneListener = new ListenerMethod<ObjectId, SaveGameMessage>(OnDeletedDone);
            }
            m_saveSystem.SubscribeToSlotDeletedEvent(m_onDeleteDoneListener);
        }        

        private void SubscribeToSaveEvents()
        {
            if(m_onLoadErrorListener == null)
            {
                m_onLoadErrorListener = new ListenerMethod<ObjectId, SaveGameMessage>(OnLoadError);
            }
            if(m_onLoadDoneListener == null)
            {
                m_onLoadDoneListener = new ListenerMethod<ObjectId, SaveGameMessage>(OnLoadDone);
            }
            
            m_saveSystem.SubscribeToSlotLoadEvent(m_onLoadDoneListener);
            m_saveSystem.SubscribeToLoadSlotErrorEvent(m_onLoadErrorListener);
        }

        private void UnsubscribeToSaveEvents()
        {            
            m_saveSystem.UnsubscribeFromSlotLoadEvent(m_onLoadDoneListener);
            m_saveSystem.UnsubscribeFromLoadSlotErrorEvent(m_onLoadErrorListener);
        }            

        private void UnsubscribeToDeleteEvents()
        {
            m_saveSystem.UnsubscribeFromSlotDeletedEvent(m_onDeleteDoneListener);
        }

        private void UpdateUI()
        {
            if(SaveSystem.Instance.IsSlotSaved(m_slotId))
            {
                float playTime = m_saveSystem.PlaysessionTime(m_slotId);
                ObjectId sectorNameTxt;
                ObjectId sectorNameId = m_saveSystem.SectorNameId(m_slotId);
                // Falls back to the empty-slot text when there is no sector id or MenuDB has no
                // entry for it.
                if(sectorNameId != null)
                {

                    SectorNameUI_DB sectorNameDB = MenuDB.Instance.FindSectorNameById(sectorNameId);
                    if (sectorNameDB != null)            
                    {
                        sectorNameTxt = sectorNameDB.SectorNameText;
                    }
                    else
                    {
                        sectorNameTxt = m_emptySlotTextId;
                    }
                }
                else
                {
                    sectorNameTxt = m_emptySlotTextId;
                }
                
                m_title.TextId = sectorNameTxt;
                // Play time is shown only for saved slots; empty slots hide the field.
                m_playTime.text = SecondsToFormattedTime(playTime);
                m_playTime.enabled = true;
            }
            else
            {
                m_title.TextId = m_emptySlotTextId;
                m_playTime.enabled = false;
            }
        }

        public override void Selected()
        {
            m_isSelected = true;
            base.Selected();
            if(OnSaveSlotSelected != null)
            {
                OnSaveSlotSelected(m_saveSlotIdx,!SaveSystem.Instance.IsSlotSaved(m_slotId));
            }
        }

        public override void Deselected()
        {
            m_isSelected = false;
            base.Deselected();
        }

        /// <summary>
        /// Acts only on a saved slot while no other operation is pending, and passes no message
        /// object.
        /// </summary>
        public void Delete()
        {
            if(m_interactable)
            {
                if(SaveSystem.Instance.IsSlotSaved(m_slotId))
                {
                    m_interactable = false;
                    SubscribeToSaveEvents();
                    SaveSystem.Instance.DeleteSlot(m_slotId,null,SaveSystem.OperationMode.ASYNC);
                }
            }
        }

        /// <summary>
        /// Hours are not wrapped at a day: 93784 seconds gives TotalHours of about 26.05 and
        /// formats as "26:03:04".
        /// </summary>
        private static string SecondsToFormattedTime(float timeSecs)
        {
            TimeSpan t = TimeSpan.FromSeconds( timeSecs );
            string answer = string.Format("{0:D2}:{1:D2}:{2:D2}", 
                        Mathf.FloorToInt((float)t.TotalHours),
                        t.Minutes,
                        t.Seconds,
                        t.Milliseconds);
            return answer;
        }
    }
}
