/*
 * Tests the quest and NPC layer. The tests cover PlayMaker actions that complete tasks and change
 * NPC state, "new" markers fed by ItemChangeStateObserver notes, event parameters passed between
 * FSM proxies, and the NPC interaction area. They also cover rolling tasks back on respawn, the
 * NPC list entry, and reading NPC state back from a saved slot. Each test builds the systems it
 * needs through Host, often writing private fields by name with Host.Set, and runs a frame so they
 * initialise. It then drives them through FSM states, direct calls or sent trigger messages and
 * asserts on states, flags and which objects are active. The world is reset before and after each
 * test, and input after.
 */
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
            Host.ResetInput();
        }

        /// <summary>
        /// Each icon is an Animator on its own GameObject, so the test can read its visibility from
        /// activeSelf.
        /// </summary>
        private static Animator Icon(string name)
        {
            return new GameObject(name).AddComponent<Animator>();
        }

        /// <summary>
        /// Quest "Lost" has a FIND and a RETURN task for Miller, who starts WAITING. An FSM
        /// completes FIND, then sets Miller ACCOMPLISHED and happy.
        /// </summary>
        [Fact]
        public void QuestTaskAndNpcStateActionsLeadAWaitingNpcToReturnThenAccomplished()
        {
            // Collects the item-status notes raised during the test, in order, for the final
            // assertion.
            List<string> notes = Host.ObserveItems();
            QuestSystem quests = Host.QuestSystem(Host.Quest("Lost", "Miller", Task.TaskType.FIND, Task.TaskType.RETURN));
            NPCSystem npcs = Host.Build<NPCSystem>();
            Npc miller = Host.Npc("Miller", Npc.State.WAITING, "Lost");
            EngineLoop.RunFrame();
            Assert.Equal(Npc.State.WAITING, npcs.GetNPCState(Host.Id("Miller")));

            PlayMakerFSM fsm = new GameObject("Plot").AddComponent<PlayMakerFSM>();
            // After SetTaskCompleted finishes, the FINISHED event moves the FSM into Thanks, which
            // runs both NPC actions.
            fsm.Fsm.AddState("Found", new SetTaskCompleted { questId = "Lost", taskType = Task.TaskType.FIND }).AddTransition("FINISHED", "Thanks");
            fsm.Fsm.AddState("Thanks", new SetNPCState { npcGameObject = Host.Target(miller.gameObject), state = Npc.State.ACCOMPLISHED }, new SetNPCHappy { npcGameObject = Host.Target(miller.gameObject) });

            Assert.True(Host.RunUntil(() => miller.IsHappy));
            Assert.True(quests.IsTasksOfQuestCompleted(Host.Id("Lost"), Task.TaskType.FIND));
            // The quest is not complete because RETURN is still open; only FIND was marked.
            Assert.False(quests.IsQuestCompleted(Host.Id("Lost")));
            Assert.Equal(Npc.State.ACCOMPLISHED, npcs.GetNPCState(Host.Id("Miller")));
            // Exactly one note is recorded, the NPC note for Miller, so completing the task raises
            // none here.
            Assert.Equal(new[] { Host.Note(EChangingStatusItemType.eNPC, Host.Id("Miller")) }, notes);
        }

        /// <summary>
        /// A listener for NPC notes backs a menu tab whose marker shows while any item is flagged
        /// changed and hides once the item is reset.
        /// </summary>
        [Fact]
        public void NotifyItemStateChangedFlagsTheNpcListenerAndShowsTheNewMarkerUntilTheItemIsSeen()
        {
            Host.Build<SaveSystem>();
            Host.Build<LevelSystem>();
            Host.ObserveItems();
            // Host.Set writes the named private field, here making this listener's main type NPC.
            ItemsStatusChangeListener npcs = Host.Build<ItemsStatusChangeListener>(l => Host.Set(l, "m_mainType", EChangingStatusItemType.eNPC));
            ItemsStatusChangeListenerSystem listeners = Host.Build<ItemsStatusChangeListenerSystem>(s => Host.Set(s, "m_listeners", new List<ItemsStatusChangeListener> { npcs }));
            GameObject marker = new GameObject("NewMarker");
            NewLockableItemUI npcsTab = Host.Build<NewLockableItemUI>(u => Host.Set(u, "m_newMarker", marker));
            Host.Build<AnyChangedStatusListener>(a =>
            {
                Host.Set(a, "m_newLockableItem", npcsTab);
                Host.Set(a, "m_statusChangeListeners", new List<ItemsStatusChangeListener> { npcs });
            });
            EngineLoop.RunFrame();
            // Nothing is flagged yet, so the marker starts hidden.
            Assert.False(marker.activeSelf);

            PlayMakerFSM fsm = new GameObject("Rescue").AddComponent<PlayMakerFSM>();
            // The skill note for "Dash" comes first and must not flag the NPC listener. The NPC
            // note for "Miller" follows.
            fsm.Fsm.AddState("Skill", new NotifyItemStateChanged { itemType = EChangingStatusItemType.eSkill, itemId = "Dash" }).AddTransition("FINISHED", "Npc");
            fsm.Fsm.AddState("Npc", new NotifyItemStateChanged { itemType = EChangingStatusItemType.eNPC, itemId = "Miller" });

            // Reaching the Npc state only shows that the state was entered, so the flags are
            // checked next.
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "Npc"));
            Assert.True(npcs.IsChanged(Host.Id("Miller")));
            Assert.False(npcs.IsChanged(Host.Id("Dash")));
            Assert.Same(npcs, listeners.GetListenerOfType(EChangingStatusItemType.eNPC));
            Assert.True(marker.activeSelf);

            // Resetting the one flagged item leaves nothing changed, which hides the marker
            // straight away.
            npcs.ResetItemStatus(Host.Id("Miller"));
            Assert.False(marker.activeSelf);
        }

        /// <summary>
        /// This marker names its listener only by reference id, so it must find the listener
        /// through the scene reference system. The listener follows its main kind (skill) and its
        /// other kind (tutorial) but not NPC notes.
        /// </summary>
        [Fact]
        public void MarkerFindsItsListenerByReferenceInTheLoadedLevelAndFollowsItsMainAndOtherKinds()
        {
            // The scene reference system is what resolves "SkillsListener" from the id list set
            // below.
            Host.Build<SceneReferenceSystem>();
            Host.Build<SaveSystem>();
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            Host.ObserveItems();
            ItemsStatusChangeListener skills = Host.Build<ItemsStatusChangeListener>(l =>
            {
                Host.Set(l, "m_referenceId", Host.Id("SkillsListener"));
                Host.Set(l, "m_mainType", EChangingStatusItemType.eSkill);
                Host.Set(l, "m_otherTypes", EChangingStatusItemType.eTutorial);
            });
            GameObject marker = new GameObject("NewMarker");
            NewLockableItemUI skillsTab = Host.Build<NewLockableItemUI>(u => Host.Set(u, "m_newMarker", marker));
            Host.Build<AnyChangedStatusListener>(a =>
            {
                Host.Set(a, "m_newLockableItem", skillsTab);
                Host.Set(a, "m_statusChangeListenersIDs", new List<ObjectId> { Host.Id("SkillsListener") });
            });
            EngineLoop.RunFrame();
            Assert.False(marker.activeSelf);

            // A tutorial note counts for this listener because tutorial is one of its other types.
            ItemChangeStateObserver.Instance.NotifyItemStateChanged(EChangingStatusItemType.eTutorial, Host.Id("Intro"));
            Assert.True(skills.IsChanged(Host.Id("Intro")));
            Assert.True(marker.activeSelf);
            // Reset clears every flag on the listener, so the marker hides again.
            skills.Reset();
            Assert.False(marker.activeSelf);
            // An NPC note matches neither of the listener's types, so the marker stays hidden.
            ItemChangeStateObserver.Instance.NotifyItemStateChanged(EChangingStatusItemType.eNPC, Host.Id("Miller"));
            Assert.False(marker.activeSelf);
        }

        /// <summary>
        /// A SendEventWithParameters action on entry fills the sender proxy's parameters from id
        /// and value arrays. The proxy's event then reaches a receiver proxy that writes the values
        /// into the receiving FSM's variables and fires EventWithParametersReceived.
        /// </summary>
        [Fact]
        public void SendEventWithParametersHandsItsValuesThroughTheProxiesToTheReceivingFsm()
        {
            SendEventWithParametersProxy sender = Host.Build<SendEventWithParametersProxy>(p =>
            {
                // The sender declares one float parameter "reward" and one object-id parameter
                // "giver", matching the id arrays given to the action.
                p.parameters.floatParameterList.Add(new EventFloatParameter { parameterId = Host.Id("reward") });
                p.parameters.objectIdParameterList.Add(new EventObjectIdParameter { parameterId = Host.Id("giver") });
            });
            PlayMakerFSM receiver = new GameObject("Receiver").AddComponent<PlayMakerFSM>();
            receiver.Fsm.AddState("Idle").AddTransition("EventWithParametersReceived", "Got");
            receiver.Fsm.AddState("Got");
            // The receiver stores "giver" in an FsmInt, so the object id arrives as its integer
            // Id, which the last assertion compares.
            receiver.FsmVariables.AddVariable(new FsmFloat("reward"));
            receiver.FsmVariables.AddVariable(new FsmInt("giver"));
            sender.eventToSend.AddListener(receiver.gameObject.AddComponent<ReceiveEventWithParametersProxy>().Receive);

            // Only sendOnEnter is set, so the event is sent once when the action's state is
            // entered. The arrays pair ids with values by index: "reward" gets 3.5 and "giver"
            // gets "Miller".
            PlayMakerFSM fsm = Host.Fsm(new SendEventWithParameters
            {
                senderProxy = Host.Target(sender.gameObject), sendOnEnter = true, sendOnUpdate = false, sendOnExit = false,
                boolArrayId = Strings(), boolArray = new FsmArray("b") { ElementType = VariableType.Bool, Values = new object[0] },
                floatArrayId = Strings("reward"), floatArray = new FsmArray("f") { ElementType = VariableType.Float, Values = new object[] { 3.5f } },
                stringArrayId = Strings(), stringArray = Strings(),
                objectIdArrayId = Strings("giver"), objectIdArray = Strings("Miller"),
            }, "FINISHED");

            Assert.True(Host.RunUntil(() => receiver.ActiveStateName == "Got"));
            // The acting FSM also moves on, ending in the state named "FINISHED".
            Assert.Equal("FINISHED", fsm.ActiveStateName);
            Assert.Equal(3.5f, receiver.FsmVariables.GetFsmFloat("reward").Value);
            Assert.Equal(Host.Id("Miller").Id, receiver.FsmVariables.GetFsmInt("giver").Value);
        }

        /// <summary>
        /// Builds a string-typed FsmArray. With no arguments it gives an empty array, used above
        /// for kinds of parameter the test does not send.
        /// </summary>
        private static FsmArray Strings(params string[] values)
        {
            return new FsmArray("s") { ElementType = VariableType.String, Values = values };
        }

        /// <summary>
        /// Miller starts in QUEST, which shows the quest icon. While the brigade is inside his
        /// area, one platform interaction icon replaces it, and Interaction sends NpcInteraction to
        /// his talk FSM. Leaving restores the quest icon.
        /// </summary>
        [Fact]
        public void BrigadeInNpcAreaShowsTheInteractionIconAndItsInteractionTellsTheNpcFsm()
        {
            Host.BuildInputBoot();
            Host.Build<LevelSystem>();
            BrigadeInputManager input = Host.Build<BrigadeInputManager>(b =>
            {
                b.testudoTimedInteraction = new AxisButtonTimedInteraction();
                b.cometTimedInteraction = new AxisButtonTimedInteraction();
            });
            ObjectId noSound = Host.Id("");
            // The HUD sound id is marked invalid, so the icon has no sound component to play.
            noSound.SetInvalid();
            NPCHintIcon icon = new NPCHintIcon
            {
                iconReady = Icon("Ready"), iconQuest = Icon("Quest"), iconWaiting = Icon("Waiting"), iconAccomplished = Icon("Done"),
                iconInteractionKeyboard = Icon("Keyboard"), iconInteractionPS4 = Icon("PS4"), iconInteractionXBOX = Icon("XBOX"), iconInteractionSWITCH = Icon("Switch"),
                HUDSoundComponentId = noSound,
            };
            // The four platform icons are gathered so the test can count how many are shown.
            Animator[] interactionIcons = { icon.iconInteractionKeyboard, icon.iconInteractionPS4, icon.iconInteractionXBOX, icon.iconInteractionSWITCH };
            NPCAreaBehaviour area = Host.Build<NPCAreaBehaviour>(a => { a.gameObject.AddComponent<BoxCollider2D>().isTrigger = true; a.hintIcon = icon; }, "MillerArea");
            PlayMakerFSM talk = new GameObject("MillerTalk").AddComponent<PlayMakerFSM>();
            talk.Fsm.AddState("Idle").AddTransition("NpcInteraction", "Talk");
            talk.Fsm.AddState("Talk");
            GameObject millerGO = new GameObject("Miller");
            // Miller's GameObject stays inactive until Character, Npc and all Npc fields are set,
            // so his components are activated only once they are configured.
            millerGO.SetActive(false);
            millerGO.AddComponent<Character>().characterId = Host.Id("Miller");
            Npc miller = millerGO.AddComponent<Npc>();
            miller.initialState = Npc.State.QUEST;
            miller.areaBehaviour = area;
            miller.targetFSM = talk;
            millerGO.SetActive(true);
            EngineLoop.RunFrame();
            // The QUEST initial state shows the quest hint and hides the ready hint.
            Assert.True(icon.iconQuest.gameObject.activeSelf);
            Assert.False(icon.iconReady.gameObject.activeSelf);

            Collider2D brigade = new GameObject("Brigade").AddComponent<BoxCollider2D>();
            // SendMessage calls the area's OnTriggerEnter2D handler directly with the brigade
            // collider instead of running physics.
            area.gameObject.SendMessage("OnTriggerEnter2D", brigade);
            Assert.True(input.InteractionAreaActive);
            // Exactly one platform interaction icon is shown while inside the area, and the quest
            // hint is hidden.
            Assert.Single(interactionIcons, a => a.gameObject.activeSelf);
            Assert.False(icon.iconQuest.gameObject.activeSelf);

            input.Interaction = true;
            // Setting Interaction on the input manager leads the talk FSM from Idle into Talk.
            Assert.True(Host.RunUntil(() => talk.ActiveStateName == "Talk", 3));

            area.gameObject.SendMessage("OnTriggerExit2D", brigade);
            Assert.False(input.InteractionAreaActive);
            Assert.True(icon.iconQuest.gameObject.activeSelf);
            Assert.DoesNotContain(interactionIcons, a => a.gameObject.activeSelf);
        }
            /// <summary>
            /// FIND is completed before checkpoint CP1 and RETURN after it. Each respawn must
            /// restore the CP1 state, keeping FIND done and RETURN open.
            /// </summary>
            [Fact]
        public void RespawnRollsQuestTasksBackToTheLastCheckpoint()
        {
            Host.Build<MainRespawnSystem>();
            Host.BuildCamera();
            QuestSystem quests = Host.Build<QuestSystem>(q =>
            {
                // The quest list holds a single quest "Lost" for Miller with FIND and RETURN
                // tasks.
                q.gameEventObserver = Host.Observer(true, false);
                q.questList = new List<Quest> { Host.Quest("Lost", "Miller", Task.TaskType.FIND, Task.TaskType.RETURN) };
            });
            EngineLoop.RunFrame();
            quests.SetTaskCompleted(Host.Id("Lost"), Task.TaskType.FIND);
            Host.ActivateCheckpoint("CP1");
            quests.SetTaskCompleted(Host.Id("Lost"), Task.TaskType.RETURN);
            // Both tasks are done at this point, so the quest counts as completed before the first
            // respawn.
            Assert.True(quests.IsQuestCompleted(Host.Id("Lost")));

            Host.RespawnAtCheckpoint();
            Assert.True(quests.IsTasksOfQuestCompleted(Host.Id("Lost"), Task.TaskType.FIND));
            Assert.False(quests.IsTasksOfQuestCompleted(Host.Id("Lost"), Task.TaskType.RETURN));
            // RETURN is completed again after the respawn, and the second respawn still clears it,
            // so respawning goes back to CP1's state each time.
            quests.SetTaskCompleted(Host.Id("Lost"), Task.TaskType.RETURN);
            Host.RespawnAtCheckpoint();
            Assert.False(quests.IsTasksOfQuestCompleted(Host.Id("Lost"), Task.TaskType.RETURN));
        }
            /// <summary>
            /// Miller's list entry is unlocked by dialog "Meet". Until that dialog is finished the
            /// entry shows the locked text "???" with no quest icon. Afterwards it shows his name,
            /// and once he is ACCOMPLISHED it shows the quest-return image.
            /// </summary>
            [Fact]
        public void NpcListItemShowsAHiddenNpcAsLockedUntilItsUnlockingDialogIsFinishedThenItsQuestIcon()
        {
            Host.Build<SaveSystem>();
            Host.Build<LevelSystem>();
            Host.ObserveItems();
            // English texts for the locked placeholder and Miller's name, looked up through the
            // ids set on the menu databases.
            Host.Texts(SystemLanguage.English, "npc.locked", "???", "npc.miller", "Miller");
            Host.Build<TextPlatformIconsSytem>();
            ItemsStatusChangeListener npcs = Host.Build<ItemsStatusChangeListener>(l => Host.Set(l, "m_mainType", EChangingStatusItemType.eNPC));
            Host.Build<ItemsStatusChangeListenerSystem>(s => Host.Set(s, "m_listeners", new List<ItemsStatusChangeListener> { npcs }));
            Dialog meet = Host.Dialog("Meet", "Hello", "Miller");
            Host.DialogSystem(meet);
            Host.Build<NPCSystem>();
            Npc miller = Host.Npc("Miller", Npc.State.READY);
            // A small sprite that the final assertion compares by reference with the quest icon's
            // sprite.
            Sprite done = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            CommonLockedItemsInfoUI_DB locked = ScriptableObject.CreateInstance<CommonLockedItemsInfoUI_DB>();
            Host.Set(locked, "m_lockedNPCText", Host.Id("npc.locked"));
            NPCCommonInfoUI_DB icons = ScriptableObject.CreateInstance<NPCCommonInfoUI_DB>();
            Host.Set(icons, "m_questReturnImg", done);
            Host.Build<MenuDB>(m =>
            {
                Host.Set(m, "m_commonLockedItemsUIDB", locked);
                Host.Set(m, "m_npcCommonInfoUIDB", icons);
            });
            NPCharacterUI_DB data = ScriptableObject.CreateInstance<NPCharacterUI_DB>();
            Host.Set(data, "m_npcId", Host.Id("Miller"));
            Host.Set(data, "m_unlockedById", Host.Id("Meet"));
            Host.Set(data, "m_name", Host.Id("npc.miller"));
            UnityEngine.UI.Image questIcon = new GameObject("QuestIcon").AddComponent<UnityEngine.UI.Image>();
            // The text component is created inside the build callback and captured here so its
            // displayed text can be read.
            TMPro.TextMeshProUGUI text = null;
            NPCListItem item = Host.Build<NPCListItem>(i =>
            {
                text = i.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
                Host.Set(i, "m_text", i.gameObject.AddComponent<TextMeshLocalizer>());
                Host.Set(i, "m_questIcon", questIcon);
            });
            EngineLoop.RunFrame();

            // Before the dialog is finished, the entry shows the locked placeholder and keeps the
            // quest icon hidden.
            item.UpdateFromItem(data);
            Assert.Equal("???", text.text);
            Assert.False(questIcon.gameObject.activeSelf);

            // Finishes the dialog by editing its saved state and restoring it, rather than playing
            // it through.
            meet.SaveState.dialogState = DialogState.Finished;
            meet.RestoreSaveState();
            item.UpdateFromItem(data);
            Assert.Equal("Miller", text.text);

            // Setting Miller to ACCOMPLISHED makes the entry show the quest icon with the
            // quest-return image.
            miller.SetState(Npc.State.ACCOMPLISHED);
            item.UpdateFromItem(data);
            Assert.True(questIcon.gameObject.activeSelf);
            Assert.Same(done, questIcon.sprite);
        }
            /// <summary>
            /// Saves slot 0 after Miller becomes ACCOMPLISHED, then resets the world and loads the
            /// slot into a level without Miller. The NPC system must still report his state, and
            /// the listener must still flag him.
            /// </summary>
            [Fact]
        public void NpcStateAndItsNewMarkerAreReadBackFromTheSavedSlotWhenTheNpcIsNotInTheScene()
        {
            // Fixed uids are reused after the reset so the rebuilt savable objects match the
            // sections written before it.
            SavableUID infoUid = Host.NewUid(), optionsUid = Host.NewUid(), npcsUid = Host.NewUid(), millerUid = Host.NewUid(), listenerUid = Host.NewUid();
            Host.WithSaveFolder(() =>
            {
                SaveSystem saveSystem = Host.BootSaveSystem(infoUid, optionsUid, out _);
                ItemsStatusChangeListener listener = NpcLevel(npcsUid, listenerUid);
                Npc miller = Host.Npc("Miller", Npc.State.QUEST);
                miller.savableObject = Host.Savable(millerUid, "MillerSavable");
                EngineLoop.RunFrame();
                // Changing Miller's state raises an NPC note, which flags him on the NPC listener
                // before the save.
                miller.SetState(Npc.State.ACCOMPLISHED);
                Assert.True(listener.IsChanged(Host.Id("Miller")));
                Assert.True(Host.SaveSlot0(saveSystem));

                // The reset removes Miller and every system, so anything read after the load can
                // only come from the slot.
                Host.ResetWorld();
                saveSystem = Host.BootSaveSystem(infoUid, optionsUid, out _);
                saveSystem.LoadSlot(Host.Slot0, new SaveGameMessage(), SaveSystem.OperationMode.BLOCKING);
                // RunUntilSaved keeps stepping until the save system is idle, so the load has
                // finished before the level is rebuilt.
                Assert.True(Host.RunUntilSaved(() => !saveSystem.IsSystemBusy()));
                listener = NpcLevel(npcsUid, listenerUid);
                EngineLoop.RunFrame();
                Assert.Equal(Npc.State.ACCOMPLISHED, NPCSystem.Instance.GetNPCState(Host.Id("Miller")));
                Assert.True(listener.IsChanged(Host.Id("Miller")));
            });
        }

        /// <summary>The level's NPC system and NPC "new"-marker listener, each saving in the checkpoint section.</summary>
        private static ItemsStatusChangeListener NpcLevel(SavableUID npcsUid, SavableUID listenerUid)
        {
            // Runs on both sides of the reload, so the observer is set up again after each world
            // reset.
            Host.ObserveItems();
            // NPCSystem's savableObject field is written by name, giving it the fixed uid passed
            // in.
            Host.Build<NPCSystem>(n => Host.Set(n, "savableObject", Host.Savable(npcsUid, "NpcsSavable")));
            return Host.Build<ItemsStatusChangeListener>(l =>
            {
                Host.Set(l, "m_mainType", EChangingStatusItemType.eNPC);
                l.savableObject = Host.Savable(listenerUid, "ListenerSavable");
            });
        }
    }
}
