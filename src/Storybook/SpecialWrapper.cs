/*
 * Base for all specials: it holds the id, the associated character id, start and area flags, and
 * the brigade and manager injected by SpecialManager. TryUse and VerifyUse gate the subclass
 * resource checks behind the lock flag.
 */
namespace Storybook
{
    [System.Serializable]
    public abstract class SpecialWrapper
    {
        public ObjectId specialId = new ObjectId("Special Id", ObjectId.Usage.Animator);
        public ObjectId charaId = new ObjectId("Associated Chara Id", ObjectId.Usage.Animator);

        public bool startLocked = true;
        public bool requireSpecialArea = false;

        protected Brigade m_brigade;
        protected SpecialManager m_specialManager;
        /// <summary>
        /// Starts locked until a subclass's Unlock clears it.
        /// </summary>
        protected bool m_locked = true;

        protected abstract bool TryUseResources();
        protected abstract bool VerifyUseResources();

        public void SetBrigade(Brigade brigade)
        {
            m_brigade = brigade;
        }

        public void SetSpecialManager(SpecialManager specialManager)
        {
            m_specialManager = specialManager;
        }

        public ObjectId GetId()
        {
            return specialId;
        }

        public ObjectId GetAssociatedCharaId()
        {
            return charaId;
        }

        public bool StartUnlocked()
        {
            return !startLocked;
        }

        public bool IsUnlocked()
        {
            return !m_locked;
        }

        public bool TryUse()
        {
            // The && short-circuits, so a locked special never reaches the resource check: no
            // stamina or power is spent and no shortage flag is set.
            return IsUnlocked() && TryUseResources();
        }

        public bool VerifyUse()
        {
            return IsUnlocked() && VerifyUseResources();
        }

        public bool RequireSpecialArea()
        {
            return requireSpecialArea;
        }
    }
}
