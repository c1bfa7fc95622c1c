/*
 * Checks that interacting inside a door's entering area teleports the brigade and the camera to
 * the paired door through a door-type respawn. The Door helper builds each door as a RoomDoor with
 * a child trigger area, and the test sends a trigger enter, presses interaction for one frame,
 * then listens for the start and end respawn signals.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class DoorsTests : IDisposable
    {
        public DoorsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
            // The test presses a pad button, so input is reset along with the world.
            Host.ResetInput();
        }

        /// <summary>A door as the level holds it: its entering area (a trigger box) as a child.</summary>
        private static BoxCollider2D Door(string id, string target, float x)
        {
            // The door stays inactive while its parts are added, so Unity defers the components'
            // Awake and OnEnable until the ids and the interaction icon are set.
            GameObject door = Host.At("Door" + id, x);
            door.SetActive(false);
            GameObject area = Host.At("Area", x, 0.0f, door.transform);
            BoxCollider2D box = area.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(6.0f, 6.0f);
            // The same Animator fills every platform's icon slot and the stop icon.
            Animator icon = Host.At("Icon", x, 1.0f, area.transform).AddComponent<Animator>();
            area.AddComponent<EnteringAreaBehaviour>().interactionIcon = new InteractionIcon
            {
                HUDSoundComponentId = new ObjectId(), iconInteractionKeyboard = icon, iconInteractionPS4 = icon, iconInteractionXBOX = icon, iconInteractionSWITCH = icon, iconStop = icon,
            };
            RoomDoor roomDoor = door.AddComponent<RoomDoor>();
            roomDoor.doorID = new ObjectId(id);
            roomDoor.teleportTargetID = new ObjectId(target);
            door.SetActive(true);
            return box;
        }

        [Fact]
        public void J39_InteractingInADoorAreaFadesAndMovesTheBrigadeAndCameraToTheTarget()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade();
            // The door transition fades through the effect system's respawn fader, so one is
            // placed in its private field first.
            Host.Set(EffectSystem.Instance, "m_respawnFader", Host.BuildFader("RespawnFader"));
            Host.Build<RoomCoordinator>();
            BoxCollider2D area = Door("A", "B", 0.0f);
            // Door B at x 50 targets A, and it is where door A sends the brigade.
            Door("B", "A", 50.0f);
            List<RespawnType> signals = new List<RespawnType>();
            MainRespawnSystem.Instance.SubscribeToStartRespawn(new ListenerMethod<RespawnType>(t => signals.Add(t)));
            MainRespawnSystem.Instance.SubscribeToEndRespawn(new ListenerMethod<RespawnType>(t => signals.Add(t)));
            EngineLoop.RunFrame();

            // The formation reference's collider enters door A's area; the interaction press then
            // lasts exactly one frame.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, area, b.Manager.GetFormationReference().GetComponent<Collider2D>());
            Host.Pad.SetButton(InputConsts.Action.Interaction, true);
            EngineLoop.RunFrame();
            Host.Pad.SetButton(InputConsts.Action.Interaction, false);
            // The start signal arrives in the frame of the press and the end signal later, so the
            // test waits for the second entry.
            Assert.Equal(new[] { RespawnType.DOOR }, signals);
            Assert.True(Host.RunUntil(() => signals.Count == 2));
            // Brigade and camera both end near door B's x of 50, compared to one decimal place.
            Assert.Equal(50.0f, b.Manager.GetFormationReference().transform.position.x, 1);
            Assert.Equal(50.0f, CameraSystem.CameraSystem.Instance.Camera.transform.position.x, 1);
        }
    }
}
