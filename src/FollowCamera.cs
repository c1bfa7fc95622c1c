/*
 * Each physics step, pulls the object toward the target in x and y at a speed proportional to the
 * remaining gap.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    public float interpVelocity;
    public float minDistance;
    public float followDistance;
    public GameObject target;
    public Vector3 offset;
    Vector3 targetPos;
    // Use this for initialization
    void Start()
    {
        targetPos = transform.position;
    }

    void FixedUpdate()
    {
        if (target)
        {
            Vector3 posNoZ = transform.position;
            posNoZ.z = target.transform.position.z;

            Vector3 targetDirection = (target.transform.position - posNoZ);

            // The speed is five times the gap: a 2-unit gap gives 10 units per second, so the
            // movement slows as the object closes in.
            interpVelocity = targetDirection.magnitude * 5f;

            targetPos = transform.position + (targetDirection.normalized * interpVelocity * Time.fixedDeltaTime);

            transform.position = Vector3.Lerp(transform.position, targetPos + offset, 0.8f);
        }
    }
}
