using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Storybook.Tests
{
    public class SpecialFormationsTests : IDisposable
    {
        private readonly ITestOutputHelper m_out;

        public SpecialFormationsTests(ITestOutputHelper output)
        {
            m_out = output;
            Host.ResetWorld();
        }

        public void Dispose()
        {
            foreach (Debug.Entry entry in Debug.Logs)
            {
                m_out.WriteLine(entry.type + ": " + entry.message);
            }
            Host.ResetWorld();
        }

        private static void Hit(Host.SpecialBrigade b, bool parried)
        {
            DamageEvent hit = b.Brigade.brigadeDamageEvent;
            hit.SetDamage(1.0f);
            hit.SetParried(parried);
            hit.SendDamageEvent();
        }

        [Fact]
        public void CometLogicStartedWithTheStandardControllerAbortsTheCometOnAnUnparriedHit()
        {
            Host.SpecialBrigade b = Host.BuildSpecialBrigade();
            Assert.Same(b.Manager.standardFormation, b.Active);

            // the standard controller's start hands the brigade's hits to the comet logic:
            // a parried hit leaves the comet alone, an unparried one aborts it
            Hit(b, true);
            Assert.False(b.Manager.cometFormation.NeedReset());
            Hit(b, false);
            Assert.True(b.Manager.cometFormation.NeedReset());
        }
    }
}
