/*
 * Sells lockable specials for the brigade's memory resource. Start finds the brigade through the
 * scene reference system and keeps its stats. BuySpecial then checks and spends memory and unlocks
 * the special, while CanSpecialBePurchased makes the same check without changing anything.
 */
using UnityEngine;

namespace Storybook
{
    public class MarketSystem : TSingleton<MarketSystem>
    {
        #region Inspector

        [Header("General")]
        public ObjectId BrigadeReferenceId = new ObjectId("Brigade", ObjectId.Usage.Animator);

        #endregion

        #region Members

        //Cached in Start() from the brigade referenced by BrigadeReferenceId
        private BrigadeStats m_brigadeStats;

        #endregion

        #region Defines

        public enum BuyActionResult
        {
            PURCHASED,
            ALREDY_PURCHASED,
            NO_ENOUGH_RESOURCES,
            ITEM_NOT_FOUND
        }

        #endregion

        #region Unity

        private void Start()
        {
            var brigade = SceneReferenceSystem.Instance.Get(BrigadeReferenceId);
            m_brigadeStats = brigade.GetComponent<Brigade>().brigadeStatistics;
        }

        #endregion

        /// <summary>
        /// Returns ITEM_NOT_FOUND when there is no SpecialManager instance or the id does not
        /// resolve to a lockable special. A cost equal to current memory is enough: with 50 memory
        /// and a cost of 50, the special is bought and memory drops to 0.
        /// </summary>
        public BuyActionResult BuySpecial(ObjectId specialId)
        {
            BuyActionResult result = BuyActionResult.ITEM_NOT_FOUND;
            var sm = SpecialManager.Instance;
            if (sm != null)
            {
                var lockableSpecial = sm.GetSpecialById(specialId) as ILockableSpecial;
                if (lockableSpecial != null)
                {
                    if (lockableSpecial.IsUnlocked())
                    {
                        result = BuyActionResult.ALREDY_PURCHASED;
                    }
                    else
                    {
                        if (lockableSpecial.ResourcesQuantityNeeded() <= m_brigadeStats.CurrentMemory)
                        {
                            // Memory is taken before the unlock; both happen only in the branch
                            // that returns PURCHASED.
                            m_brigadeStats.CurrentMemory -= lockableSpecial.ResourcesQuantityNeeded();
                            sm.UnlockSpecialById(lockableSpecial.GetId(), false);
                            result = BuyActionResult.PURCHASED;
                        }
                        else
                        {
                            result = BuyActionResult.NO_ENOUGH_RESOURCES;
                        }
					}
                }
                else
                {
                    result = BuyActionResult.ITEM_NOT_FOUND;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns whether the specified special can be purchased
        /// </summary>
        /// <param name="specialId"></param>
        /// <returns></returns>
        public bool CanSpecialBePurchased(ObjectId specialId)
        {
            bool canBePurchased = false;
            var sm = SpecialManager.Instance;
            if (sm != null)
            {
                var lockableSpecial = sm.GetSpecialById(specialId) as ILockableSpecial;
                if (lockableSpecial != null)
                {
                    // Same test as BuySpecial, so true here means BuySpecial would return
                    // PURCHASED at this moment.
                    canBePurchased = (!lockableSpecial.IsUnlocked() && lockableSpecial.ResourcesQuantityNeeded() <= m_brigadeStats.CurrentMemory);
                }                
            }
            return canBePurchased;
        }
    }
}
