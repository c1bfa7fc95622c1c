/*
 * An ISpecial that can also be locked and unlocked on demand.
 */
using UnityEngine;

namespace Storybook
{
    public interface ILockableSpecial : ISpecial
    {
        void Lock();
        void Unlock();
    }
}
