using System.Collections.Generic;

namespace Storybook
{
    /// <summary>
    /// The ObjectId that stands for each AttackType in event parameters, built from the enum name
    /// (as DeathEvent does for DeathType), so an AttackType.CRITICAL reads as "CRITICAL".
    /// </summary>
    public static class AttackTypeId
    {
        private static readonly Dictionary<AttackType, ObjectId> s_ids = new Dictionary<AttackType, ObjectId>();

        public static ObjectId GetId(AttackType attackType)
        {
            ObjectId id;
            if (!s_ids.TryGetValue(attackType, out id))
            {
                id = new ObjectId(attackType.ToString(), ObjectId.Usage.Animator);
                s_ids.Add(attackType, id);
            }
            return id;
        }
    }
}
