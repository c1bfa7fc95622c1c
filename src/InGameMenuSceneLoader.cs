/*
 * Loads a configured scene additively when the object starts. IsSceneLoaded turns true once that
 * scene is loaded, either at once if it was already loaded or when the asynchronous load reports
 * completion.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InGameMenuSceneLoader : MonoBehaviour
{
    [SerializeField]
    private string m_inGameMenuSceneName;

    private AsyncOperation m_operation;
    private bool m_completed;

    public bool IsSceneLoaded
    {
        get
        {
            return m_completed;
        }
    }

    void Start()
    {
        var scene = SceneManager.GetSceneByName(m_inGameMenuSceneName);
        // If the scene is already loaded, nothing is started and IsSceneLoaded is set at once.
        if (scene.isLoaded)
        {
            m_completed = true;
        }
        else
        {
            m_operation = SceneManager.LoadSceneAsync(m_inGameMenuSceneName, LoadSceneMode.Additive);
            // Removing the handler before adding it keeps OnCompleted from being attached twice to
            // the same operation.
            m_operation.completed -= OnCompleted;
            m_operation.completed += OnCompleted;
        }
    }

    void OnCompleted(AsyncOperation op)
    {
        m_completed = true;
    }
}
