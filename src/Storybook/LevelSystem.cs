/*
 * Drives scene changes from a persistent singleton as a state machine that advances in Update.
 * DoLoadAsync captures the active scene and shows the loading screen. Update then waits for the
 * screen to loop, unloads the old scene, loads the new one additively with activation held back,
 * closes the screen, activates the scene, makes it active and runs the LOAD coroutine group. When
 * that group finishes it fires the pre-load, load and post-load events and returns to IDLE. The
 * level-ready event fires only through NotifyLevelReady or LevelReady, which Update never calls.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Storybook
{
    public class LevelSystem : MonoBehaviour
    {
        /// <summary>
        /// Shared signature of the four static load events; handlers take no arguments.
        /// </summary>
        public delegate void OnLoadCompleteAction();

        /// <summary>
        /// Update moves at most one step per frame. The WAIT_ states poll a condition and stay put
        /// until it holds.
        /// </summary>
        private enum LevelSystemState
        {
            IDLE,

            WAIT_LOADING_PROGRESSOR_LOOP,
            UNLOAD_OLD_SCENE,
            WAIT_UNLOAD_OLD_SCENE,
            LOAD_NEW_SCENE,
            LOADING_WAIT_90_PERCENT,
            WAIT_LOADING_PROGRESSOR_CLOSE,

            ACTIVATE,
            WAIT_END_ACTIVATION,

            CORUTINE,
            WAIT_CORUTINE
        }

        /// <summary>
        /// These events are static, so subscriptions belong to the class rather than to any one
        /// LevelSystem object.
        /// </summary>
        private static event OnLoadCompleteAction OnPreLoadComplete;
        
        private static event OnLoadCompleteAction OnLoadComplete;

        private static event OnLoadCompleteAction OnPostLoadComplete;

        private static event OnLoadCompleteAction OnLevelReady;

        public void NotifyLevelReady()
        {
            LevelReady();
        }

        public void PreLoadComplete()
        {
            if( OnPreLoadComplete != null )
            {
                OnPreLoadComplete();
            }
        }

        public void LoadComplete()
        {
            if( OnLoadComplete != null )
            {
                OnLoadComplete();
            }
        }

        public void PostLoadComplete()
        {
            if( OnPostLoadComplete != null )
            {
                OnPostLoadComplete();
            }
        }

        public void LevelReady()
        {
            if( OnLevelReady != null )
            {
                OnLevelReady();
            }
        }

        /// <summary>
        /// Adds the handler only if an equal delegate is not already in the invocation list. It
        /// then calls the handler at once if IsLoadComplete is true, so late subscribers still run.
        /// That includes IDLE before any load has happened. A handler that was already subscribed
        /// is invoked again in that case.
        /// </summary>
        public void SubscribeToPreLoadComplete( OnLoadCompleteAction delegadeMethod )
        {
            if ( OnPreLoadComplete == null || !OnPreLoadComplete.GetInvocationList().Contains( delegadeMethod ) )
            {
                OnPreLoadComplete += delegadeMethod;
            }
            if ( IsLoadComplete() )
            {
                delegadeMethod();
            }
        }

        public void SubscribeToLoadComplete( OnLoadCompleteAction delegadeMethod )
        {
            if ( OnLoadComplete == null || !OnLoadComplete.GetInvocationList().Contains( delegadeMethod ) )
            {
                OnLoadComplete += delegadeMethod;
            }
            if ( IsLoadComplete() )
            {
                delegadeMethod();
            }
        }

        public void SubscribeToPostLoadComplete( OnLoadCompleteAction delegadeMethod )
        {
            if ( OnPostLoadComplete == null || !OnPostLoadComplete.GetInvocationList().Contains( delegadeMethod ) )
            {
                OnPostLoadComplete += delegadeMethod;
            }
            if ( IsLoadComplete() )
            {
                delegadeMethod();
            }
        }

        /// <summary>
        /// Unlike the other three subscribe methods, this never invokes the handler immediately; it
        /// runs only on the next LevelReady.
        /// </summary>
        public void SubscribeToLevelReady( OnLoadCompleteAction delegadeMethod )
        {
            if ( OnLevelReady == null || !OnLevelReady.GetInvocationList().Contains( delegadeMethod ) )
            {
                OnLevelReady += delegadeMethod;
            }
        }

        /// <summary>
        /// The same null-guarded removal is used for all four events; removing a handler that was
        /// never added leaves the event unchanged.
        /// </summary>
        public void UnsubscribeFromPreLoadComplete( OnLoadCompleteAction delegadeMethod )
        {
            if( OnPreLoadComplete == null )
            {
                return;
            }
            OnPreLoadComplete -= delegadeMethod;
        }

        public void UnsubscribeFromLoadComplete(OnLoadCompleteAction delegadeMethod)
        {
            if(OnLoadComplete == null)
            {
                return;
            }
            OnLoadComplete -= delegadeMethod;
        }

        public void UnsubscribeFromPostLoadComplete( OnLoadCompleteAction delegadeMethod )
        {
            if( OnPostLoadComplete == null )
            {
                return;
            }
            OnPostLoadComplete -= delegadeMethod;
        }

        public void UnsubscribeFromLevelReady( OnLoadCompleteAction delegadeMethod )
        {
            if( OnLevelReady == null )
            {
                return;
            }
            OnLevelReady -= delegadeMethod;
        }

        public static LevelSystem Instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// Set by the first Awake, so Instance is null until then.
        /// </summary>
        private static LevelSystem s_instance = null;

        /// <summary>
        /// mAsyncOp stays non-null from LOAD_NEW_SCENE until activation completes, and
        /// IsLoadComplete relies on that.
        /// </summary>
        private AsyncOperation mAsyncOp;
        private AsyncOperation mUnloadAsyncOp;
        /// <summary>
        /// Must be set before DoLoadAsync. It is read from LOAD_NEW_SCENE onwards, and after
        /// activation it is used to find the scene by name.
        /// </summary>
        private string mSceneToLoad;
        private Scene mSceneToUnload;
        private LevelSystemState mSystemState = LevelSystemState.IDLE;

        public string SceneToLoad
        {
            set{ mSceneToLoad = value; }
        }

        /// <summary>
        /// Returns false and does nothing unless the state is IDLE. The scene to unload is captured
        /// now, while it is still the active one.
        /// </summary>
        public bool DoLoadAsync()
        {
            if ( mSystemState != LevelSystemState.IDLE )
            {
                return false;
            }

            mSceneToUnload = SceneManager.GetActiveScene();
            
            TSingleton<LoadingProgressor>.Instance.Show();
            mSystemState = LevelSystemState.WAIT_LOADING_PROGRESSOR_LOOP;
            return true;
        }

        /// <summary>
        /// True only between loads and while the load events fire: mAsyncOp is cleared after
        /// activation, and the LOAD coroutine group must also be done.
        /// </summary>
        public bool IsLoadComplete()
        {
            bool isAsyncNull = (mAsyncOp == null);
            bool isGroupFinished = CoroutineSystem.Instance.IsGroupFinished( CoroutineSystem.CoroutineGroup.LOAD );
            // Example: during LOADING_WAIT_90_PERCENT the state test alone makes this false, while
            // in WAIT_CORUTINE the result still depends on the LOAD group.
            return  (mSystemState == LevelSystemState.IDLE || mSystemState == LevelSystemState.WAIT_CORUTINE) && isAsyncNull && isGroupFinished;
        }

        /// <summary>
        /// Keeps the first instance across scene loads and destroys any later copy, for example one
        /// placed in a newly loaded scene.
        /// </summary>
        void Awake()
        {
            if (s_instance == null)
            {
                DontDestroyOnLoad(gameObject);
                s_instance = this;
            }
            else if (s_instance != this)
            {
                Destroy(gameObject);
            }
        }

        // Use this for initialization
        void Start()
        {
            mSystemState = LevelSystemState.IDLE;
        }

        // Update is called once per frame
        void Update()
        {
            switch ( mSystemState )
            {
                case LevelSystemState.IDLE:
                {
                    break;
                }
      
                case LevelSystemState.WAIT_LOADING_PROGRESSOR_LOOP:
                {
                    // Polled every frame; nothing is unloaded until the loading screen reports
                    // that it is looping.
                    if ( TSingleton<LoadingProgressor>.Instance.IsLooping )
                    {
                        mSystemState = LevelSystemState.UNLOAD_OLD_SCENE;
                }
                    break;
                }

                case LevelSystemState.UNLOAD_OLD_SCENE:
                {
                    // The old scene is removed before the new one starts loading, so the two are
                    // not loaded together.
                    mUnloadAsyncOp = SceneManager.UnloadSceneAsync( mSceneToUnload );
                    Debug.LogFormat( "Starting UnloadAsync for {0} @ {1}", mSceneToUnload.name, Time.realtimeSinceStartup );
                    mSystemState = LevelSystemState.WAIT_UNLOAD_OLD_SCENE;
                    break;
                }

                case LevelSystemState.WAIT_UNLOAD_OLD_SCENE:
                {
                    if( mUnloadAsyncOp.isDone )
                    {
                        Debug.LogFormat( "UnloadAsync Completed @ {0}", Time.realtimeSinceStartup );
                        // Runs only after the unload has finished. The AsyncOperation it returns
                        // is not waited on.
                        Resources.UnloadUnusedAssets();
                        Debug.LogFormat( "UnloadUnusedAssets Completed @ {0}", Time.realtimeSinceStartup );
                        mUnloadAsyncOp = null;
                        mSystemState = LevelSystemState.LOAD_NEW_SCENE;
                    }
                    break;
                }

                case LevelSystemState.LOAD_NEW_SCENE:
                {
                    // With allowSceneActivation false, Unity holds progress at 0.9 until
                    // activation is allowed. That is why the next state waits for 0.9 and not for
                    // isDone.
                    mAsyncOp = SceneManager.LoadSceneAsync( mSceneToLoad, LoadSceneMode.Additive );
                    mAsyncOp.allowSceneActivation = false;
                    mAsyncOp.priority = 10;
                    // This is a global application setting, not a property of this one operation.
                    Application.backgroundLoadingPriority = ThreadPriority.High;
                    Debug.LogFormat( "DoLoadAsync Started for {0} @ {1}", mSceneToLoad, Time.realtimeSinceStartup );
                    mSystemState = LevelSystemState.LOADING_WAIT_90_PERCENT;
                    break;
                }

                case LevelSystemState.LOADING_WAIT_90_PERCENT:
                {
                    if ( mAsyncOp.progress >= 0.9f )
                    {
                        mSystemState = LevelSystemState.WAIT_LOADING_PROGRESSOR_CLOSE;
                        TSingleton<LoadingProgressor>.Instance.Close();
                    }
                    break;
                }

                case LevelSystemState.WAIT_LOADING_PROGRESSOR_CLOSE:
                {
                    if (TSingleton<LoadingProgressor>.Instance.IsClosed)
                    {
                        // Reset after the loading screen closes and before the new scene
                        // activates, ahead of launching the LOAD group in CORUTINE.
                        CoroutineSystem.Instance.ResetCoroutineSystem();
                        mSystemState = LevelSystemState.ACTIVATE;
                    }
                    break;
                }

                case LevelSystemState.ACTIVATE:
                {
                    Debug.LogFormat( "Activation Starting for {0} @ {1}", mSceneToLoad, Time.realtimeSinceStartup );
                    // Allowing activation lets the operation pass 0.9. isDone becomes true once
                    // the scene has activated.
                    mAsyncOp.allowSceneActivation = true;
                    mSystemState = LevelSystemState.WAIT_END_ACTIVATION;
                    break;
                }

                case LevelSystemState.WAIT_END_ACTIVATION:
                {
                    if ( mAsyncOp.isDone )
                    {
                        Debug.LogFormat( "Activation Completed for {0} @ {1}", mSceneToLoad, Time.realtimeSinceStartup );
                        // Looked up by name, so mSceneToLoad must match the scene's name as
                        // loaded. Making it active matters because the next DoLoadAsync unloads
                        // whatever scene is active.
                        Scene loadScene = SceneManager.GetSceneByName( mSceneToLoad );
                        SceneManager.SetActiveScene( loadScene );
                        // Clearing the operation is one of the conditions IsLoadComplete checks.
                        mAsyncOp = null;
                        mSystemState = LevelSystemState.CORUTINE;
                    }
                    break;
                }
      
                case LevelSystemState.CORUTINE:
                {
                    Debug.LogFormat( "Corutine Starting for {0} @ {1}", mSceneToLoad, Time.realtimeSinceStartup );
                    // Starts the LOAD group for the new scene; its completion is polled in
                    // WAIT_CORUTINE.
                    CoroutineSystem.Instance.LaunchCoroutine( CoroutineSystem.CoroutineGroup.LOAD );
                    mSystemState = LevelSystemState.WAIT_CORUTINE;
                    break;
                }

                case LevelSystemState.WAIT_CORUTINE:
                {
                    if ( CoroutineSystem.Instance.IsGroupFinished( CoroutineSystem.CoroutineGroup.LOAD ) )
                    {
                        Debug.LogFormat( "Corutine Completed for {0} @ {1}", mSceneToLoad, Time.realtimeSinceStartup );

                        // Pre, load and post fire in that order within one frame, while the state
                        // is still WAIT_CORUTINE. So IsLoadComplete is already true for handlers
                        // that subscribe during these calls, and DoLoadAsync still refuses a new
                        // load.
                        PreLoadComplete();
                        LoadComplete();
                        PostLoadComplete();

                        mSystemState = LevelSystemState.IDLE;
                    }
                    break;
                }

                default:
                {
                    break;
                }
            }
        }
    }
}
