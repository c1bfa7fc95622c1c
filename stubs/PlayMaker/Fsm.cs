// Stand-in for PlayMaker's Fsm (PlayMaker is absent): a state machine held by a PlayMakerFSM.
using System;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class Fsm
    {
        public bool RestartOnEnable = true;
    }
}
