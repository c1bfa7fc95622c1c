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
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Start", new StartDialogActionScript { DialogId = "Intro" }).AddTransition("FINISHED", "Step");
            fsm.Fsm.AddState("Step", new StepDialogActionScript { ContinueEvent = E("CONTINUE") }).AddTransition("CONTINUE", "Wait");
            fsm.Fsm.AddState("Wait", new WaitInteractionActionScript { EndEvent = E("END") }).AddTransition("END", "Last");
            fsm.Fsm.AddState("Last", new GetLastLineIdActionScript { LineIdStorage = new FsmInt("line") });
            fsm.FsmVariables.AddVariable(new FsmInt("line"));

            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Last"));
            Assert.Equal(Host.Id("Hello").Id, fsm.FsmVariables.GetFsmInt("line").Value);
            Assert.True(dialogs.IsFinished(Host.Id("Intro")));
            Assert.False(hero.IsSpeaking());
            Assert.Equal(new[] { Host.Note(EChangingStatusItemType.eTutorial, Host.Id("Intro")) }, notes);
        }
    }
}
