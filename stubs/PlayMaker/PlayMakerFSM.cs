// Stand-in for PlayMaker's PlayMakerFSM component (PlayMaker is absent): runs its Fsm with the engine's frame; the list of enabled FSMs.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    private static readonly List<PlayMakerFSM> s_fsmList = new List<PlayMakerFSM>();

    [SerializeField]
    private Fsm fsm = new Fsm();

    public PlayMakerFSM()
    {
        fsm.SetOwner(this);
    }

    /// <summary>The FSMs that are enabled now.</summary>
    public static List<PlayMakerFSM> FsmList
    {
        get { return s_fsmList; }
    }

    public Fsm Fsm
    {
        get { return fsm; }
    }

    public string FsmName
    {
        get { return fsm.Name; }
        set { fsm.Name = value; }
    }

    public FsmVariables FsmVariables
    {
        get { return fsm.Variables; }
    }

    public string ActiveStateName
    {
        get { return fsm.ActiveStateName; }
    }

    /// <summary>Sends the event to this FSM: the active state's transition, else a global one.</summary>
    public void SendEvent(string eventName)
    {
        fsm.Event(eventName);
    }

    public void SetState(string stateName)
    {
        fsm.SetState(stateName);
    }

    private void Awake()
    {
        // A copy made by Instantiate holds a copied Fsm that does not know its owner yet.
        if (fsm.Owner != this)
        {
            fsm.SetOwner(this);
        }
    }

    private void OnEnable()
    {
        if (!s_fsmList.Contains(this))
        {
            s_fsmList.Add(this);
        }
        fsm.OnEnable();
    }

    private void Start()
    {
        fsm.Start();
    }

    private void FixedUpdate()
    {
        fsm.FixedUpdate();
    }

    private void Update()
    {
        fsm.Update();
    }

    private void LateUpdate()
    {
        fsm.LateUpdate();
    }

    private void OnDisable()
    {
        s_fsmList.Remove(this);
        fsm.OnDisable();
    }
}
