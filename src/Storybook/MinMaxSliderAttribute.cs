/*
 * Attribute holding a fixed min and max bound, set once by its constructor.
 */
using UnityEngine;

namespace Storybook
{

public class MinMaxSliderAttribute : PropertyAttribute 
{
  public readonly float max;
  public readonly float min;
  
  public MinMaxSliderAttribute(float min_, float max_)
  {
    min = min_;
    max = max_;
  }
}
}
