// Stand-in for iTween (the tween plug-in is absent): MoveTo tweens the transform over frames in an iTween component and sends oncomplete by name when done.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One running tween. MoveTo adds the component; each frame moves the transform along the eased
/// path (a Catmull-Rom curve through the "path" points, or a straight line to "position") for
/// "time" seconds of game time; at the end the transform sits on the last point, the component
/// is destroyed and "oncomplete" is sent with SendMessage to "oncompletetarget" (the tweened
/// object by default), with "oncompleteparams" as its argument.
/// </summary>
public class iTween : MonoBehaviour, IEngineStep
{
    public enum EaseType
    {
        easeOutCubic,
        easeOutExpo,
        easeInExpo,
        linear,
    }

    private const float DEFAULT_TIME = 1.0f;
    private const EaseType DEFAULT_EASE = EaseType.easeOutExpo;

    private Hashtable m_args;
    private bool m_initialised;
    private bool m_paused;
    private bool m_stopped;
    private float m_time;
    private float m_runningTime;
    private EaseType m_easeType;
    private bool m_isLocal;
    private Vector3[] m_points;

    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.m_args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Stops every tween on the object; none of them completes.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.m_stopped = true;
            Destroy(tween);
        }
    }

    public static void Pause(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.m_paused = true;
        }
    }

    public static void Resume(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.m_paused = false;
        }
    }

    void IEngineStep.EngineStep(float deltaTime)
    {
        if (m_args == null || m_stopped || m_paused)
        {
            return;
        }
        if (!m_initialised)
        {
            Begin();
        }
        m_runningTime += deltaTime;
        float percentage = m_time > 0.0f ? Mathf.Clamp01(m_runningTime / m_time) : 1.0f;
        SetPosition(percentage >= 1.0f ? m_points[m_points.Length - 1] : PointAt(Ease(m_easeType, percentage)));
        if (percentage >= 1.0f)
        {
            Complete();
        }
    }

    private void Begin()
    {
        m_initialised = true;
        m_time = m_args.Contains("time") ? Convert.ToSingle(m_args["time"]) : DEFAULT_TIME;
        m_easeType = DEFAULT_EASE;
        if (m_args.Contains("easetype"))
        {
            object ease = m_args["easetype"];
            m_easeType = ease is EaseType ? (EaseType)ease : (EaseType)Enum.Parse(typeof(EaseType), ease.ToString(), true);
        }
        m_isLocal = m_args.Contains("islocal") && Convert.ToBoolean(m_args["islocal"]);

        Vector3 current = m_isLocal ? transform.localPosition : transform.position;
        List<Vector3> points = new List<Vector3>();
        if (m_args.Contains("path"))
        {
            points.AddRange((Vector3[])m_args["path"]);
            // As iTween does, the object first travels from where it is to the path's start.
            if (points.Count == 0 || points[0] != current)
            {
                points.Insert(0, current);
            }
        }
        else
        {
            points.Add(current);
            points.Add(m_args.Contains("position") ? (Vector3)m_args["position"] : current);
        }
        m_points = points.ToArray();
    }

    private void Complete()
    {
        m_stopped = true;
        Destroy(this);
        if (m_args.Contains("oncomplete"))
        {
            GameObject target = m_args.Contains("oncompletetarget") ? (GameObject)m_args["oncompletetarget"] : gameObject;
            object parameters = m_args.Contains("oncompleteparams") ? m_args["oncompleteparams"] : null;
            target.SendMessage((string)m_args["oncomplete"], parameters, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void SetPosition(Vector3 position)
    {
        if (m_isLocal)
        {
            transform.localPosition = position;
        }
        else
        {
            transform.position = position;
        }
    }

    /// <summary>Point at t (0..1) of the curve through m_points; t outside 0..1 extrapolates, as overshooting eases do.</summary>
    private Vector3 PointAt(float t)
    {
        if (m_points.Length == 1)
        {
            return m_points[0];
        }
        if (m_points.Length == 2)
        {
            return m_points[0] + (m_points[1] - m_points[0]) * t;
        }
        int sections = m_points.Length - 1;
        int section = Mathf.Clamp(Mathf.FloorToInt(t * sections), 0, sections - 1);
        float u = t * sections - section;
        Vector3 p1 = m_points[section];
        Vector3 p2 = m_points[section + 1];
        // The ends are extended by mirroring, so the curve starts and stops on the first and last points.
        Vector3 p0 = section > 0 ? m_points[section - 1] : p1 + (p1 - p2);
        Vector3 p3 = section + 2 < m_points.Length ? m_points[section + 2] : p2 + (p2 - p1);
        return 0.5f * ((2.0f * p1) + (-p0 + p2) * u + (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * (u * u)
            + (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * (u * u * u));
    }

    private static float Ease(EaseType type, float t)
    {
        switch (type)
        {
            case EaseType.easeOutCubic:
                t -= 1.0f;
                return t * t * t + 1.0f;
            case EaseType.easeOutExpo:
                return 1.0f - Mathf.Pow(2.0f, -10.0f * t);
            case EaseType.easeInExpo:
                return Mathf.Pow(2.0f, 10.0f * (t - 1.0f));
            default:
                return t;
        }
    }
}
