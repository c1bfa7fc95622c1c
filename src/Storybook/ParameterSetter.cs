/*
 * Contracts for writing Animator values: ParameterSetter gets an enter, update or exit instant and
 * answers UpdateOnInstant for each instant.
 */
using UnityEngine;

namespace Storybook
{
    public enum SetterInstant
    {
        ON_ENTER,
        ON_UPDATE,
        ON_EXIT
    }

    public interface ParameterSetter
    {
        void SetValue(Animator animator, SetterInstant instant);

        bool UpdateOnInstant(SetterInstant instant);
    }

    public interface ParameterSetterBehaviour
    {
        void SetValue(Animator animator);
    }
}
