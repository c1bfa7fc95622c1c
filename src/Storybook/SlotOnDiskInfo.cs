/*
 * Keeps an index of save slots. For every tracked slot it records creation and modification times
 * in ticks, play-session time, a sector name id, a save-system version and which sections were
 * saved. InitSlotOnDiskInfo registers a non-gameplay slot that stores this index as a single file
 * and loads it blocking. It then binds the dictionary through the SavableObject and subscribes to
 * slot-saved, slot-deleted and section-saved events. The handlers update the dictionary for every
 * slot except the index slot and then save the index slot asynchronously. The query methods read
 * the dictionary and return defaults for slots it does not hold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class SlotOnDiskInfo
    {
        [Header("Slot configuration")]
        public ObjectId slotId;
        public string slotDirectory;
        /// <summary>
        /// Section id and file name of the single data entry registered for the index slot.
        /// </summary>
        public ObjectId slotOnDiskSectionId;
        public string slotOnDiskFilename;

        [Header("Save system object")]
        public SavableObject savableObject;

        // Slot info
        //
        [System.Serializable]
        public class SlotOnDiskInfoSavable: SavableData
        {
            /// <summary>
            /// Keyed by slot id. The event handlers skip ids that compare equal to slotId, so the
            /// index never gets an entry for itself.
            /// </summary>
            public Dictionary<ObjectId, SlotInfo> slotInfoDictionary = new Dictionary<ObjectId, SlotInfo>();
        }

        [System.Serializable]
        public class SlotInfo
        {
            /// <summary>
            /// Ticks from System.DateTime.Now, local time in 100-nanosecond units. A new entry
            /// stores 0 for dateModified, and the getters return 0 for unknown slots.
            /// </summary>
            public long dateCreated;
            public long dateModified;
            public float playsessionTime;
            public ObjectId sectorNameId;

            /// <summary>
            /// Set to SSV_1 when a gameplay slot is first tracked. For other slots it is left at
            /// the enum's default value.
            /// </summary>
            public SaveSystem.SaveSystemVersion saveSystemVersion;

            /// <summary>
            /// Only true is ever written here. DoesSectionExist checks whether the key is present,
            /// not what value it holds.
            /// </summary>
            public Dictionary<ObjectId, bool> sectionSavedDictionary = new Dictionary<ObjectId, bool>();
        }

        // Variables
        //
        private SlotOnDiskInfoSavable m_slotInfoSavable = new SlotOnDiskInfoSavable();

        // Listener methods
        //
        ListenerMethod<ObjectId, SaveGameMessage> m_slotDeletedListener;
        /// <summary>
        /// Held in fields, which keeps the subscribed delegate instances referenced for as long as
        /// this object lives.
        /// </summary>
        ListenerMethod<ObjectId, SaveGameMessage> m_slotModifiedListener;
        ListenerMethod<ObjectId, ObjectId, SaveGameMessage> m_sectionModifiedListener;

        // Methods
        //
        public void InitSlotOnDiskInfo( SaveGameData saveGameData,
                                        SaveGameMessage saveGameMessage
                                      )
        {
            // Describes the index to the save system as one non-gameplay slot with one directory,
            // one section and one file, before it is loaded below.
            SaveSlot saveSlot = new SaveSlot()
            {
                IsGameplaySlot = false,
                SaveSlotId = slotId,
                SlotDir = slotDirectory
            };

            // Save slot info file
            //
            SaveDataEntry saveDataEntry = new SaveDataEntry()
            {
                SectionId = slotOnDiskSectionId,
                FileName = slotOnDiskFilename
            };

            // The slot needs its entry before it is added to saveGameData and loaded by slotId.
            saveSlot.AddSaveDataEntry( saveDataEntry );

            // Save config
            //
            saveGameData.AddSaveSlot( saveSlot );

            SaveSystem saveSystem = SaveSystem.Instance;

            // Read the list of slot in the disk
            saveSystem.LoadSlot( slotId,
                                 saveGameMessage,
                                 SaveSystem.OperationMode.BLOCKING
                               );
            // Runs after the blocking load has returned. No save or init callbacks are passed, so
            // the index is written only by the explicit SaveSlot calls in the handlers.
            m_slotInfoSavable = savableObject.InitAndRetrieveSavableData( m_slotInfoSavable,
                                                                          this.slotOnDiskSectionId,
                                                                          null,
                                                                          null,
                                                                          SavableObject.SaveMode.SAVE_ALWAYS
                                                                        ) as SlotOnDiskInfoSavable;

            // Listen to save system events
            m_slotModifiedListener = new ListenerMethod<ObjectId, SaveGameMessage>( this.SlotModified );
            // Subscriptions come last, after m_slotInfoSavable has been replaced, so the handlers
            // only ever work on the retrieved dictionary.
            saveSystem.SubscribeToSlotSavedEvent( m_slotModifiedListener );

            m_slotDeletedListener = new ListenerMethod<ObjectId, SaveGameMessage>( this.SlotDeleted );
            saveSystem.SubscribeToSlotDeletedEvent( m_slotDeletedListener );

            m_sectionModifiedListener = new ListenerMethod<ObjectId, ObjectId, SaveGameMessage>( this.SectionModified );
            saveSystem.SubscribeToSectionSavedEvent( m_sectionModifiedListener );
        }

        /// <summary>
        /// Returns 0 when the slot is not tracked. The getters below use the same TryGetValue
        /// pattern, each with its own default.
        /// </summary>
        public long DateCreatedInTicks( ObjectId slotId )
        {
            long dateCreated = 0L;

            SlotInfo slotInfo = null;
            if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( slotId,
                                                                        out slotInfo
                                                                    )
                    == true )
            {
                 dateCreated = slotInfo.dateCreated;
            }

            return ( dateCreated );
        }

        /// <summary>
        /// Returns 0 both for unknown slots and for tracked slots that were never modified after
        /// their entry was created, because new entries store 0.
        /// </summary>
        public long DateModifiedInTicks( ObjectId slotId )
        {
            long dateModified = 0L;

            SlotInfo slotInfo = null;
            if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( slotId,
                                                                        out slotInfo
                                                                    )
                    == true )
            {
                 dateModified = slotInfo.dateModified;
            }

            return ( dateModified );
        }

        /// <summary>
        /// 0 for unknown slots. For tracked slots it is the session time read when the entry was
        /// last refreshed.
        /// </summary>
        public float PlaysessionTime( ObjectId slotId )
        {
            float playsessionTime = 0f;

            SlotInfo slotInfo = null;
            if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( slotId,
                                                                        out slotInfo
                                                                    )
                    == true )
            {
                playsessionTime = slotInfo.playsessionTime;
            }

            return ( playsessionTime );
        }

        /// <summary>
        /// null for unknown slots and for non-gameplay slots, because their entries leave
        /// sectorNameId unset.
        /// </summary>
        public ObjectId SectorNameId( ObjectId slotId )
        {
            ObjectId sectorNameId = null;

            SlotInfo slotInfo = null;
            if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( slotId,
                                                                        out slotInfo
                                                                    )
                    == true )
            {
                 sectorNameId = slotInfo.sectorNameId;
            }

            return ( sectorNameId );
        }

        /// <summary>
        /// True for any tracked slot, including non-gameplay slots whose entries hold only default
        /// values.
        /// </summary>
        public bool DoesSlotExist( ObjectId slotId )
        {
            return ( m_slotInfoSavable.slotInfoDictionary.ContainsKey( slotId ) );
        }

        /// <summary>
        /// Returns false when either the slot or the section is not tracked.
        /// </summary>
        public bool DoesSectionExist( ObjectId slotId,
                                      ObjectId sectionId
                                    )
        {
            SlotInfo slotInfo = null;
            if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( slotId,
                                                                        out slotInfo
                                                                    )
                    == true )
            {
                return ( slotInfo.sectionSavedDictionary.ContainsKey( sectionId ) );
            }

            return ( false );
        }

        public SaveSystem.SaveSystemVersion SaveSystemVersion( ObjectId slotId )
        {
            // SSV_INVALID is the result for an untracked slot.
            SaveSystem.SaveSystemVersion saveSystemVersion = SaveSystem.SaveSystemVersion.SSV_INVALID;

            SlotInfo slotInfo = null;
            if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( slotId,
                                                                        out slotInfo
                                                                    )
                    == true )
            {
                saveSystemVersion = slotInfo.saveSystemVersion;
            }

            return ( saveSystemVersion );
        }

        /// <summary>
        /// Clears only the in-memory dictionary and starts no save, so the file changes on the next
        /// save of the index slot.
        /// </summary>
        public void RemoveAllSlot( SaveGameMessage saveGameMessage )
        {
            m_slotInfoSavable.slotInfoDictionary.Clear();
        }

        private void SlotModified( ObjectId modifiedSlotId,
                                   SaveGameMessage saveGameMessage
                                 )
        {
            // The handler ignores the index slot's own id. The index therefore never lists itself,
            // and saving it below cannot start another save through this handler.
            SaveSystem saveSystem = SaveSystem.Instance;

            //
            // This slot was saved by the game
            //
            if ( modifiedSlotId != this.slotId )
            {
                SlotInfo slotInfo;

                // Existing entry: for gameplay slots, refresh the modified time, session time and
                // sector name. dateCreated and saveSystemVersion keep their first recorded values.
                if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( modifiedSlotId,
                                                                            out slotInfo
                                                                        )
                        == true
                   )
                {
                    //
                    // The slot is already tracked by the system
                    //

                    // Update the variables only if this is a gameplay slot
                    if ( saveSystem.IsSlotGameplaySlot( modifiedSlotId ) )
                    {
                        slotInfo.dateModified = System.DateTime.Now.Ticks;;
                        slotInfo.playsessionTime = GameTimeManager.Instance.GetPlaySessionTime();
                        // A missing sectorNameId gets a new ObjectId. An existing one is updated
                        // in place with SetId.
                        if ( slotInfo.sectorNameId == null )
                        {
                            slotInfo.sectorNameId = new ObjectId( SectorNameSystem.Instance.LastSectorNameId );
                        }
                        else
                        {
                            slotInfo.sectorNameId.SetId( SectorNameSystem.Instance.LastSectorNameId );
                        }
                    }
                }
                else
                {
                    //
                    // Track the new slot
                    //
                    slotInfo = new SlotInfo();

                    // Update the variables only if this is a gameplay slot
                    if ( saveSystem.IsSlotGameplaySlot( modifiedSlotId ) )
                    {
                        // First sighting of a gameplay slot. Example: a first save records
                        // dateCreated = T1 and dateModified = 0, and a second save of the same
                        // slot sets dateModified = T2 and leaves T1.
                        slotInfo.dateCreated = System.DateTime.Now.Ticks;
                        slotInfo.dateModified = 0L;
                        slotInfo.playsessionTime = GameTimeManager.Instance.GetPlaySessionTime();
                        slotInfo.sectorNameId = new ObjectId( SectorNameSystem.Instance.LastSectorNameId );
                        slotInfo.saveSystemVersion = SaveSystem.SaveSystemVersion.SSV_1;
                    }

                    // Non-gameplay slots are added too, with every field at its default.
                    // Afterwards the index slot is saved asynchronously for any slot other than
                    // the index itself.
                    m_slotInfoSavable.slotInfoDictionary[modifiedSlotId] = slotInfo;
                }

                // Save the slot info file
                //
                saveSystem.SaveSlot( slotId,
                                     saveGameMessage,
                                     SaveSystem.OperationMode.ASYNC
                                   );
            }
        }

        private void SectionModified( ObjectId modifiedSlotId,
                                      ObjectId modifiedSectionId,
                                      SaveGameMessage saveGameMessage
                                    )
        {
            SaveSystem saveSystem = SaveSystem.Instance;

            //
            // This section was saved by the game
            //
            if ( modifiedSlotId != this.slotId )
            {
                // True only when the message's result code is SINGLE_SECTION_SAVED. It gates the
                // refresh for tracked slots and the index save below, but not the tracking of a
                // new slot.
                bool isSlotCompletelySaved = saveGameMessage.GetResultCode() == SaveResultCode.SINGLE_SECTION_SAVED;

                SlotInfo slotInfo;
                if ( m_slotInfoSavable.slotInfoDictionary.TryGetValue( modifiedSlotId,
                                                                            out slotInfo
                                                                        )
                        == true
                   )
                {
                    //
                    // The slot is already tracked by the system.
                    //

                    // Update the variables only if the slot is completely saved in this gameplay session and if this is a gameplay slot
                    if ( isSlotCompletelySaved && saveSystem.IsSlotGameplaySlot( modifiedSlotId ) )
                    {
                        // Same refresh as in SlotModified, applied only when the result code
                        // matched.
                        slotInfo.dateModified = System.DateTime.Now.Ticks;;
                        slotInfo.playsessionTime = GameTimeManager.Instance.GetPlaySessionTime();
                        if ( slotInfo.sectorNameId == null )
                        {
                            slotInfo.sectorNameId = new ObjectId( SectorNameSystem.Instance.LastSectorNameId );
                        }
                        else
                        {
                            slotInfo.sectorNameId.SetId( SectorNameSystem.Instance.LastSectorNameId );
                        }
                    }
                }
                else
                {
                    //
                    // Track the new slot
                    //
                    slotInfo = new SlotInfo();

                    // Update the variables only if this is a gameplay slot
                    if ( saveSystem.IsSlotGameplaySlot( modifiedSlotId ) )
                    {
                        // A new gameplay slot gets its creation data whatever the result code is.
                        slotInfo.dateCreated = System.DateTime.Now.Ticks;
                        slotInfo.dateModified = 0L;
                        slotInfo.playsessionTime = GameTimeManager.Instance.GetPlaySessionTime();
                        slotInfo.sectorNameId = new ObjectId( SectorNameSystem.Instance.LastSectorNameId );
                        slotInfo.saveSystemVersion = SaveSystem.SaveSystemVersion.SSV_1;
                    }

                    m_slotInfoSavable.slotInfoDictionary[modifiedSlotId] = slotInfo;
                }

                // The section is marked saved for new and existing entries regardless of the
                // result code. Example: when the code does not match, the mark stays in memory
                // until a later index save writes it.
                slotInfo.sectionSavedDictionary[modifiedSectionId] = true;

                // Save the slot info file
                //
                if ( isSlotCompletelySaved ) {
                    saveSystem.SaveSlot( slotId,
                                         saveGameMessage,
                                         SaveSystem.OperationMode.ASYNC
                                       );
                }
            }
        }

        /// <summary>
        /// Removes a tracked slot's entry and saves the index asynchronously. Untracked slots and
        /// the index slot itself are ignored, and no save happens for them.
        /// </summary>
        private void SlotDeleted( ObjectId deletedSlotId,
                                  SaveGameMessage saveGameMessage
                                )
        {
            //
            // This slot was deleted by the game
            //
            if ( ( deletedSlotId != this.slotId )
                 && m_slotInfoSavable.slotInfoDictionary.ContainsKey( deletedSlotId )
               )
            {
                //
                // The slot is already tracked by the system
                //

                // Remove the entry
                m_slotInfoSavable.slotInfoDictionary.Remove( deletedSlotId );

                // Save the slot info file
                //
                SaveSystem.Instance.SaveSlot( slotId,
                                              saveGameMessage,
                                              SaveSystem.OperationMode.ASYNC
                                            );
            }
        }


    }
}
