/*
 * Holds one selectable menu entry for a brigade hero, action or skill, and redraws it from
 * whichever UI data record was last given to it. Each UpdateFromDb overload, and
 * UpdateFromDBUnlockAnimation, stores the record, the item id and the show-infos flag, then calls
 * UpdateUI. UpdateUI sets the button, the image tint and material, the sprite, the lock state and
 * the "new" marker from that stored state. The "new" marker is read from a status-change listener
 * that is chosen by item type the first time it is needed, and the item clears that status when it
 * loses selection. Selection and deselection are reported outward through two serialized events.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace Storybook {

    public class BrigadeComponentItem : NewLockableItemUI
    {

        /// <summary>
        /// Invoked with this item after the base selection handling in OnSelect.
        /// </summary>
        [SerializeField]
        private BrigadeComponentItemSelectedEvent OnSelectedEvent;
        /// <summary>
        /// Invoked with this item in OnDeselect, before its changed status is reset.
        /// </summary>
        [SerializeField]
        private BrigadeComponentItemSelectedEvent OnDeselectEvent;
        /// <summary>
        /// Chooses which status listener GetStatusListener caches. The hero overload of
        /// UpdateFromDb sets it to eHero, and the other update methods leave it unchanged.
        /// </summary>
        [SerializeField]
        private EInGameMenuItemType m_type;
        [SerializeField]
        private ObjectId m_itemId;

        [SerializeField]
        private Image m_image;
        [SerializeField]
        private AnimatedChUI m_characterAnimator;

        [SerializeField]
        private Color m_NoShowInfosColor;
        [SerializeField]
        private Material m_NoShowInfosMaterial;
        [SerializeField]
        private GameObject m_selectionEffectObj;

        private Button m_button;
        /// <summary>
        /// Each UpdateFromDb overload sets one of m_dbHero and m_dbInfo and nulls the other. The
        /// hero record drives the character animator, and the skill/action record drives the
        /// sprite.
        /// </summary>
        private BrigadeHeroUI_DB m_dbHero;
        private SkillActionUI_DB m_dbInfo;
        /// <summary>
        /// When false, the entry is tinted, cannot be interacted with and is shown as unlocked.
        /// Awake applies the default false to the button before any update runs.
        /// </summary>
        private bool m_showInfos = false;

        /// <summary>
        /// Fetched once and then kept, so changing MyType after the first lookup does not switch
        /// listeners.
        /// </summary>
        private ItemsStatusChangeListener m_statuChangeListener;

        public ObjectId MyItemId
        {
            get { return m_itemId; }
            set { m_itemId = value; }
        }

        public EInGameMenuItemType MyType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        void Awake()
        {
            m_button = GetComponent<Button>();
            if (m_button != null)
                m_button.interactable = m_showInfos;
            base.Awake();
        }

        public void OnEnable()
        {
            base.OnEnable();
            // Fetches the listener when the item is enabled, so OnDeselect, which reads the field
            // directly, has a listener to reset.
            this.GetStatusListener();
        }

        public void OnDisable()
        {
            // Turns off the selection highlight so a re-enabled item does not come back looking
            // selected.
            m_selectionEffectObj.SetActive(false);
        }

        /// <summary>
        /// Maps eHero to eBrigadeCharacter, eAction to eAction and eSkill to eSkill, and any other
        /// type to eNone. The returned listener may be null, and UpdateUI checks for that.
        /// </summary>
        ItemsStatusChangeListener GetStatusListener()
        {
            if (m_statuChangeListener == null)
            {
                var statusType = EChangingStatusItemType.eNone;
                switch (MyType)
                {
                    case EInGameMenuItemType.eHero:
                        statusType = EChangingStatusItemType.eBrigadeCharacter;
                        break;
                    case EInGameMenuItemType.eAction:
                        statusType = EChangingStatusItemType.eAction;
                        break;
                    case EInGameMenuItemType.eSkill:
                        statusType = EChangingStatusItemType.eSkill;
                        break;
                    default:
                        statusType = EChangingStatusItemType.eNone;
                        break;

                }
                m_statuChangeListener = ItemsStatusChangeListenerSystem.Instance.GetListenerOfType(statusType);
            }
            return m_statuChangeListener;
        }

        /// <summary>
        /// Keeps the stored records and id and changes only the visibility mode before redrawing.
        /// </summary>
        public void UpdateShowInfos(bool showInfos)
        {
            m_showInfos = showInfos;
            UpdateUI(updateUnlockIcon: true);
        }

		public void UpdateFromDb (BrigadeHeroUI_DB heroUI_db, bool showInfos)
		{

			m_dbHero = heroUI_db;
			m_dbInfo = null;
            m_showInfos = showInfos;

            m_itemId = heroUI_db.Id;
            // The hero overload is the only update method that sets the type.
            m_type = EInGameMenuItemType.eHero;

            UpdateUI(updateUnlockIcon: true);
        }

		public void UpdateFromDb (SkillActionUI_DB skillActionUI_DB, bool showInfos)
		{

			m_dbHero = null;
			m_dbInfo = skillActionUI_DB;
            m_showInfos = showInfos;            
            m_itemId = m_dbInfo.Id;

            UpdateUI(updateUnlockIcon: true);


		}

        /// <summary>
        /// Matches the skill/action overload but passes updateUnlockIcon false, then hands the
        /// unlock over to the animator through StartUnlockAnimation.
        /// </summary>
        internal void UpdateFromDBUnlockAnimation(SkillActionUI_DB skillActionUI_DB, bool showInfos)
        {
            m_dbHero = null;
            m_dbInfo = skillActionUI_DB;
            m_showInfos = showInfos;
            m_itemId = m_dbInfo.Id;

            UpdateUI(updateUnlockIcon: false);
            StartUnlockAnimation();
        }

        void UpdateUI(bool updateUnlockIcon)
        {           
            if (m_showInfos)
            {
                if (m_button != null)
                    m_button.interactable = true;
                if (m_image != null)
                {
                    m_image.color = Color.white;
                    m_image.material = null;
                    if (m_dbInfo != null)
                    {
                        // IsLocked is the state held before the special lookup further down
                        // updates it. For a locked skill, SmallLockedIcon is used when it exists,
                        // and SmallIcon otherwise.
                        if (IsLocked)
                        {
                            if (m_dbInfo.SmallLockedIcon != null)
                            {
                                m_image.sprite = m_dbInfo.SmallLockedIcon;
                            }
                            else
                            {
                                m_image.sprite = m_dbInfo.SmallIcon;
                            }
                        }
                        else
                        {
                            m_image.sprite = m_dbInfo.SmallIcon;
                        }

                    }

                    if (m_dbHero != null)
                        m_characterAnimator.SetTrigger(m_dbHero.AnimatedCharTrigger);
                }
                // When no special has this id, the lock state is left as it was.
                ISpecial s = SpecialManager.Instance.GetSpecialById(m_itemId);
                if (s != null)
                {
                    if (s.IsUnlocked())
                        SetUnlocked(updateUnlockIcon);
                    else
                        SetLocked(updateUnlockIcon);
                }
            }
            else
            {
                if (m_button != null)
                    m_button.interactable = false;
                if (m_image != null)
                {
                    m_image.color = m_NoShowInfosColor;
                    // The material is replaced only when one is assigned. Otherwise the image
                    // keeps its current material.
                    if (m_NoShowInfosMaterial != null)
                        m_image.material = m_NoShowInfosMaterial;
                }
                if (m_dbHero != null)
                    m_characterAnimator.SetTrigger(m_dbHero.AnimatedCharTrigger);
                // Hidden entries are put in the unlocked state whatever the special reports.
                SetUnlocked(updateUnlockIcon);

            }

            // Update new status
            if (GetStatusListener() != null && GetStatusListener().IsChanged(MyItemId))
            {
                // The marker shows only when a listener exists and reports this id as changed. In
                // every other case SetOld hides it.
                SetNew();
            }
            else
            {
                SetOld();
            }
        }

        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnSelect(eventData);
            Debug.Log(gameObject.name + " was selected");
            OnSelectedEvent.Invoke(this);
        }

        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            OnDeselectEvent.Invoke(this);
            if (m_statuChangeListener != null)
            {
                // Clearing the status stops the next UpdateUI from turning the marker back on.
                // While the marker is frozen, it stays visible for now.
                m_statuChangeListener.ResetItemStatus(MyItemId);
                if (!IsNewMarkerFreezed)
                    SetOld();
            }
        }

        /// <summary>
        /// Uses m_dbInfo and m_image; a hero item that reaches here has m_dbInfo null and keeps its sprite.
        /// </summary>
        protected override void OnSetLocked()
        {
            base.OnSetLocked();
            if (m_dbInfo == null)
                return;
            // For a hero item m_dbInfo is null, so this line is never reached and the hero keeps
            // its sprite.
            if (m_dbInfo.SmallLockedIcon != null) {
                m_image.sprite = m_dbInfo.SmallLockedIcon;
            }
            else {
                m_image.sprite = m_dbInfo.SmallIcon;
            }
        }

        protected override void OnSetUnlocked()
        {
            base.OnSetUnlocked();
            // An unlocked skill or action always shows SmallIcon, and a hero item is left alone.
            if (m_dbInfo != null)
                m_image.sprite = m_dbInfo.SmallIcon;
        }

        protected void StartUnlockAnimation() {
            SetUnlockedOnAnimator();
        }
    }
}
