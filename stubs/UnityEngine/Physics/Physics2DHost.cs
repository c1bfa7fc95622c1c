// Stand-in for the part of Unity's 2D physics engine that sends trigger and collision messages (Unity is absent): the host calls these when a pair starts, stays or stops touching.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ContactPhase2D
    {
        Enter = 0,
        Stay = 1,
        Exit = 2,
    }

    /// <summary>Host side: sends OnTrigger*2D / OnCollision*2D to both colliders' objects (and their bodies' objects), as the engine would.</summary>
    public static class Physics2DHost
    {
        private static IEnumerable<GameObject> Receivers(Collider2D collider)
        {
            yield return collider.gameObject;
            Rigidbody2D body = collider.attachedRigidbody;
            if (body != null && body.gameObject != collider.gameObject)
            {
                yield return body.gameObject;
            }
        }

        private static void Send(Collider2D receiver, string message, object argument)
        {
            foreach (GameObject go in Receivers(receiver))
            {
                if (go != null && go.activeInHierarchy)
                {
                    go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>OnTrigger{phase}2D(other) to each side, each receiving the other collider.</summary>
        public static void SendTrigger(ContactPhase2D phase, Collider2D first, Collider2D second)
        {
            string message = "OnTrigger" + phase + "2D";
            Send(first, message, second);
            Send(second, message, first);
        }

        /// <summary>OnCollision{phase}2D(Collision2D) to each side, with the contacts the two shapes have now and their relative velocity.</summary>
        public static void SendCollision(ContactPhase2D phase, Collider2D first, Collider2D second)
        {
            string message = "OnCollision" + phase + "2D";
            Send(first, message, MakeCollision(first, second, phase));
            Send(second, message, MakeCollision(second, first, phase));
        }

        private static Collision2D MakeCollision(Collider2D own, Collider2D incoming, ContactPhase2D phase)
        {
            List<ContactPoint2D> contacts = new List<ContactPoint2D>();
            if (phase != ContactPhase2D.Exit)
            {
                ContactFilter2D filter = new ContactFilter2D();
                filter.useTriggers = true;
                foreach (ContactPoint2D contact in Physics2D.ContactsOf(own, filter))
                {
                    if (contact.collider == incoming)
                    {
                        contacts.Add(contact);
                    }
                }
            }
            Rigidbody2D ownBody = own.attachedRigidbody;
            Rigidbody2D incomingBody = incoming.attachedRigidbody;
            Vector2 relative = (incomingBody != null ? incomingBody.velocity : Vector2.zero) - (ownBody != null ? ownBody.velocity : Vector2.zero);
            return new Collision2D(incoming, own, contacts.ToArray(), relative);
        }
    }
}
