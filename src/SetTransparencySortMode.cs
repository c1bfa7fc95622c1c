/*
 * Applies the chosen transparency sort mode to the Camera on the same object at load, and again
 * whenever the field is edited in the Inspector, including in edit mode.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public class SetTransparencySortMode : MonoBehaviour
{
    private Camera m_camera;
    public TransparencySortMode SortMode = TransparencySortMode.Orthographic;

    private void Awake()
    {
        m_camera = GetComponent<Camera>();
        SetSortMode();
    }

    private void OnValidate()
    {
        SetSortMode();
    }

    private void SetSortMode()
    {
        if (m_camera)
        {
            // Set order mode
            m_camera.transparencySortMode = SortMode;
        }
    }
}
