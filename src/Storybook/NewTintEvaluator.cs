/*
 * Passes when every Tint in the object's TintEffect reports new, including when it has none.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace Storybook
{
public class NewTintEvaluator : EvaluatorInterface
{
  public bool Evaluate(GameObject gameObject)
  {
    TintEffect tintEffectComponent = gameObject.GetComponent<TintEffect>();
    return (tintEffectComponent.IsNew());
  }
}
}
