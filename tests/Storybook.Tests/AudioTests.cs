/*
 * Drives the game's sound hooks and checks the result on a SoundComponent's named events and
 * parameters or on FMOD buses. The hooks tested are PlayMaker actions, 2D trigger components, an
 * animator state behaviour, Spine track and event forwarding, a video adapter, the AudioSystem and
 * a breakable's damage input. Each test builds its objects through Host helpers, then advances the
 * engine with EngineLoop.RunFrame or polls with Host.RunUntil. It asserts on IsPlaying and on
 * parameter values read back by index from Host.Instance(sound). xUnit creates a new instance per
 * test and disposes it afterwards, so ResetWorld runs both before and after every test.
 */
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
            // Parameter names after the event id are read back below by index in the order given:
            // Pitch at index 0 and Size at index 1.
            SoundComponent sound = Host.Sound("event:/Test/Hit", "Hit", "Pitch", "Size");
            // The three actions in the start state run in order on the first frame: play Hit, set
            // Size to 0.5, then write 9.0 to Missing, a parameter this sound was not given.
            PlayMakerFSM fsm = Host.Fsm(new GameObject("Owner"), new FsmStateAction[]
            {
                new HutongGames.PlayMaker.Actions.SoundEventPlay { soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Hit" },
                new SoundEventSetParameter
                {
                    soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Hit",
                    soundEventParameterId = "Size", soundEventParamaterValue = 0.5f,
                },
                new SoundEventSetParameter
                {
                    soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Hit",
                    soundEventParameterId = "Missing", soundEventParamaterValue = 9.0f,
                },
            }, "STOP");
            // SoundEventStop sits in the STOP state rather than the start state, so it cannot run
            // until the STOP event moves the FSM there.
            fsm.Fsm.GetState("STOP").AddActions(new SoundEventStop { soundComponentGameObject = Host.Target(sound.gameObject), soundComponentId = "", soundEventId = "Hit" });

            EngineLoop.RunFrame();
            Assert.True(sound.IsPlaying(new ObjectId("Hit")));
            float size;
            // Size reads 0.5 and Pitch stays at 0.0, which shows the 9.0 written to the unknown
            // Missing parameter landed on neither existing parameter.
            Host.Instance(sound).getParameterValueByIndex(1, out size);
            Assert.Equal(0.5f, size);
            float pitch;
            Host.Instance(sound).getParameterValueByIndex(0, out pitch);
            Assert.Equal(0.0f, pitch);

            // One more frame after the event lets the STOP state's action run before playback is
            // checked.
            fsm.SendEvent("STOP");
            EngineLoop.RunFrame();
            Assert.False(sound.IsPlaying(new ObjectId("Hit")));
        }

        [Fact]
        public void CueGoesOnlyToAPlayingEventAndTheParameterTriggerSendsItsList()
        {
            SoundComponent sound = Host.Sound("event:/Test/Door", "Door", "Open");
            // The parameter trigger carries a one-entry list, Open = 3.0, which the last FSM
            // action applies by firing the trigger's object rather than the sound.
            SoundEventParameterTrigger trigger = Host.Build<SoundEventParameterTrigger>(t =>
            {
                t.soundComponent = sound;
                t.soundEventId = new ObjectId("Door");
                t.parameterList = new System.Collections.Generic.List<SoundEventParameter> { new SoundEventParameter { id = new ObjectId("Open"), value = 3.0f } };
            });
            // Action order is what the asserts rest on: the first cue goes out while Door is not
            // yet playing and must be ignored, play starts Door, and the second cue counts, so
            // exactly one cue is expected.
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
            // Index 0 is Open, the only parameter given to Host.Sound, and it holds the 3.0 from
            // the trigger's list.
            Host.Instance(sound).getParameterValueByIndex(0, out open);
            Assert.Equal(3.0f, open);
        }

        [Fact]
        public void SoundEventTriggerPlaysOnATaggedEnterAndStopsOnExit()
        {
            SoundComponent sound = Host.Sound("event:/Test/Splash", "Splash");
            // This trigger plays on a 2D enter and stops on a 2D exit, each only for colliders
            // tagged Player.
            SoundEventTrigger trigger = Host.Build<SoundEventTrigger>(t =>
            {
                t.soundComponent = sound;
                t.soundEventId = new ObjectId("Splash");
                t.playEvent = FMODUnity.EmitterGameEvent.TriggerEnter2D;
                t.stopEvent = FMODUnity.EmitterGameEvent.TriggerExit2D;
                t.collisionTag = "Player";
            });
            EngineLoop.RunFrame();
            Collider2D stone = new GameObject("Stone").AddComponent<BoxCollider2D>();
            Collider2D hero = new GameObject("Hero").AddComponent<BoxCollider2D>();
            hero.gameObject.tag = "Player";

            // Enter and exit callbacks are invoked directly with SendMessage, so no physics
            // contact or rigidbody is involved and only the collider's tag decides: the untagged
            // stone is ignored, the hero starts Splash, and the hero's exit stops it.
            trigger.SendMessage("OnTriggerEnter2D", stone);
            Assert.False(sound.IsPlaying(new ObjectId("Splash")));
            trigger.SendMessage("OnTriggerEnter2D", hero);
            Assert.True(sound.IsPlaying(new ObjectId("Splash")));
            trigger.SendMessage("OnTriggerExit2D", hero);
            Assert.False(sound.IsPlaying(new ObjectId("Splash")));
        }

        [Fact]
        public void AnimatorStateBehaviourPlaysOnEnterAndStopsOnExitThroughTheProxy()
        {
            SoundComponent sound = Host.Sound("event:/Test/Swing", "Swing");
            // The proxy holds the SoundComponent and the Animator is added to that same
            // GameObject; the state behaviour below is given only an event id, so this shared
            // object is its only link to the sound.
            Animator animator = Host.Build<SoundComponentAnimatorProxy>(p => p.soundComponent = sound).gameObject.AddComponent<Animator>();
            animator.AddState("Idle");
            animator.AddState("Attack");
            animator.AddTransition("Idle", "Attack", "Attack");
            // A transition with no source state, fired by Rest, is what takes the animator from
            // Attack back to Idle.
            animator.AddTransition(null, "Idle", "Rest");
            // Only Attack carries the behaviour, so entering Attack plays Swing and leaving it
            // stops Swing, while Idle does nothing.
            Storybook.SoundEventPlay behaviour = animator.AddBehaviour<Storybook.SoundEventPlay>("Attack");
            behaviour.soundEventId = new ObjectId("Swing");
            behaviour.playEvent = Storybook.SoundEventPlay.StateMachineEvent.OnStateEnter;
            behaviour.stopEvent = Storybook.SoundEventPlay.StateMachineEvent.OnStateExit;
            EngineLoop.RunFrame();

            animator.SetTrigger("Attack");
            // A transition may take more than one frame, so the test polls with RunUntil under a
            // bound instead of asserting at once.
            Assert.True(Host.RunUntil(() => sound.IsPlaying(new ObjectId("Swing")), 3));
            animator.SetTrigger("Rest");
            Assert.True(Host.RunUntil(() => !sound.IsPlaying(new ObjectId("Swing")), 3));
            // The animator ending in Idle confirms the stop came from leaving Attack.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        }

        [Fact]
        public void SpineTrackAndEventSoundsPlayThroughTheForwarderAndStopOnCompletion()
        {
            SoundComponent sound = Host.Sound("event:/Test/Breath", "Breath");
            // Breath comes from Host.Sound, while Step is defined in the FMOD runtime manager and
            // appended to the component's list by hand; LoadCallback runs after the append so the
            // component covers both entries.
            FMODUnity.RuntimeManager.DefineEvent("event:/Test/Step", false, 0);
            sound.soundEventList.Add(new SoundEventItem { id = new ObjectId("Step"), soundEvent = new SoundEvent { eventName = "event:/Test/Step", parameterList = new System.Collections.Generic.List<SoundEventParameter>() } });
            sound.LoadCallback();
            // The walk animation lasts 0.2 s and holds a single Spine event, step, at 0.04 s.
            Spine.EventTimeline timeline = new Spine.EventTimeline(1);
            timeline.SetFrame(0, new Spine.Event(0.04f, new Spine.EventData("step")));
            Spine.ExposedList<Spine.Timeline> timelines = new Spine.ExposedList<Spine.Timeline>();
            timelines.Add(timeline);
            Spine.Unity.SkeletonDataAsset asset = Host.Skeleton();
            asset.GetSkeletonData(true).Animations.Add(new Spine.Animation("walk", timelines, 0.2f));

            GameObject walker = new GameObject("Walker");
            // Components added to an inactive GameObject get no Awake or OnEnable until it is
            // activated, so every field below is in place before any of them start.
            walker.SetActive(false);
            SkeletonAnimation skeleton = walker.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = asset;
            // The track sound plays Breath when a track starts and stops it on completion; its
            // fields are set by name through Host.Set.
            SkeletonAnimationSoundEvent trackSound = walker.AddComponent<SkeletonAnimationSoundEvent>();
            Host.Set(trackSound, "soundComponent", sound);
            Host.Set(trackSound, "soundEventId", new ObjectId("Breath"));
            Host.Set(trackSound, "playEvent", SkeletonAnimationSoundEvent.SkeletonAnimationEvent.OnStart);
            Host.Set(trackSound, "stopEvent", SkeletonAnimationSoundEvent.SkeletonAnimationEvent.OnComplete);
            // The event sound reads the Surface value it is handed and maps Grass to the Step
            // event.
            SpineEventSoundComponent eventSound = walker.AddComponent<SpineEventSoundComponent>();
            eventSound.soundComponent = sound;
            eventSound.eventId = new ObjectId("Surface");
            eventSound.soundEventsList = new System.Collections.Generic.List<SpineEventSoundComponent.SpineEventSoundEvent>
            {
                new SpineEventSoundComponent.SpineEventSoundEvent { spineParameterId = new ObjectId("Grass"), soundEventId = new ObjectId("Step") },
            };
            EventParameters grass = new EventParameters();
            grass.objectIdParameterList.Add(new EventObjectIdParameter { parameterId = new ObjectId("Surface"), value = new ObjectId("Grass") });
            SpineEventForwarder forwarder = walker.AddComponent<SpineEventForwarder>();
            forwarder.eventToForwardList = new System.Collections.Generic.List<SpineEventReceivers>
            {
                new SpineEventReceivers { eventName = new ObjectId("step"), spineEvent = new SpineEvent { parameters = grass, spineEventReceiverList = new EventWithParameters() } },
            };
            // A step travels this way: the Spine event reaches SpineAudioEvents, whose pair for
            // step calls forwarder.SendEvent("step"); the forwarder's entry for step invokes its
            // receiver list with Surface = Grass; that list calls eventSound.Play, which plays
            // Step.
            forwarder.eventToForwardList[0].spineEvent.spineEventReceiverList.AddListener(eventSound.Play);
            SpineAudioEvents audioEvents = walker.AddComponent<SpineAudioEvents>();
            audioEvents.eventPairs.Add(new SpineAudioEvents.EventPair { eventName = "step", onEvent = new UnityEngine.UI.Button.ButtonClickedEvent() });
            audioEvents.eventPairs[0].onEvent.AddListener(() => forwarder.SendEvent("step"));
            walker.SetActive(true);
            EngineLoop.RunFrame();

            // The loop flag is false, so walk completes after 0.2 s, and that completion is what
            // fires the OnComplete stop of Breath.
            skeleton.state.SetAnimation(0, "walk", false);
            Assert.True(Host.RunUntil(() => sound.IsPlaying(new ObjectId("Breath")), 3));
            // Step plays only once the 0.04 s event has gone through the whole chain; Breath then
            // stops after the non-looping track completes.
            Assert.True(Host.RunUntil(() => sound.IsPlaying(new ObjectId("Step")), 10));
            Assert.True(Host.RunUntil(() => !sound.IsPlaying(new ObjectId("Breath")), 20));
        }

        [Fact]
        public void VideoPlayerSoundEventPlaysWithTheVideoAndStopsAtItsEnd()
        {
            SoundComponent sound = Host.Sound("event:/Test/Score", "Score");
            // video is captured out of the build lambda so the asserts can poll the adapter added
            // inside it.
            BrinoTec.Video.VideoPlayerAdapter video = null;
            Host.Build<VideoPlayerSoundEvent>(v =>
            {
                video = v.gameObject.AddComponent<BrinoTec.Video.VideoPlayerAdapter>();
                // A 0.1 s length makes the clip end soon after it starts, so the stop check below
                // is reached.
                video.length = 0.1;
                Host.Set(v, "videoPlayer", video);
                Host.Set(v, "soundComponent", sound);
                Host.Set(v, "soundEventId", new ObjectId("Score"));
                Host.Set(v, "playEvent", VideoPlayerSoundEvent.VideoPlayerEvent.Started);
                Host.Set(v, "stopEvent", VideoPlayerSoundEvent.VideoPlayerEvent.LoopPointReached);
            });

            // Score is expected to be playing as soon as the video reports playing, and stopped as
            // soon as it stops.
            Assert.True(Host.RunUntil(() => video.isPlaying, 3));
            Assert.True(sound.IsPlaying(new ObjectId("Score")));
            Assert.True(Host.RunUntil(() => !video.isPlaying, 20));
            Assert.False(sound.IsPlaying(new ObjectId("Score")));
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
            // CreateDelegate binds the audio instance's LoadComplete method by name, and delegates
            // with the same target and method compare equal, so the unsubscribe can match a
            // subscription made with that method; renaming LoadComplete makes this throw at run
            // time.
            LevelSystem.OnLoadCompleteAction loadComplete = (LevelSystem.OnLoadCompleteAction)Delegate.CreateDelegate(typeof(LevelSystem.OnLoadCompleteAction), audio, "LoadComplete");
            LevelSystem.Instance.UnsubscribeFromLoadComplete(loadComplete);
            FMOD.Studio.Bus inGame = FMODUnity.RuntimeManager.GetBus("bus:/SFX/INGAME");
            FMOD.Studio.Bus music = FMODUnity.RuntimeManager.GetBus("bus:/Music");
            bool paused, muted;
            float volume;

            // The volume set through AudioSystem is read straight back from the FMOD music bus.
            audio.SetVolume(AudioSystem.Bus.MusicBus, 0.25f);
            music.getVolume(out volume);
            Assert.Equal(0.25f, volume);
            // Entering the pause menu pauses the in-game SFX bus after one frame, and returning to
            // the game state unpauses it after the next.
            gameState.SetPauseMenuState();
            EngineLoop.RunFrame();
            inGame.getPaused(out paused);
            Assert.True(paused);
            gameState.SetGameState();
            EngineLoop.RunFrame();
            inGame.getPaused(out paused);
            Assert.False(paused);

            // Focus changes are sent as Unity messages: losing focus mutes the music bus and
            // regaining it unmutes it, with no frame run in between.
            audio.gameObject.SendMessage("OnApplicationFocus", false);
            music.getMute(out muted);
            Assert.True(muted);
            audio.gameObject.SendMessage("OnApplicationFocus", true);
            music.getMute(out muted);
            Assert.False(muted);
            audio.SetVolume(AudioSystem.Bus.MusicBus, 1.0f);
        }
    
        [Fact]
        public void BreakableAudioInputSoundsEachHitAtItsDamageShareAndTheBreakAtTheDeathValue()
        {
            // Damage is the only parameter, so it sits at index 0.
            SoundComponent sound = Host.Sound("event:/Test/Crack", "Crack", "Damage");
            Character crate = Host.Target("Crate", 0, Vector2.zero);
            crate.deathEvent.deathEvent = new EventWithParameters();
            Breakable breakable = crate.gameObject.AddComponent<Breakable>();
            // With resistance 4, a hit of 1 is expected to set Damage to 1 / 4 = 0.25.
            breakable.resistance = 4.0f;
            BreakableAudioInput input = Host.Build<BreakableAudioInput>(b =>
            {
                Host.Set(b, "soundComponent", sound);
                Host.Set(b, "breakableObject", breakable);
                Host.Set(b, "damageSoundEventId", new ObjectId("Crack"));
                Host.Set(b, "damageParameterId", new ObjectId("Damage"));
            });
            // Both listeners are wired by hand, so the breakable's damage and the crate's death
            // each reach the audio input.
            breakable.damageEvent.AddListener(input.OnDamageReceived);
            crate.deathEvent.deathEvent.AddListener(input.OnDeathReceived);
            EngineLoop.RunFrame();
            float damage;

            // SetDamage stores the amount and SendDamageEvent raises it; the sound must be playing
            // at once, with no frame run.
            crate.damageReceivedEvent.SetDamage(1.0f);
            crate.damageReceivedEvent.SendDamageEvent();
            Assert.True(sound.IsPlaying(new ObjectId("Crack")));
            Host.Instance(sound).getParameterValueByIndex(0, out damage);
            Assert.Equal(0.25f, damage);

            // A second hit of 3 brings the total to 4, the resistance; the expected 2.0 is not the
            // 3 / 4 = 0.75 share a plain hit would give, and the test name ties it to the break at
            // the death value.
            crate.damageReceivedEvent.SetDamage(3.0f);
            crate.damageReceivedEvent.SendDamageEvent();
            Host.Instance(sound).getParameterValueByIndex(0, out damage);
            Assert.Equal(2.0f, damage);
        }

        [Fact]
        public void SoundEventParameterTriggerSetsItsListOnlyOnItsTaggedEvent()
        {
            SoundComponent sound = Host.Sound("event:/Test/Wind", "Wind", "Gust");
            SoundEventParameterTrigger trigger = Host.Build<SoundEventParameterTrigger>(t =>
            {
                t.soundComponent = sound;
                t.soundEventId = new ObjectId("Wind");
                // This trigger acts only on a 2D exit, and only for a Player-tagged collider.
                t.triggerEvent = FMODUnity.EmitterGameEvent.TriggerExit2D;
                t.collisionTag = "Player";
                t.parameterList = new System.Collections.Generic.List<SoundEventParameter> { new SoundEventParameter { id = new ObjectId("Gust"), value = 5.0f } };
            });
            EngineLoop.RunFrame();
            Collider2D stone = new GameObject("Stone").AddComponent<BoxCollider2D>();
            Collider2D hero = new GameObject("Hero").AddComponent<BoxCollider2D>();
            hero.gameObject.tag = "Player";
            float gust;

            // The hero's enter is the wrong event and the stone's exit has the wrong tag, so Gust
            // stays 0.0; only the hero's exit applies Gust = 5.0.
            trigger.SendMessage("OnTriggerEnter2D", hero);
            trigger.SendMessage("OnTriggerExit2D", stone);
            Host.Instance(sound).getParameterValueByIndex(0, out gust);
            Assert.Equal(0.0f, gust);
            trigger.SendMessage("OnTriggerExit2D", hero);
            Host.Instance(sound).getParameterValueByIndex(0, out gust);
            Assert.Equal(5.0f, gust);
        }
}
}
