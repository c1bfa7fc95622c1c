/*
 * Fills a details panel for the item chosen in the in-game menu, switching between hero,
 * action/skill, NPC and tutorial layouts held in four serializable groups of scene references.
 * UpdateFrom dispatches on the item type. Each fill method first calls TurnOffAll so only one
 * layout root stays active, then reads the entry from MenuDB and writes text ids, sprites, video
 * URLs and lock panels. A shown action/skill is kept in m_actSkillItem. Update polls a buy button
 * for it, which goes through BuySelectedItem and the market singleton, refreshes the panel and
 * raises OnItemBougth.
 */
using BrinoTec.Video;
using UnityEngine;


namespace Storybook
{
    public class InGameDetailsPageViewController : ViewController
    {
        /// <summary>
        /// Scene references for the hero layout; m_rootElement is what TurnOffAll hides and
        /// UpdateWithHeroData shows.
        /// </summary>
        [System.Serializable]
        public class HeroDetails
        {
            [SerializeField] public GameObject m_rootElement;
            [SerializeField] public UnityEngine.UI.Image m_HeroImage;
            [SerializeField] public TextMeshLocalizer m_HeroName;
            [SerializeField] public TextMeshLocalizer m_HeroQuote;
            [SerializeField] public AnimatedChUI       m_HeroAnimatedCh;
        }

        /// <summary>
        /// Scene references for the action/skill layout. Inside the locked panel, either the price
        /// panel or the quest panel is shown, depending on whether the entry is buyable.
        /// </summary>
        [System.Serializable]
        public class SkillDetails
        {
            [SerializeField] public GameObject           m_rootElement;
            [SerializeField] public GameObject           m_lockedPanel;
            [SerializeField] public GameObject           m_lockedPricePanel;
            [SerializeField] public GameObject           m_lockedQuestPanel;
            [SerializeField] public TextMeshLocalizer    m_Name;
            [SerializeField] public TextMeshLocalizer    m_HeroName;
            [SerializeField] public TMPro.TextMeshProUGUI m_UnlockPrice;
            [SerializeField] public TMPro.TextMeshProUGUI m_BuyToUnlockText;
            [SerializeField] public TMPro.TextMeshProUGUI m_noScrollsToUnlockText;
            [SerializeField] public TextMeshLocalizer    m_unlockQuestText;
            [SerializeField] public VideoPlayerAdapter   m_previewPlayer;
            [SerializeField] public Material             m_lockedVideoMaterial;
            [SerializeField] public UnityEngine.UI.RawImage   m_videoImage;
            [SerializeField] public UnityEngine.UI.Image      m_IconImage;
            /// <summary>
            /// Reused buffer for the unlock price, so the number reaches the text through
            /// SetCharArray instead of a newly built string on each refresh.
            /// </summary>
            public BufferedString m_unlockPriceBuffString = new BufferedString();
        }

        /// <summary>
        /// Scene references for the NPC layout, including a placeholder object shown while the NPC
        /// is hidden.
        /// </summary>
        [System.Serializable]
        public class NPCDetails
        {
            [SerializeField] public GameObject          m_rootElement;
            [SerializeField] public TextMeshLocalizer  m_Name;
            [SerializeField] public TextMeshLocalizer  m_Quote;
            [SerializeField] public UnityEngine.UI.Image     m_Image;
            [SerializeField] public GameObject          m_LockedNPCObject;
            [SerializeField] public TextMeshLocalizer m_lockedNPCText;
            /// <summary>
            /// Built at runtime the first time an NPC is shown and reused afterwards; it is not set
            /// in the scene, hence hidden from the inspector.
            /// </summary>
            [HideInInspector]
            public AnimatorOverrideController m_npcAnimatorOverride;
        }

        [System.Serializable]
        public class TutorialDetails
        {
            [SerializeField] public GameObject          m_rootElement;
            [SerializeField] public TextMeshLocalizer    m_Name;
            [SerializeField] public VideoPlayerAdapter   m_previewPlayer;
        }

