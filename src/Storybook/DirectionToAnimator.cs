/*
 * Each frame, derives the movement direction from the change in this object's position, writes its
 * normalized x and y to two animator floats, and flips the character's horizontal scale to face
 * that way. Start records the first position so the first delta is measured from the starting
 * point.
 */
using UnityEngine;

namespace Storybook
{
    public class DirectionToAnimator : MonoBehaviour
    {
        [SerializeField]
        private Character character;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private ObjectId horizontalParameterId = new ObjectId("Horizontal parameter Id", ObjectId.Usage.Animator);

        [SerializeField]
        private ObjectId verticalParameterId = new ObjectId("Vertical parameter Id", ObjectId.Usage.Animator);

        [SerializeField]
        private float horizontalThreshold = 0.1f;

        private Vector3 m_previousPosition = Vector3.zero;

        private void Start()
        {
            m_previousPosition = transform.position;
        }

        private void Update()
        {
            Vector3 newPosition = transform.position;
            Vector3 direction = newPosition - m_previousPosition;
            // With no movement the delta is zero and normalized yields zero, so both floats become
            // 0 and facing is left as is.
            Vector3 normalizedDirection = direction.normalized;

            animator.SetFloat(horizontalParameterId.Id, normalizedDirection.x);
            animator.SetFloat(verticalParameterId.Id, normalizedDirection.y);

            UpdateFacing(normalizedDirection);

            m_previousPosition = newPosition;
        }

        private void UpdateFacing(Vector3 direction)
        {
            // Tests the normalized x: moving by (-3, 4) gives (-0.6, 0.8), which is past 0.1, so
            // scale.x becomes negative with its magnitude kept.
            if (Mathf.Abs(direction.x) > horizontalThreshold)
            {
                Vector3 localScale = character.transform.localScale;
                float sign = Mathf.Sign(direction.x);
                localScale.x = Mathf.Abs(localScale.x) * sign;
                character.transform.localScale = localScale;
            }
        }
    }
}
