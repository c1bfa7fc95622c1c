/*
 * Drives the dialog system through PlayMaker state machines built in code and checks what each
 * dialog action leaves behind: finished flags, speaker state, FSM variables, balloon text and
 * visibility, item-observer notes and log messages. Each test builds its world through Host and
 * wires a chain of FSM states whose FINISHED or custom events lead from one dialog action to the
 * next. It then pumps frames with Host.RunUntil until the FSM reaches a named state before
 * asserting. The constructor and Dispose reset the world around every test.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one and the
        /// reset in Dispose runs after it.
        /// </summary>
        public DialogTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>
        /// Looks the PlayMaker event up by name; the same name is used in AddTransition, so an
        /// action that raises this event moves the FSM along that transition.
        /// </summary>
        private static FsmEvent E(string name)
        {
            return FsmEvent.GetFsmEvent(name);
        }

        [Fact]
        public void DialogFsmStartsStepsAndEndsADialogThatTheItemObserverHearsOf()
        {
            // Item notes are captured from the start so the tutorial note sent when the dialog
            // runs is recorded; the final assertion expects exactly one.
            List<string> notes = Host.ObserveItems();
            DialogSystem dialogs = Host.DialogSystem(Host.Dialog("Intro", "Hello", "Hero"));
            EntitySpeaker hero = Host.Speaker("Hero");
            // The Last state must hand back this exact camera dummy object, which the Assert.Same
            // at the end checks.
            hero.usesScreenSpaceCoordinates = false;
            hero.CameraDummy = new GameObject("HeroCameraDummy");
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            // The states run in order: Start begins Intro, Step advances and raises CONTINUE, Wait
            // raises END once the dialog is over, and Last reads the last line id and the
            // speaker's camera dummy into FSM variables.
            fsm.Fsm.AddState("Start", new StartDialogActionScript { DialogId = "Intro" }).AddTransition("FINISHED", "Step");
            fsm.Fsm.AddState("Step", new StepDialogActionScript { ContinueEvent = E("CONTINUE") }).AddTransition("CONTINUE", "Wait");
            fsm.Fsm.AddState("Wait", new WaitInteractionActionScript { EndEvent = E("END") }).AddTransition("END", "Last");
            fsm.Fsm.AddState("Last", new GetLastLineIdActionScript { LineIdStorage = new FsmInt("line") }, new GetSpeakerDummyActionScript { CameraDummyStorage = new FsmGameObject("dummy") });
            // The variables are registered under the same names the actions were given, and the
            // assertions read them back by name from FsmVariables.
            fsm.FsmVariables.AddVariable(new FsmInt("line"));
            fsm.FsmVariables.AddVariable(new FsmGameObject("dummy"));

            // RunUntil pumps frames until the predicate holds; its result feeds Assert.True, so a
            // false result fails the test.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Last"));
            // Intro has only the line Hello, so the last line id is that line's id.
            Assert.Equal(Host.Id("Hello").Id, fsm.FsmVariables.GetFsmInt("line").Value);
            Assert.Same(hero.CameraDummy, fsm.FsmVariables.GetFsmGameObject("dummy").Value);
            Assert.True(dialogs.IsFinished(Host.Id("Intro")));
            // Ending the dialog stops the speaker, so the hero is no longer speaking.
            Assert.False(hero.IsSpeaking());
            Assert.Equal(new[] { Host.Note(EChangingStatusItemType.eTutorial, Host.Id("Intro")) }, notes);
        }

        [Fact]
        public void BrigadeDialogFsmLocksAndFreesTheBrigadeAndARespawnRestoresTheDialogStateOfTheCheckpoint()
        {
            // The brigade, game time manager and camera room component are built before the dialog
            // system, which subscribes to checkpoint activation and respawn so dialog progress can
            // be saved and restored.
            Host.SpecialBrigade team = Host.BuildSpecialBrigade();
            Host.Build<GameTimeManager>();
            CameraSystem.CameraSystem.Instance.Camera.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms>();
            DialogSystem dialogs = Host.Build<DialogSystem>(d =>
            {
                d.gameEventObserver = new GameEventObserver { subscribeToCheckPointActivation = true, subscribeToCheckPointRespawn = true };
                d.Baloons = new List<Balloon>();
                d.Dialogs = new List<Dialog> { Host.Dialog("Intro", "Hello", "Hero") };
            });
            Host.Speaker("Hero");
            RespawnPoint checkpoint = Host.Build<RespawnPoint>(null, "Checkpoint1");
            // One frame is run so the new components have had an update before the trigger message
            // arrives.
            EngineLoop.RunFrame();
            // The checkpoint is entered before the dialog plays, so it holds Intro as unfinished;
            // the respawn at the end restores that.
            checkpoint.gameObject.SendMessage("OnTriggerEnter2D", team.Characters[0].GetComponent<Collider2D>());

            string brigadeRef = "";
            // The prepare and end actions find the brigade through this reference string, so this
            // checks that it resolves to the built brigade's id.
            Assert.Equal(Host.Id(brigadeRef), team.Brigade.GetReferenceId());
            // The target spot sits at the formation reference's current x, so the brigade starts
            // at its goal.
            GameObject spot = Host.At("Spot", team.Brigade.GetFormationManager().GetFormationReference().transform.position.x);
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Prepare", new PrepareStartDialogActionScript { BrigadeStringReference = brigadeRef, TargetGameObjectFSM = spot, brigadeSpeakingSide = CharacterSide.LEFT, MaxMovementTime = 1.0f })
                .AddTransition("FINISHED", "Ready");
            // Ready has no actions and waits for GO, which gives the test a still point to check
            // the lock between preparation and the dialog.
            fsm.Fsm.AddState("Ready").AddTransition("GO", "Start");
            fsm.Fsm.AddState("Start", new StartDialogActionScript { DialogId = "Intro" }).AddTransition("FINISHED", "Step");
            fsm.Fsm.AddState("Step", new StepDialogActionScript { ContinueEvent = E("CONTINUE") }).AddTransition("CONTINUE", "End");
            fsm.Fsm.AddState("End", new EndDialogActionScript { BrigadeStringReference = brigadeRef }).AddTransition("FINISHED", "Done");
            fsm.Fsm.AddState("Done");

            // After preparation the brigade counts as speaking and the input manager's private
            // lock flag is set.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Ready"));
            Assert.True(team.Brigade.IsSpeaking());
            Assert.True((bool)Host.Get(BrigadeInputManager.Instance, "m_isBrigadeActionsLocked"));
            fsm.SendEvent("GO");
            // EndDialog with the same brigade reference clears both the speaking state and the
            // lock.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Done"));
            Assert.False(team.Brigade.IsSpeaking());
            Assert.False((bool)Host.Get(BrigadeInputManager.Instance, "m_isBrigadeActionsLocked"));
            Assert.True(dialogs.IsFinished(Host.Id("Intro")));

            // A death respawn reloads the checkpoint, which was taken while Intro had not run, so
            // Intro is unfinished again.
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            Assert.False(dialogs.IsFinished(Host.Id("Intro")));
        }

        [Fact]
        public void BalloonsShowEachLineAndHideItOnInteractionUntilTheDialogEnds()
        {
            // English texts are paired with each line id plus ".text", and the balloons must show
            // these strings rather than the raw ids.
            Host.Texts(SystemLanguage.English, "Hello.text", "Hello there", "Hi.text", "Hi");
            Host.Build<LevelSystem>();
            // Both timed interactions are given instances before the manager is used; the test
            // then drives Interaction directly as a flag.
            BrigadeInputManager input = Host.Build<BrigadeInputManager>(b =>
            {
                b.testudoTimedInteraction = new AxisButtonTimedInteraction();
                b.cometTimedInteraction = new AxisButtonTimedInteraction();
            });
            Balloon heroBalloon = Host.Balloon("HeroBalloon", 0.06f);
            Balloon millerBalloon = Host.Balloon("MillerBalloon", 0.06f);
            // Two lines by two speakers, each speaker tied to its own balloon by id, so each line
            // must appear in the matching balloon.
            DialogSystem dialogs = Host.DialogSystem(Host.Dialog("Meet", "Hello", "Hero", "Hi", "Miller"));
            dialogs.Baloons.AddRange(new[] { heroBalloon, millerBalloon });
            Host.Speaker("Hero").BaloonId = Host.Id("HeroBalloon");
            Host.Speaker("Miller").BaloonId = Host.Id("MillerBalloon");
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Start", new StartDialogActionScript { DialogId = "Meet" }).AddTransition("FINISHED", "Wait");
            // Wait finishes to Step while lines remain and raises END once the dialog is done,
            // which forms the loop Wait, Step, Wait until End.
            fsm.Fsm.AddState("Wait", new WaitInteractionActionScript { EndEvent = E("END") }).AddTransition("FINISHED", "Step").AddTransition("END", "End");
            fsm.Fsm.AddState("Step", new StepDialogActionScript { ContinueEvent = E("CONTINUE") }).AddTransition("CONTINUE", "Wait");
            fsm.Fsm.AddState("End");

            // CanSkip marks the balloon as fully shown; the text and the full scale of one are
            // checked only after that.
            Assert.True(Host.RunUntil(() => heroBalloon.CanSkip(), 20));
            Assert.Equal("Hello there", heroBalloon.baloonEffect.Text.text);
            Assert.Equal(Vector3.one, heroBalloon.transform.localScale);
            // Holding interaction hides the hero balloon; releasing it before the second line lets
            // the later five-frame check prove that Wait does not move on without input.
            input.Interaction = true;
            Assert.True(Host.RunUntil(() => !heroBalloon.gameObject.activeSelf, 20));
            input.Interaction = false;
            Assert.True(Host.RunUntil(() => millerBalloon.CanSkip(), 20));
            Assert.Equal("Hi", millerBalloon.baloonEffect.Text.text);
            EngineLoop.RunFrames(5);
            Assert.Equal("Wait", fsm.ActiveStateName);

            // Interaction on the last line ends the dialog: Wait raises END, the Miller balloon
            // hides and Meet is finished.
            input.Interaction = true;
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "End", 20));
            Assert.False(millerBalloon.gameObject.activeSelf);
            Assert.True(dialogs.IsFinished(Host.Id("Meet")));
        }

        [Fact]
        public void UnknownDialogStartsNothingAndTheWaitEndsAtOnceAndAnUnknownSpeakerFallsBackToARegisteredOne()
        {
            DialogSystem dialogs = Host.DialogSystem(Host.Dialog("Intro", "Hello", "Stranger"));
            EntitySpeaker hero = Host.Speaker("Hero");
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            // The first two states pass an empty id and one absent from the dialog list; each logs
            // its own message and still finishes, and Wait then ends at once because no dialog
            // runs.
            fsm.Fsm.AddState("Empty", new StartDialogActionScript { DialogId = "" }).AddTransition("FINISHED", "Unknown");
            fsm.Fsm.AddState("Unknown", new StartDialogActionScript { DialogId = "Missing" }).AddTransition("FINISHED", "Wait");
            fsm.Fsm.AddState("Wait", new WaitInteractionActionScript { EndEvent = E("END") }).AddTransition("END", "Ended");
            fsm.Fsm.AddState("Ended");

            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Ended", 5));
            Assert.Contains(Debug.Logs, l => l.message == "No Dialog to play!");
            Assert.Contains(Debug.Logs, l => l.message == "DialogMap does not contain requested Dialog");
            // Neither failed start marks anything finished.
            Assert.False(dialogs.IsFinished(Host.Id("Intro")));
            Assert.False(dialogs.IsFinished(Host.Id("Missing")));

            // Intro's only line belongs to Stranger, who has no speaker, so the registered hero
            // becomes the current speaker and starts speaking.
            dialogs.StartDialog(Host.Id("Intro"));
            Assert.True(hero.IsSpeaking());
            Assert.Same(hero, dialogs.GetCurrentSpeaker());
        }
    }
}
