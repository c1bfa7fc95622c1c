using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class DialogTests : IDisposable
    {
        public DialogTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        private static FsmEvent E(string name)
        {
            return FsmEvent.GetFsmEvent(name);
        }

        [Fact]
        public void DialogFsmStartsStepsAndEndsADialogThatTheItemObserverHearsOf()
        {
            List<string> notes = Host.ObserveItems();
            DialogSystem dialogs = Host.DialogSystem(Host.Dialog("Intro", "Hello", "Hero"));
            EntitySpeaker hero = Host.Speaker("Hero");
            hero.usesScreenSpaceCoordinates = false;
            hero.CameraDummy = new GameObject("HeroCameraDummy");
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Start", new StartDialogActionScript { DialogId = "Intro" }).AddTransition("FINISHED", "Step");
            fsm.Fsm.AddState("Step", new StepDialogActionScript { ContinueEvent = E("CONTINUE") }).AddTransition("CONTINUE", "Wait");
            fsm.Fsm.AddState("Wait", new WaitInteractionActionScript { EndEvent = E("END") }).AddTransition("END", "Last");
            fsm.Fsm.AddState("Last", new GetLastLineIdActionScript { LineIdStorage = new FsmInt("line") }, new GetSpeakerDummyActionScript { CameraDummyStorage = new FsmGameObject("dummy") });
            fsm.FsmVariables.AddVariable(new FsmInt("line"));
            fsm.FsmVariables.AddVariable(new FsmGameObject("dummy"));

            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Last"));
            Assert.Equal(Host.Id("Hello").Id, fsm.FsmVariables.GetFsmInt("line").Value);
            Assert.Same(hero.CameraDummy, fsm.FsmVariables.GetFsmGameObject("dummy").Value);
            Assert.True(dialogs.IsFinished(Host.Id("Intro")));
            Assert.False(hero.IsSpeaking());
            Assert.Equal(new[] { Host.Note(EChangingStatusItemType.eTutorial, Host.Id("Intro")) }, notes);
        }

        [Fact]
        public void BrigadeDialogFsmLocksAndFreesTheBrigadeAndARespawnRestoresTheDialogStateOfTheCheckpoint()
        {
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
            EngineLoop.RunFrame();
            checkpoint.gameObject.SendMessage("OnTriggerEnter2D", team.Characters[0].GetComponent<Collider2D>());

            string brigadeRef = "";
            Assert.Equal(Host.Id(brigadeRef), team.Brigade.GetReferenceId());
            GameObject spot = Host.At("Spot", team.Brigade.GetFormationManager().GetFormationReference().transform.position.x);
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Prepare", new PrepareStartDialogActionScript { BrigadeStringReference = brigadeRef, TargetGameObjectFSM = spot, brigadeSpeakingSide = CharacterSide.LEFT, MaxMovementTime = 1.0f })
                .AddTransition("FINISHED", "Ready");
            fsm.Fsm.AddState("Ready").AddTransition("GO", "Start");
            fsm.Fsm.AddState("Start", new StartDialogActionScript { DialogId = "Intro" }).AddTransition("FINISHED", "Step");
            fsm.Fsm.AddState("Step", new StepDialogActionScript { ContinueEvent = E("CONTINUE") }).AddTransition("CONTINUE", "End");
            fsm.Fsm.AddState("End", new EndDialogActionScript { BrigadeStringReference = brigadeRef }).AddTransition("FINISHED", "Done");
            fsm.Fsm.AddState("Done");

            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Ready"));
            Assert.True(team.Brigade.IsSpeaking());
            Assert.True((bool)Host.Get(BrigadeInputManager.Instance, "m_isBrigadeActionsLocked"));
            fsm.SendEvent("GO");
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Done"));
            Assert.False(team.Brigade.IsSpeaking());
            Assert.False((bool)Host.Get(BrigadeInputManager.Instance, "m_isBrigadeActionsLocked"));
            Assert.True(dialogs.IsFinished(Host.Id("Intro")));

            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            Assert.False(dialogs.IsFinished(Host.Id("Intro")));
        }
    }
}
