/*
 * Blends a color shader property from StartColor to TargetColor over Duration seconds, shaped by
 * Curve. Init binds it to a MaterialProperties set, Update advances one frame and writes the
 * blended color, IsFinished reports when Duration has elapsed, and Interrupt writes a reset color
 * and unbinds.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class Tint
    {
        private static ObjectId COLOR_PROPERTY_ID = new ObjectId("_color", ObjectId.Usage.Shader);

        public Color StartColor = new Color(1f, 1f, 1f, 1f);
        public Color TargetColor;
        public float Duration;
        public AnimationCurve Curve;

        private bool mFinished;
        private MaterialProperties mMaterialProps;
        private MaterialProperties.MaterialProp mColorProp;
        private float mTime;
        private Color mCurrentTintColor = new Color();

        public void Init(MaterialProperties props)
        {
            mFinished = false;
            mTime = 0f;
            mMaterialProps = props;
            // A previously bound property is first restored to StartColor before switching to the
            // new set.
            if (mColorProp != null)
                mColorProp.propValue = StartColor;
            mColorProp = mMaterialProps.GetProperty(COLOR_PROPERTY_ID);
            if (mColorProp == null)
            {
                Debug.LogError("ColorProps null!");
                return;
            }
            mCurrentTintColor.a = StartColor.a;
        }

        public void Interrupt(Color resetColor)
        {
            if (mColorProp != null)
                mColorProp.propValue = resetColor;
            mMaterialProps = null;
            mColorProp = null;
        }

        /// <summary>
        /// True until Init finds the color property, and true again after Interrupt.
        /// </summary>
        public bool IsNew()
        {
            return mColorProp == null;
        }

        public Color GetStartColor()
        {
            return StartColor;
        }

        public void Update()
        {
            // The time used for the blend is clamped to Duration while mTime keeps growing.
            // Example: Duration 2, mTime 1.5 and a 0.6 s frame give progress 1 and mark the tint
            // finished.
            float actualTime = System.Math.Min(mTime + Time.deltaTime, Duration);
            mTime += Time.deltaTime;
            // A zero Duration jumps straight to the curve's value at 1.
            float unprogress = (Duration == 0f ? 1f : actualTime / Duration); // Note: this is a 0-1 value representing how long to pass for the tween. 
            float choose = Curve.Evaluate(unprogress); // Note: this is a 0-1 value that 'choose' pick values from and applies to final value.
            float chooseComplement = 1f - choose;
            mCurrentTintColor.r = chooseComplement * StartColor.r + choose * TargetColor.r;
            mCurrentTintColor.g = chooseComplement * StartColor.g + choose * TargetColor.g;
            mCurrentTintColor.b = chooseComplement * StartColor.b + choose * TargetColor.b;
            mCurrentTintColor.a = chooseComplement * StartColor.a + choose * TargetColor.a;
            if (mTime >= Duration)
            {
                mFinished = true;
            }
            mColorProp.propValue = mCurrentTintColor;
        }

        public bool IsFinished()
        {
            return mFinished;
        }
    }

}
