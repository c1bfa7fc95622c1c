/*
 * Collects per-object work that is split into indexed steps and runs it spread over frames while a
 * level is loading, or at once when loading is already complete. RegisterCoroutine stores each job
 * under an ObjectId and numbers jobs that share a name. It also raises a pending count for the
 * job's group. LaunchCoroutine starts every stored job of a group through
 * MonoBehaviourExt.LoadCoroutine. Callers report each start and end through CoroutineStarted and
 * CoroutineEnded, which flip the job's active flag, and each end lowers the count. IsGroupFinished
 * reports true once that count is back at zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Storybook
{
    /// @ingroup Common
    /// <summary>
    /// Special purporse coroutine handler used to execute level loading operations.
    /// </summary> 
    public class CoroutineSystem : MonoBehaviour {

        /// <summary>
        /// Called once for each index in the job's half-open range, either one index per frame or
        /// all in one loop.
        /// </summary>
        public delegate void CodeToIterate(int index);
        /// <summary>
        /// Optional hooks that run once before the first index and once after the last.
        /// </summary>
        public delegate void SupplementCode();

        /// <summary>
        /// Set by the first instance to wake up; any later duplicate destroys its own GameObject in
        /// Awake.
        /// </summary>
        private static CoroutineSystem m_instance;
        public static CoroutineSystem Instance
        {
            get {
                return m_instance;
            }
        }
        /// <summary>
        /// Keys of the pending-count dictionary; SetupStatusDictionary seeds only LOAD, so only
        /// LOAD jobs are counted.
        /// </summary>
        public enum CoroutineGroup
        {
            LOAD
        }
        /// <summary>
        /// Value type, so every read from a list is a copy; CoroutineStarted and CoroutineEnded
        /// must write the changed copy back by index or the flag change is lost.
        /// </summary>
        private struct CoroutineInfo
        {
            public string       CoroutineName;
            /// <summary>
            /// Numbered per ObjectId and name, starting at 1, so CoroutineName plus CoroutineId
            /// identifies one entry within an object's list.
            /// </summary>
            public int          CoroutineId;
            public CoroutineGroup CoroGroup;       
            public SupplementCode PreDelegateMethod;
            public CodeToIterate DelegateMethod;
            public SupplementCode PostDelegateMethod;
            /// <summary>
            /// Registered as false, set true by CoroutineStarted and set back to false by
            /// CoroutineEnded.
            /// </summary>
            public bool IsCoroutineActive;
            /// <summary>
            /// The range is half-open: start 2 and finish 5 run indices 2, 3 and 4. A start of 5 or
            /// more runs no index, but the pre and post hooks still run.
            /// </summary>
            public int StartingForIndex;
            public int FinishForIndex;

            public CoroutineInfo(string name, int id, CoroutineGroup group, CodeToIterate method, int start, int finish, SupplementCode pre, SupplementCode post, bool active)
            {
                CoroutineName       = name;
                CoroutineId         = id;
                CoroGroup           = group;
                DelegateMethod      = method;
                PreDelegateMethod   = pre;
                PostDelegateMethod  = post;
                IsCoroutineActive   = active;
                StartingForIndex    = start;
                FinishForIndex      = finish;
            }
        }
        /// <summary>
        /// Jobs per object, kept in registration order; LaunchCoroutine walks them in that order.
        /// </summary>
        private Dictionary<ObjectId, List<CoroutineInfo>> mCoroutineMap = new Dictionary<ObjectId, List<CoroutineInfo>>();
        /// <summary>
        /// Number of jobs per group that were registered but have not yet been reported as ended.
        /// </summary>
        private Dictionary<CoroutineGroup, int> mCoroutineGroupStatus;


        private CoroutineSystem() { }

        void Awake()
        {
            if (m_instance != null && m_instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Keeps the object, and with it the registered jobs and counts, alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);
            m_instance = this;

            SetupStatusDictionary();
        }

        /// <summary>
        /// Defers the job while loading is still in progress and runs it synchronously otherwise.
        /// Example: registering "Build" twice for the same id while loading gives entries numbered
        /// 1 and 2 and raises the LOAD count by 2.
        /// </summary>
        public void RegisterCoroutine(ObjectId id, string coroutineName, CoroutineGroup Group, CodeToIterate delegadeMethod, int startingForIndex, int finishForIndex, 
                                        SupplementCode preDelegateMethod = null, SupplementCode postDelegateMethod = null)
        {
            // Once LevelSystem reports the load as complete, nothing is stored or counted; the
            // work runs in full before this call returns.
            if (!LevelSystem.Instance.IsLoadComplete())
            {
                int coroutine_id = 1;
                if (!mCoroutineMap.ContainsKey(id))
                {
                    mCoroutineMap.Add(id, new List<CoroutineInfo>());
                }
                else if (mCoroutineMap[id].Any(mCoroutineMap => mCoroutineMap.CoroutineName == coroutineName))
                {
                    List<CoroutineInfo> found_coroutineInfo = mCoroutineMap[id].FindAll(mCoroutineMap => mCoroutineMap.CoroutineName == coroutineName);
                    // Takes the number of the most recently added entry with this name and adds
                    // one.
                    coroutine_id = found_coroutineInfo.Last().CoroutineId + 1;                
                }

                mCoroutineMap[id].Add(new CoroutineInfo(coroutineName, coroutine_id, Group, delegadeMethod, startingForIndex, finishForIndex, preDelegateMethod, postDelegateMethod, false));
                Debug.LogFormat("{0} has been registered into CoroutineSystem with {1}() Coroutine number {2}", id, coroutineName, coroutine_id);

                // A group missing from the status dictionary still gets its job stored, but no
                // count is kept for it.
                if (mCoroutineGroupStatus.ContainsKey(Group))
                    mCoroutineGroupStatus[Group]++;
            }
            else
            {
                NotCoroutineMethod(delegadeMethod, startingForIndex, finishForIndex, preDelegateMethod, postDelegateMethod);
            }
        }

        /// <summary>
        /// Runs the pre hook and then one DelegateMethod call per frame, yielding after each one.
        /// Example: a range of 0 to 3 calls indices 0, 1 and 2 over three frames, and the post hook
        /// runs when the routine resumes after index 2.
        /// </summary>
        IEnumerator CoroutineMethod(CoroutineInfo info)                                 
        {
            if (info.PreDelegateMethod != null) info.PreDelegateMethod();

            for (int i = info.StartingForIndex; i < info.FinishForIndex; i++)           
            {                                                                           
                info.DelegateMethod(i);                                                 
                yield return null;                                                      
            }                                                                           

            if (info.PostDelegateMethod != null) info.PostDelegateMethod();
        }

        /// <summary>
        /// Same order as CoroutineMethod (pre hook, every index, post hook), but in one call with
        /// no yields.
        /// </summary>
        void NotCoroutineMethod(CodeToIterate delegadeMethod, int startingForIndex, int finishForIndex, 
                                    SupplementCode preDelegateMethod, SupplementCode postDelegateMethod)
        {                                                                               
            if (preDelegateMethod != null) preDelegateMethod();
            for (int i = startingForIndex; i < finishForIndex; i++)                     
                delegadeMethod(i);                                                      
            if (postDelegateMethod != null) postDelegateMethod();
        }

        /// <summary>
        /// The jobs stay in the map after launch, so CoroutineStarted and CoroutineEnded can still
        /// find them by object id and name.
        /// </summary>
        public void LaunchCoroutine(CoroutineGroup Group)
        {
            foreach (KeyValuePair<ObjectId, List<CoroutineInfo>> pair in mCoroutineMap)
            {
                for (int i=0; i < pair.Value.Count; ++i)
                {
                    CoroutineInfo info = pair.Value[i];
                    if (info.CoroGroup == Group)
                        MonoBehaviourExt.LoadCoroutine(this, CoroutineMethod(pair.Value[i]), pair.Key, pair.Value[i].CoroutineName);
                }
            }
        }

        /// <summary>
        /// Marks the first inactive entry with this name as active. Example: with entries 1 and 2
        /// both inactive, the first call activates 1 and the second activates 2.
        /// </summary>
        public void CoroutineStarted(ObjectId id, string coroutineName)
        {
            if (mCoroutineMap.ContainsKey(id))
            {                                                                                 // Finding name
                List<CoroutineInfo> mCoroutineWhithNameList = mCoroutineMap[id].FindAll(mCoroutineMap => mCoroutineMap.CoroutineName == coroutineName);
                if (mCoroutineWhithNameList.Count != 0)
                {                                                                            // Finding Inactive
                    CoroutineInfo mCoroutine = mCoroutineWhithNameList.Find(mCoroutineMap => mCoroutineMap.IsCoroutineActive == false);
                    mCoroutine.IsCoroutineActive = true;
                    // Finds the stored entry by name and number so that the changed copy can
                    // replace it.
                    int index = mCoroutineMap[id].FindIndex(info => info.CoroutineName == coroutineName && info.CoroutineId == mCoroutine.CoroutineId);
                    if (index >= 0) mCoroutineMap[id][index] = mCoroutine;
                    Debug.LogFormat("{0} has started Coroutine {1} number {2}", id, coroutineName, mCoroutine.CoroutineId);
                }
            }
        }

        /// <summary>
        /// Marks the first active entry with this name as inactive and lowers its group's pending
        /// count by one.
        /// </summary>
        public void CoroutineEnded(ObjectId id, string coroutineName)
        {
            if (mCoroutineMap.ContainsKey(id))
            {                                                                                 // Finding name
                List<CoroutineInfo> mCoroutineWhithNameList = mCoroutineMap[id].FindAll(mCoroutineMap => mCoroutineMap.CoroutineName == coroutineName);
                if (mCoroutineWhithNameList.Count != 0)
                {
                    CoroutineInfo mCoroutine = mCoroutineWhithNameList.Find(mCoroutineMap => mCoroutineMap.IsCoroutineActive == true);
                    mCoroutine.IsCoroutineActive = false;
                    int index = mCoroutineMap[id].FindIndex(info => info.CoroutineName == coroutineName && info.CoroutineId == mCoroutine.CoroutineId);
                    if (index >= 0) mCoroutineMap[id][index] = mCoroutine;
                    Debug.LogFormat("{0} has ended Coroutine {1} number {2}", id, coroutineName, mCoroutine.CoroutineId);
                    if (mCoroutineGroupStatus.ContainsKey(mCoroutine.CoroGroup))
                        mCoroutineGroupStatus[mCoroutine.CoroGroup]--;
                }
            }
        }

        /// <summary>
        /// Returns true only when the group has a count and that count is zero. An unknown group
        /// logs a warning and returns false. Before anything is registered, LOAD is 0, so this
        /// returns true.
        /// </summary>
        public bool IsGroupFinished(CoroutineGroup Group)
        {
            bool groupStatus = false;
            int value;
            if (mCoroutineGroupStatus.TryGetValue(Group, out value))
            {
                if (value == 0)
                {
                    groupStatus = true;
                }
            }
            else
            {
                Debug.LogWarningFormat("Group not found");
            }
            return groupStatus;
        }

        /// <summary>
        /// Drops every stored job and sets the counts back to zero; it touches no routine that is
        /// already running.
        /// </summary>
        public void ResetCoroutineSystem()
        {
            mCoroutineMap = new Dictionary<ObjectId, List<CoroutineInfo>>();
            SetupStatusDictionary();
        }

        /// <summary>
        /// Replaces the dictionary and seeds LOAD with 0; a group not added here is never counted.
        /// </summary>
        private void SetupStatusDictionary()
        {
            mCoroutineGroupStatus = new Dictionary<CoroutineGroup, int>();
            mCoroutineGroupStatus.Add(CoroutineGroup.LOAD, 0);
        }
    }
}
