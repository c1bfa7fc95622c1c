using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Heals the characters standing in healingArea, through their healing component, at a
    /// steady rate. On a healer enemy it heals the characters of its own group and stops when the
    /// healer dies; without a character of its own it heals every character in the area.
    /// </summary>
    public class HealerBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The area in the scene; spawned healers take it from their template.
        /// </summary>
        public Collider2D healingArea;

        [SerializeField] private float m_healthPerSecond = 10f;

        private Character m_healer;
        private readonly Collider2D[] m_overlapResults = new Collider2D[32];
        private readonly HashSet<BaseHealingComponent> m_healedThisStep = new HashSet<BaseHealingComponent>();

        void Awake()
        {
            m_healer = GetComponentInParent<Character>();
        }

        void FixedUpdate()
        {
            if (healingArea == null || !healingArea.isActiveAndEnabled || (m_healer != null && m_healer.IsDead))
            {
                return;
            }

            ContactFilter2D filter = new ContactFilter2D();
            filter.useTriggers = false;
            int count = Physics2D.OverlapCollider(healingArea, filter, m_overlapResults);
            float amount = m_healthPerSecond * Time.fixedDeltaTime;

            m_healedThisStep.Clear();
            for (int i = 0; i < count; i++)
            {
                Character character = GetCharacter(m_overlapResults[i]);
                m_overlapResults[i] = null;
                if (character == null || character == m_healer || character.IsDead || character.healingComponent == null)
                {
                    continue;
                }
                if (m_healer != null && character.characterGroup != m_healer.characterGroup)
                {
                    continue;
                }
                if (m_healedThisStep.Add(character.healingComponent))
                {
                    character.healingComponent.ReceiveHealing(character, amount);
                }
            }
        }

        private static Character GetCharacter(Collider2D collider)
        {
            if (collider == null)
            {
                return null;
            }
            Character character = collider.GetComponent<Character>();
            if (character == null && collider.attachedRigidbody != null)
            {
                character = collider.attachedRigidbody.GetComponent<Character>();
            }
            return character;
        }
    }
}
