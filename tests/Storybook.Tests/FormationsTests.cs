using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Action = Storybook.InputConsts.Action;

namespace Storybook.Tests
{
    public class FormationsTests : IDisposable
    {
        public FormationsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.EndFormationWorld();
            Host.ResetWorld();
        }

        private static void Tap(int action, int frames = 1)
        {
            Host.Press(action);
            EngineLoop.RunFrame();
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.RunFrame();
            }
            Host.Press(action, 0.0f);
        }

        [Fact]
        public void ActivationRequestBecomesTheNewFormationThroughTheInterpolator()
        {
            Brigade brigade = Host.BuildBrigade();
            FormationManager manager = brigade.GetFormationManager();
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.Same(manager.standardFormation, manager.GetActiveFormation());

            Tap(Action.LineActivation);
            Assert.Same(manager.lineFormation, manager.GetActiveFormation());
            Assert.True(manager.lineFormation.IsInTransition());
            Assert.True(Host.RunUntil(manager.IsFormationReady));
            Assert.False(manager.lineFormation.IsInTransition());
            float[] xs = brigade.CharacterList.Select(c => c.transform.position.x).OrderBy(x => x).ToArray();
            float[] ys = brigade.CharacterList.Select(c => c.transform.position.y).ToArray();
            Assert.Equal(2.0f, xs[2] - xs[0], 1);
            Assert.True(ys.Max() - ys.Min() < 0.1f);
        }
    }
}