        /// <summary>
        /// Played through MySoundComponent after a successful purchase; if null, the purchase is
        /// silent.
        /// </summary>
        [SerializeField] private ObjectId               m_buyItemSoundEvent;
        [SerializeField] private HeroDetails            m_heroDetails = new HeroDetails();
        [SerializeField] private SkillDetails           m_skillDetails = new SkillDetails();
        [SerializeField] private NPCDetails             m_npcDetails = new NPCDetails();
        [SerializeField] private TutorialDetails        m_tutorialDetails = new TutorialDetails();

        /// <summary>
        /// Shared lower info area; locked NPCs and locked tutorials hide it, while the hero, skill
        /// and unlocked layouts turn it on.
        /// </summary>
        [SerializeField] private GameObject             m_lowerInfos;
        [SerializeField] private TextMeshLocalizer       m_description;
        [SerializeField] private TextMeshLocalizer       m_priceText;
        [SerializeField] private ScrollAreaUI           m_descriptionScrollArea;
        /// <summary>
        /// Only the locked-tutorial branch turns this on, which is why UpdateFrom hides it before
        /// every dispatch.
        /// </summary>
        [SerializeField] private GameObject             m_tutorialLockedPanel;

        /// <summary>
        /// Entry of the shown action/skill, or null while another layout is shown because
        /// TurnOffAll clears it; Update and BuySelectedItem act only while it is set.
        /// </summary>
        private SkillActionUI_DB        m_actSkillItem;
        private ObjectId                m_selectedId;
        private EInGameMenuItemType     m_selectedType;

        public delegate bool CheckIfCanBuy();

        /// <summary>
        /// Optional veto consulted by Update before buying; null lets every press buy when buying
        /// is allowed.
        /// </summary>
        private CheckIfCanBuy           m_checkIfCanBuyDelegate;
        
        /// <summary>
        /// Written only while a locked, buyable skill is shown: true when the market reports it can
        /// be purchased.
        /// </summary>
        private bool                    m_canBuyItem;
        /// <summary>
        /// Raised with the bought id only after a PURCHASED result and after the panel has been
        /// refreshed.
        /// </summary>
        public System.Action<ObjectId>  OnItemBougth;

        public EInGameMenuItemType      SelectedItemType            { get { return m_selectedType; } }
        public ObjectId                 SelectedItemId              { get { return m_selectedId; } }

        public void SetCheckIfCanBuyDelegate(CheckIfCanBuy func)
        {
            m_checkIfCanBuyDelegate = func;
        }

        public void ResetCheckIfCanButDelegate()
        {
            m_checkIfCanBuyDelegate = null;
        }

        /// <summary>
        /// Action and skill items share one layout. An unlisted type, such as eInvalid, changes no
        /// layout but is still stored as the selection.
        /// </summary>
        public void UpdateFrom(EInGameMenuItemType itemType, ObjectId id)
        {
            m_tutorialLockedPanel.gameObject.SetActive(false);
            switch ( itemType )
            {
                case EInGameMenuItemType.eHero:
                    {
                        UpdateWithHeroData(id);
                    }
                    break;
                case EInGameMenuItemType.eAction:
                    {
                        UpdateWithActionSkillData(id);
                    }
                    break;
                case EInGameMenuItemType.eSkill:
                    {
                        UpdateWithActionSkillData(id);
                    }
                    break;

                case EInGameMenuItemType.eNPC:
                    {
                        UpdateWithNPCData(id);
                    }
                    break;

                case EInGameMenuItemType.eTutorial:
                    {
                        UpdateWithTutorialData(id);
                    }
                    break;
            } // EO switch

            // The selection is stored after the layout is filled, and the description scroll is
            // reset so a new item never opens part-way down.
            m_selectedType = itemType;
            m_selectedId = id;
            m_descriptionScrollArea.ResetSlider();
        }

