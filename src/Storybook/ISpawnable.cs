/*
 * Spawned object exposing its Rigidbody2D and letting a Spawner subscribe to its end event.
 */
using UnityEngine;

namespace Storybook
{
    public interface ISpawnable
    {
        Rigidbody2D RigidBody { get; }

        void SubscribeToEndEvent(Spawner spawner);
        void UnsubscribeFromEndEvent(Spawner spawner);
    }
}
