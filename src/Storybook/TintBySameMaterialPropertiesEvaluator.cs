/*
 * Passes when an object's TintEffect was last started with the MaterialProperties given earlier
 * through SetMaterialProperties.
 */
using UnityEngine;
using Storybook;
using Storybook.Utils;

namespace Storybook
{
public class TintBySameMaterialPropertiesEvaluator : EvaluatorInterface
{
  private MaterialProperties m_materialProperties;

  public void SetMaterialProperties(MaterialProperties materialProperties)
  {
    m_materialProperties = materialProperties;
  }

  public bool Evaluate(GameObject gameObject)
  {
    TintEffect tintEffectComponent = gameObject.GetComponent<TintEffect>();
    MaterialProperties gameObjectMaterialProperties = tintEffectComponent.GetMaterialProperties();
    // After StopAndClear the effect returns null here, so it matches only while no properties were
    // set.
    return (gameObjectMaterialProperties == m_materialProperties);
  }
}
}
