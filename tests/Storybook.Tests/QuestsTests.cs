using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class QuestsTests : IDisposable
    {
        public QuestsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void QuestTaskAndNpcStateActionsLeadAWaitingNpcToReturnThenAccomplished()
        {
            List<string> notes = Host.ObserveItems();
            QuestSystem quests = Host.QuestSystem(Host.Quest("Lost", "Miller", Task.TaskType.FIND, Task.TaskType.RETURN));
            NPCSystem npcs = Host.Build<NPCSystem>();
            Npc miller = Host.Npc("Miller", Npc.State.WAITING, "Lost");
            EngineLoop.RunFrame();
            Assert.Equal(Npc.State.WAITING, npcs.GetNPCState(Host.Id("Miller")));

            PlayMakerFSM fsm = new GameObject("Plot").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Found", new SetTaskCompleted { questId = "Lost", taskType = Task.TaskType.FIND }).AddTransition("FINISHED", "Thanks");
            fsm.Fsm.AddState("Thanks", new SetNPCState { npcGameObject = Host.Target(miller.gameObject), state = Npc.State.ACCOMPLISHED }, new SetNPCHappy { npcGameObject = Host.Target(miller.gameObject) });

            Assert.True(Host.RunUntil(() => miller.IsHappy));
            Assert.True(quests.IsTasksOfQuestCompleted(Host.Id("Lost"), Task.TaskType.FIND));
            Assert.False(quests.IsQuestCompleted(Host.Id("Lost")));
            Assert.Equal(Npc.State.ACCOMPLISHED, npcs.GetNPCState(Host.Id("Miller")));
            Assert.Equal(new[] { Host.Note(EChangingStatusItemType.eNPC, Host.Id("Miller")) }, notes);
        }
    }
}
