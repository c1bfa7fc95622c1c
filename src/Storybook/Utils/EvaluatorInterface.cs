/*
 * Evaluates a yes-or-no condition on the given GameObject.
 */
using UnityEngine;

namespace Storybook.Utils
{
    public interface EvaluatorInterface
    {
        bool Evaluate(GameObject gameObject);
    }
}
