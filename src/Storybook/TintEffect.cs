using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{

  /// <summary>
  /// Steps through Items in order on its material's colour property, repeating the whole list and
  /// pausing with the game.
  /// </summary>
  public class TintEffect : MonoBehaviour
  {
    public List<Tint> Items = new List<Tint>();

    /// <summary>
    /// Total passes over Items; 0 or 1 both give a single pass, since the count is decremented
    /// before the test. For example 3 gives three passes.
    /// </summary>
    public int RepetitionCount = 0;
    private int mRepetitionCount = 0;

    private int mCurrentElement = 0;

    /// <summary>
    /// Static, so every TintEffect shares one id for the shader colour property.
    /// </summary>
    private static ObjectId COLOR_PROPERTY_ID = new ObjectId("_color", ObjectId.Usage.Shader);
    private MaterialProperties mMaterialProps = null;
    private bool mInterrupted = false;
    private Color mStartColor = new Color();

    private MaterialProperties.MaterialProp mColorProp = null;

    private PausableObject m_pausableObject = new PausableObject();

    private ListenerMethod mOnTintEnd = null;

    // returns the MaterialProperties the effect was last configured with
    public MaterialProperties GetMaterialProperties()
    {
      return mMaterialProps;
    }

    public bool IsNew()
    {
      bool result = true;
      // Stops at the first tint that is not new; an empty list counts as new.
      for (int i = 0; i < Items.Count && result != false; i++)
        result &= Items[i].IsNew();
      return result;
    }

    public bool IsInterrupted()
    {
      return mInterrupted;
    }

    public void StopAndClear()
    {
      mInterrupted = true;
      mColorProp = null;
      mMaterialProps = null;

      for(int i = 0; i < Items.Count; i++)
      {
        // Every tint is interrupted with the start colour captured on the last configure.
        Items[i].Interrupt(mStartColor);
      }
    }

    public void ResetTarget(MaterialProperties targetMaterialProperties)
    {
      if(targetMaterialProperties != null)
      {
        MaterialProperties.MaterialProp colorProp = targetMaterialProperties.GetProperty(COLOR_PROPERTY_ID);
        // Assumes the target has the colour property; a missing one would throw here.
        colorProp.propValue = mStartColor;
      }
    }

    void OnEnable()
    {
      m_pausableObject.SubscribeToGamePauseEvent();
    }

    void OnDisable()
    {
      // Disabling counts as an interruption, so IsRunning reports false until the next
      // ConfigureAndStart.
      mInterrupted = true;
      m_pausableObject.UnsubscribeFromGamePauseEvent();
    }

    public bool IsRunning()
    {
      if (mInterrupted)
        return false;

      if (mCurrentElement < Items.Count && enabled)
        return true;
      else
      {
        return false;
      }
    }

    public void ConfigureAndStart(MaterialProperties externalMaterialProps, ListenerMethod OnTintEnd = null)
    {
      // in order to restart the effect with a different texture/material,
      // we restore the initial color in the old texture/material and set the repeat count variable
      if (mColorProp != null)
        mColorProp.propValue = mStartColor;

      if (externalMaterialProps == null)
      {
        Debug.LogError("Null ExternalMaterialProperties");
        enabled = false;
        return;
      }

      if(Items.Count == 0)
      {
        Debug.LogError("No Tints in TintEffect");
        enabled = false;
        return;
      }

      mRepetitionCount = RepetitionCount;
      mCurrentElement = 0;

      mMaterialProps = externalMaterialProps;
      mColorProp = mMaterialProps.GetProperty(COLOR_PROPERTY_ID);
      if (mColorProp == null)
        Debug.LogError("ColorProp is null!");

      Items[mCurrentElement].Init(mMaterialProps);
      // Read after Init of the first tint, so the start colour reflects the new material.
      mStartColor = Items[0].GetStartColor();

      enabled = true;
      mInterrupted = false;

      // A null listener leaves any earlier one in place rather than clearing it.
      if (OnTintEnd != null)
        mOnTintEnd = OnTintEnd;
    }

    void Update()
    {
      if (m_pausableObject.IsPaused)
        return;

      if (mInterrupted)
      {
        mCurrentElement = 0;
        return;
      }

      if (mCurrentElement >= Items.Count)
      {
        // the whole effect has been executed. trigger the on end action
        if (mOnTintEnd != null)
        {
          mOnTintEnd();
          // Cleared after the call so the end listener fires only once per run.
          mOnTintEnd = null;
        }
        return;
      }

      if (!Items[mCurrentElement].IsFinished())
      {
        Items[mCurrentElement].Update();
      }
      else
      {
        // current element was finished, so we need to init the next item in line
        if (mCurrentElement < Items.Count)
          mCurrentElement++;

        if (mCurrentElement < Items.Count)
        {
          // there are more items that need executing, init the new tint and let it run
          Items[mCurrentElement].Init(mMaterialProps);
        }
        else
        {
          // the repetition count works by iterating over all the items. if we are here, it means
          // multiple repetition are required. we check here, after the last item has been executed
          mRepetitionCount--;
          // When this fails mCurrentElement stays at Items.Count and the next Update fires the end
          // listener.
          if (mRepetitionCount > 0)
          {
            // if we have multiple repetitions, we iterate back from the first item
            mCurrentElement = 0;
            Items[mCurrentElement].Init(mMaterialProps);
          }
        }
      }
    }
  }
}
