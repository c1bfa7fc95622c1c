using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Storybook.Tests
{
    public class SpecialFormations2Tests : IDisposable
    {
        private readonly ITestOutputHelper m_out;

        public SpecialFormations2Tests(ITestOutputHelper output)
        {
            m_out = output;
            Host.ResetWorld();
            Host.ResetInput();
        }

        public void Dispose()
        {
            foreach (Debug.Entry entry in Debug.Logs)
            {
                m_out.WriteLine(entry.type + ": " + entry.message);
            }
            Host.ResetInput();
            Host.ResetWorld();
        }

        private static void Tap(int action)
        {
            Host.Pad.SetButton(action, true);
            EngineLoop.RunFrame();
            Host.Pad.SetButton(action, false);
        }

        [Fact]
        public void JumpThenDoubleJumpThenAFreshJumpPressInTheAirGlides()
        {
            Host.BuildInputBoot();
            Host.SpecialBrigade b = Host.BuildSpecialBrigade(m =>
            {
                m.standardFormation.standardController.jumpLogic.jumpSpeed = 8.0f;
                m.standardFormation.standardController.jumpLogic.doubleJumpAvailable = 1;
                foreach (Character chara in m.brigade.allCharacterList)
                {
                    chara.terrainLayer = 1 << Host.GroundLayer;
                    chara.groundCheckerRadius = 0.45f;
                }
            });
            Vector3 at = b.Manager.standardFormation.GetFormationPosition();
            Host.BuildGround(new Vector2(at.x, at.y - 3.0f), new Vector2(60.0f, 1.0f));
            Assert.True(Host.RunUntil(() => b.Manager.standardFormation.IsFormationOnGround(), 100));

            // a jump from the ground, a double jump in the air: not yet a glide
            Host.Pad.SetButton(InputConsts.Action.Jump, true);
            Assert.True(Host.RunUntil(() => !b.Manager.standardFormation.IsFormationOnGround(), 10));
            Host.Pad.SetButton(InputConsts.Action.Jump, false);
            Host.RunUntil(() => false, 3);
            Tap(InputConsts.Action.Jump);
            EngineLoop.RunFrame();
            Assert.True(b.Manager.standardFormation.GetCharacterInSlot(1).RigidBody.velocity.y > 7.5f);
            Host.RunUntil(() => false, 2);
            Assert.Same(b.Manager.standardFormation, b.Active);

            // a fresh press while still airborne: the glide logic requests, the manager accepts
            Host.Pad.SetButton(InputConsts.Action.Jump, true);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.glideFormation, 3));

            // held, the fall is kept near the glide speed instead of gathering pace; released, it ends
            Host.RunUntil(() => false, 60);
            Assert.Same(b.Manager.glideFormation, b.Active);
            Assert.InRange(b.Manager.glideFormation.GetCharacterInSlot(0).RigidBody.velocity.y, -2.5f, -1.0f);
            Host.Pad.SetButton(InputConsts.Action.Jump, false);
            Assert.True(Host.RunUntil(() => b.Active == b.Manager.standardFormation, 5));
        }
    }
}