        /// <summary>
        /// Does nothing if the market singleton is missing or no action/skill is shown; any result
        /// other than PURCHASED leaves the panel unchanged.
        /// </summary>
        public void BuySelectedItem()
        {
            if (TSingleton<MarketSystem>.Instance != null && m_actSkillItem != null )
            {
                MarketSystem.BuyActionResult buyActionResult = TSingleton<MarketSystem>.Instance.BuySpecial(m_actSkillItem.Id);
                if (MarketSystem.BuyActionResult.PURCHASED == buyActionResult)
                {
                    // buy item sound.
                    if (MySoundComponent != null && m_buyItemSoundEvent != null)
                    {
                        MySoundComponent.PlayEvent(m_buyItemSoundEvent);
                    }

                    // Reloads the same entry so the lock panel, icon and price match the new state
                    // before listeners are told.
                    UpdateWithActionSkillData(m_actSkillItem.Id);

                    if (OnItemBougth != null)
                    {
                        OnItemBougth(m_actSkillItem.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection, so SelectedItemType reads eInvalid and SelectedItemId null while
        /// the page is hidden.
        /// </summary>
        protected void OnDisable()
        {
            base.OnDisable();
            m_selectedType = EInGameMenuItemType.eInvalid;
            m_selectedId = null;
        }


        private void UpdateWithTutorialData(ObjectId id)
        {
            // When true, this local flag shows the tutorial whatever its unlock state; as written
            // it is false.
            bool unlockAll = false;

            TurnOffAll();
            m_lowerInfos.gameObject.SetActive(true);
            m_tutorialDetails.m_rootElement.SetActive(true);

            TutorialUI_DB tutorialUIDB = MenuDB.Instance.FindTutorialById(id);
            if (tutorialUIDB != null)
            {
                // Unlocking is checked through the tutorial's UnlockedById, not through its own
                // id.
                if (unlockAll || TutorialStatusProxy.IsTutorialUnlocked(tutorialUIDB.UnlockedById))
                {
                    m_tutorialDetails.m_Name.gameObject.SetActive(true);
                    m_tutorialDetails.m_Name.TextId = tutorialUIDB.NameTextId;
                    m_tutorialDetails.m_previewPlayer.url = tutorialUIDB.TutorialVideoURL;
                    m_description.TextId = tutorialUIDB.DescriptionTextId;

                    m_tutorialDetails.m_previewPlayer.gameObject.SetActive(true);
                }
                else
                {
                    // Locked tutorial: no video, no name and no lower area; only the shared locked
                    // description and the locked panel show.
                    m_tutorialDetails.m_previewPlayer.gameObject.SetActive(false);
                    m_description.TextId = MenuDB.Instance.CommonLockedItemsInfoUIDB.LockedTutorialDescriptionText;
                    m_tutorialDetails.m_Name.gameObject.SetActive(false);
                    m_lowerInfos.gameObject.SetActive(false);
                    m_tutorialLockedPanel.gameObject.SetActive(true);
                }
            }
        }


        /// <summary>
        /// The quote depends on the NPC's current state, the idle clip is swapped into a shared
        /// override controller, and a hidden NPC is shown as a locked placeholder.
        /// </summary>
        private void UpdateWithNPCData(ObjectId id)
        {
            bool unlockAll = false;

            TurnOffAll();
            m_npcDetails.m_rootElement.SetActive(true);

            NPCharacterUI_DB dbCharacter = MenuDB.Instance.FindNPCById(id);
            if (dbCharacter != null)
            {
                Npc.State npcState = NPCStatusProxy.GetNPCState(dbCharacter.Id);

                // Each quest state picks its own quote text; any state not listed falls back to
                // the general QuoteText.
                switch (npcState)
                {
                    case Npc.State.INTERACTABLE:
                        m_npcDetails.m_Quote.TextId = dbCharacter.QuestNoText;
                        break;
                    case Npc.State.QUEST:
                        m_npcDetails.m_Quote.TextId = dbCharacter.QuestGiverText;
                        break;
                    case Npc.State.WAITING:
                        m_npcDetails.m_Quote.TextId = dbCharacter.QuestHopingText;
                        break;
                    case Npc.State.ACCOMPLISHED:
                        m_npcDetails.m_Quote.TextId = dbCharacter.QuestWaitingText;
                        break;
                    case Npc.State.FINISHED:
                        m_npcDetails.m_Quote.TextId = dbCharacter.QuestDoneText;
                        break;
                    default:
                        m_npcDetails.m_Quote.TextId = dbCharacter.QuoteText;
                        break;
                }

                // show idle animation of the NPC
                if (m_npcDetails.m_npcAnimatorOverride == null)
                {
                    // The override wraps the Animator's current controller and replaces it, so
                    // later calls only change the clip. If the image has no Animator, no override
                    // exists and the clip is never set.
                    Animator animator = m_npcDetails.m_Image.GetComponent<Animator>();
                    if (animator != null)
                    {
                        m_npcDetails.m_npcAnimatorOverride = new AnimatorOverrideController(animator.runtimeAnimatorController);
                        animator.runtimeAnimatorController = m_npcDetails.m_npcAnimatorOverride;
                    }
                }
                if (m_npcDetails.m_npcAnimatorOverride !=  null)
                {
                    // Replaces the clip named Loop_Animation in the wrapped controller with this
                    // NPC's animation.
                    m_npcDetails.m_npcAnimatorOverride["Loop_Animation"] = dbCharacter.NPCAnimation;
                }

                // The placeholder shows only when CheckHideState holds for the current state and
                // the NPC is not unlocked by its secondary id. For example, a hide state with
                // IsNPCUnlockedWithSecondaryId true still shows the real NPC.
                if (unlockAll == false && dbCharacter.CheckHideState(npcState) && NPCStatusProxy.IsNPCUnlockedWithSecondaryId(dbCharacter) == false)
                {
                    m_lowerInfos.gameObject.SetActive(false);                    
                    m_npcDetails.m_LockedNPCObject.SetActive(true);
                    m_npcDetails.m_Name.TextId = MenuDB.Instance.CommonLockedItemsInfoUIDB.LockedNPCNameText;
                    m_npcDetails.m_lockedNPCText.TextId = MenuDB.Instance.CommonLockedItemsInfoUIDB.LockedNPCDescriptionText;
                    m_npcDetails.m_Quote.TextId = MenuDB.Instance.CommonLockedItemsInfoUIDB.LockedNPCQuoteText;

                    // The unlocked branch sets the material back to null, which returns the image
                    // to its default UI material.
                    m_npcDetails.m_Image.material = MenuDB.Instance.CommonLockedItemsInfoUIDB.LockedNPCMaterial;
                }
                else
                {
                    m_lowerInfos.gameObject.SetActive(true);
                    m_npcDetails.m_LockedNPCObject.SetActive(false);
                    m_npcDetails.m_Name.TextId = dbCharacter.NameTextId;
                    m_description.TextId = dbCharacter.DescriptionText;

                    if (npcState == Npc.State.FINISHED)
                    {
                        m_npcDetails.m_Quote.TextId = dbCharacter.QuestDoneText;
                    }

                    m_npcDetails.m_Image.material = null;
                }
            }
        }

        /// <summary>
        /// Text, icons and the video URL come from MenuDB; the lock state and purchase state come
        /// from the special with the same id. If no special exists, the video image, lock panels
        /// and m_canBuyItem keep their previous state.
        /// </summary>
        private void UpdateWithActionSkillData(ObjectId id)
        {
            bool unlockAll = false;

            TurnOffAll();
            m_lowerInfos.gameObject.SetActive(true);
            m_skillDetails.m_rootElement.SetActive(true);

            SkillActionUI_DB actSkillItem = MenuDB.Instance.FindSkillActionById(id);
            // Stored even when null, so a missing entry also stops the buy input.
            m_actSkillItem = actSkillItem;

            if (actSkillItem != null)
            {
                m_skillDetails.m_IconImage.sprite = actSkillItem.SmallIcon;

                m_skillDetails.m_HeroName.TextId = actSkillItem.HeroNameTextId;
                m_skillDetails.m_Name.TextId = actSkillItem.NameTextId;
                m_skillDetails.m_previewPlayer.url = actSkillItem.PreviewMovieURL;
                m_description.TextId = actSkillItem.DescriptionTextId;

                ISpecial special = SpecialManager.Instance.GetSpecialById(id);
                if (special != null )
                {
                    // The icon follows the special's real unlock state, not the unlockAll flag.
                    m_skillDetails.m_IconImage.sprite = special.IsUnlocked()?  actSkillItem.SmallIcon: actSkillItem.SmallLockedIcon;

                    m_skillDetails.m_videoImage.gameObject.SetActive(true);
                    if ( unlockAll || special.IsUnlocked())
                    {
                        // Unlocked: the lock panel is hidden and the video plays without the
                        // locked material.
                        m_skillDetails.m_lockedPanel.SetActive(false);
                        m_skillDetails.m_videoImage.material = null;

                    }
                    else
                    {
                        // Locked: the video is drawn with m_lockedVideoMaterial and the lock panel
                        // explains how to unlock.
                        m_skillDetails.m_lockedPanel.SetActive(true);
                        m_skillDetails.m_videoImage.material = m_skillDetails.m_lockedVideoMaterial;

                        // Unlock price
                        if (actSkillItem.IsBuyable)
                        {
                            // Buyable: the price panel replaces the quest panel, and the market
                            // decides which hint shows and whether the buy button works.
                            m_skillDetails.m_lockedPricePanel.SetActive(true);
                            m_skillDetails.m_lockedQuestPanel.SetActive(false);

                            ISpecial isp = SpecialManager.Instance.GetSpecialById(actSkillItem.Id);

                            // Clearing first keeps the new price from being appended to the
                            // previous one; the text takes the buffer up to its current Length.
                            m_skillDetails.m_unlockPriceBuffString.ClearBuffer();
                            m_skillDetails.m_unlockPriceBuffString.AppendInt((int)isp.ResourcesQuantityNeeded());
                            m_skillDetails.m_UnlockPrice.SetCharArray(m_skillDetails.m_unlockPriceBuffString.StringBuffer, 0, m_skillDetails.m_unlockPriceBuffString.Length);

                            if (TSingleton<MarketSystem>.Instance.CanSpecialBePurchased(actSkillItem.Id))
                            {
                                m_skillDetails.m_BuyToUnlockText.gameObject.SetActive(true);
                                m_skillDetails.m_noScrollsToUnlockText.gameObject.SetActive(false);
                                m_canBuyItem = true;
                            }
                            else
                            {
                                m_skillDetails.m_BuyToUnlockText.gameObject.SetActive(false);
                                m_skillDetails.m_noScrollsToUnlockText.gameObject.SetActive(true);
                                m_canBuyItem = false;
                            }
                        }
                        else
                        {
                            // Not buyable: the quest panel shows the unlock description and buying
                            // stays off.
                            m_skillDetails.m_lockedPricePanel.SetActive(false);
                            m_skillDetails.m_lockedQuestPanel.SetActive(true);
                            m_canBuyItem = false;

                            m_skillDetails.m_unlockQuestText.TextId = actSkillItem.UnlockDescriptionTextId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The hero layout has no lock state; it sets the texts and fires an animation trigger on
        /// the animated character.
        /// </summary>
        private void UpdateWithHeroData(ObjectId id)
        {
            TurnOffAll();

            m_lowerInfos.gameObject.SetActive(true);
            m_heroDetails.m_rootElement.SetActive(true);

            BrigadeHeroUI_DB dbHero = MenuDB.Instance.FindHeroById(id);
            if ( dbHero != null )
            {
                m_heroDetails.m_HeroName.TextId = dbHero.NameTextId;
                m_heroDetails.m_HeroQuote.TextId = dbHero.QuoteTextId;
                m_heroDetails.m_HeroAnimatedCh.SetTrigger(dbHero.AnimatedCharTrigger);
                m_description.TextId = dbHero.DescriptionTextId;
            }
        }

        /// <summary>
        /// Dropping m_actSkillItem here also turns off the buy input in Update until an
        /// action/skill is shown again.
        /// </summary>
        private void TurnOffAll()
        {
            m_actSkillItem = null;
            m_heroDetails.m_rootElement.SetActive(false);
            m_skillDetails.m_rootElement.SetActive(false);
            m_npcDetails.m_rootElement.SetActive(false);
            m_tutorialDetails.m_rootElement.SetActive(false);
        }

        private void Update()
        {
            // Polled each frame only while a purchasable skill is shown; button 31 buys unless the
            // optional delegate returns false.
            if (m_actSkillItem!=null && m_canBuyItem)
            {
                if (InputReader.Instance.GetButtonDown(31))
                {
                    // buy
                    if (m_checkIfCanBuyDelegate == null || m_checkIfCanBuyDelegate())
                    {
                        BuySelectedItem();
                    }
                }
            }
        }

    } // End class
} //End Namespace
