using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class AudioTests : IDisposable
    {
        public AudioTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void SoundActionsPlaySetAndStopTheComponentsEvent()
        {
            SoundComponent sound = Host.Sound("event:/Test/Hit", "Hit", "Pitch", "Size");
            PlayMakerFSM fsm = Host.Fsm(new GameObject("Owner"), new FsmStateAction[]
            {
                new HutongGames.PlayMaker.Actions.SoundEventPlay { soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Hit" },
                new SoundEventSetParameter
                {
                    soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Hit",
                    soundEventParameterId = "Size", soundEventParamaterValue = 0.5f,
                },
            }, "STOP");
            fsm.Fsm.GetState("STOP").AddActions(new SoundEventStop { soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Hit" });

            EngineLoop.RunFrame();
            Assert.True(sound.IsPlaying(new ObjectId("Hit")));
            float size;
            Host.Instance(sound).getParameterValueByIndex(1, out size);
            Assert.Equal(0.5f, size);

            fsm.SendEvent("STOP");
            EngineLoop.RunFrame();
            Assert.False(sound.IsPlaying(new ObjectId("Hit")));
        }

        [Fact]
        public void CueGoesOnlyToAPlayingEventAndTheParameterTriggerSendsItsList()
        {
            SoundComponent sound = Host.Sound("event:/Test/Door", "Door", "Open");
            SoundEventParameterTrigger trigger = Host.Build<SoundEventParameterTrigger>(t =>
            {
                t.soundComponent = sound;
                t.soundEventId = new ObjectId("Door");
                t.parameterList = new System.Collections.Generic.List<SoundEventParameter> { new SoundEventParameter { id = new ObjectId("Open"), value = 3.0f } };
            });
            Host.Fsm(new GameObject("Owner"), new FsmStateAction[]
            {
                new SoundEventTriggerCue { soundComponentGameObject = Host.Target(sound.gameObject), soundEventId = "Door" },
                new HutongGames.PlayMaker.Actions.SoundEventPlay { soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Door" },
                new SoundEventTriggerCue { soundComponentGameObject = Host.Target(sound.gameObject), soundEventId = "Door" },
                new HutongGames.PlayMaker.Actions.SoundEventTriggerParameter { soundEventParameterTriggerGameObject = Host.Target(trigger.gameObject) },
            });

            EngineLoop.RunFrame();
            Assert.Equal(1, Host.Instance(sound).CuesTriggered);
            float open;
            Host.Instance(sound).getParameterValueByIndex(0, out open);
            Assert.Equal(3.0f, open);
        }

        [Fact]
        public void AudioSystemPausesInGameSfxWithTheGameAndMutesOnFocusLoss()
        {
            GameState gameState = Host.Build<GameState>();
            Host.Build<GamePauseManager>();
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            AudioSystem audio = Host.Build<AudioSystem>();
            EngineLoop.RunFrame();
            LevelSystem.OnLoadCompleteAction loadComplete = (LevelSystem.OnLoadCompleteAction)Delegate.CreateDelegate(typeof(LevelSystem.OnLoadCompleteAction), audio, "LoadComplete");
            LevelSystem.Instance.UnsubscribeFromLoadComplete(loadComplete);
            FMOD.Studio.Bus inGame = FMODUnity.RuntimeManager.GetBus("bus:/SFX/INGAME");
            FMOD.Studio.Bus music = FMODUnity.RuntimeManager.GetBus("bus:/Music");
            bool paused, muted;
            float volume;

            audio.SetVolume(AudioSystem.Bus.MusicBus, 0.25f);
            music.getVolume(out volume);
            Assert.Equal(0.25f, volume);
            gameState.SetPauseMenuState();
            EngineLoop.RunFrame();
            inGame.getPaused(out paused);
            Assert.True(paused);
            gameState.SetGameState();
            EngineLoop.RunFrame();
            inGame.getPaused(out paused);
            Assert.False(paused);

            audio.gameObject.SendMessage("OnApplicationFocus", false);
            music.getMute(out muted);
            Assert.True(muted);
            audio.gameObject.SendMessage("OnApplicationFocus", true);
            music.getMute(out muted);
            Assert.False(muted);
            audio.SetVolume(AudioSystem.Bus.MusicBus, 1.0f);
        }
    }
}
