/*
 * Contract for a character that speaks. It holds a speaker id and a speaking flag, and it supplies
 * what a speech balloon needs: lips and camera dummies, a balloon id, a colour, whether there is a
 * tip, and a screen-space offset.
 */
using UnityEngine;

namespace Storybook
{
    public interface ISpeaker
    {
        ObjectId    GetSpeakerId                            ();
        void        SetSpeakerId                            (ObjectId speakerId);
        void        SetIsSpeaking                           (bool IsSpeaking);
        bool        UseAbsoluteScreenSpaceCoordinates       ();
        bool        IsSpeaking                              ();
        GameObject  GetDummyLips                            ();
        ObjectId    GetBaloonId                             ();
        Vector2     GetSpeechBaloonDummyScreenSpaceOffset   ();
        GameObject  GetCameraDummy                          ();
        Vector4     GetBaloonColor();
        bool        HasTip();
    }

}
