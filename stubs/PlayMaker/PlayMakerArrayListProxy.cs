// Stand-in for ArrayMaker's PlayMakerArrayListProxy (ArrayMaker is absent): a component holding an ArrayList that FSM actions and scripts share, found by its reference name.
using System.Collections;
using UnityEngine;

public class PlayMakerArrayListProxy : MonoBehaviour
{
    /// <summary>Tells proxies on the same GameObject apart.</summary>
    public string referenceName = "";

    /// <summary>How many entries the list starts with (the prefilled slots).</summary>
    public int preFillCount;

    /// <summary>The list itself (not kept by Instantiate, as in Unity: a copy starts with its prefilled slots).</summary>
    public ArrayList _arrayList = new ArrayList();

    public ArrayList arrayList
    {
        get { return _arrayList; }
    }

    private void Awake()
    {
        if (_arrayList == null)
        {
            _arrayList = new ArrayList();
        }
        while (_arrayList.Count < preFillCount)
        {
            _arrayList.Add(null);
        }
    }

    /// <summary>Sets the entry at index (growing the list when needed); type names the element type ("GameObject", "float", ...).</summary>
    public void Set(int index, object value, string type)
    {
        while (_arrayList.Count <= index)
        {
            _arrayList.Add(null);
        }
        _arrayList[index] = value;
    }
}
