using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook.Tests
{
    internal static partial class Host
    {
        /// <summary>
        /// A SoundComponent holding one event (its id is the event's last path part) on a booted,
        /// idle level system, so the component's load callback has run.
        /// </summary>
        public static SoundComponent Sound(string eventPath, string soundId, params string[] parameters)
        {
            if (LevelSystem.Instance == null)
            {
                Build<CoroutineSystem>();
                Build<LevelSystem>();
                Build<SceneReferenceSystem>();
            }
            FMOD.Studio.PARAMETER_DESCRIPTION[] descriptions = new FMOD.Studio.PARAMETER_DESCRIPTION[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                descriptions[i].name = parameters[i];
            }
            FMODUnity.RuntimeManager.DefineEvent(eventPath, false, 0, descriptions);
            return Build<SoundComponent>(s =>
            {
                s.id = new ObjectId("", ObjectId.Usage.Animator);
                s.soundEventList = new List<SoundEventItem>
                {
                    new SoundEventItem
                    {
                        id = new ObjectId(soundId, ObjectId.Usage.Animator),
                        soundEvent = new SoundEvent { eventName = eventPath, parameterList = new List<SoundEventParameter>() },
                    },
                };
            });
        }

        /// <summary>The FMOD instance behind a component's sound event.</summary>
        public static FMOD.Studio.EventInstance Instance(SoundComponent sound, int item = 0)
        {
            return (FMOD.Studio.EventInstance)Get(sound.soundEventList[item].soundEvent, "m_instance");
        }

        /// <summary>A Spine skeleton asset holding animations of the given names and lengths (name, length, ...).</summary>
        public static Spine.Unity.SkeletonDataAsset Skeleton(params object[] animations)
        {
            Spine.SkeletonData data = new Spine.SkeletonData();
            for (int i = 0; i < animations.Length; i += 2)
            {
                data.Animations.Add(new Spine.Animation((string)animations[i], new Spine.ExposedList<Spine.Timeline>(), (float)animations[i + 1]));
            }
            Spine.Unity.SkeletonDataAsset asset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            asset.SetSkeletonData(data);
            return asset;
        }
    }
}
