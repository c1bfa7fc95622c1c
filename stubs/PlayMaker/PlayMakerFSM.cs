// Stand-in for PlayMaker's PlayMakerFSM component (PlayMaker is absent): the FSM list and enabling.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    private static readonly List<PlayMakerFSM> s_fsmList = new List<PlayMakerFSM>();

    [SerializeField]
    private Fsm fsm = new Fsm();

    /// <summary>The FSMs that are enabled now.</summary>
    public static List<PlayMakerFSM> FsmList
    {
        get { return s_fsmList; }
    }

    public Fsm Fsm
    {
        get { return fsm; }
    }

    private void OnEnable()
    {
        s_fsmList.Add(this);
    }

    private void OnDisable()
    {
        s_fsmList.Remove(this);
    }
}
