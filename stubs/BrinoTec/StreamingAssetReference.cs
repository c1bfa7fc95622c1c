// Stand-in for BrinoTec's StreamingAssetReference (the video plug-in is absent): a path under StreamingAssets kept as scene data.
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// In the global namespace: src/Storybook names it with no BrinoTec using (SkillActionUI_DB,
/// TutorialUI_DB). Holds a path relative to Application.streamingAssetsPath.
/// </summary>
[Serializable]
public class StreamingAssetReference
{
    [SerializeField]
    private string m_relativePath = "";

    /// <summary>The file's full path: Application.streamingAssetsPath joined with the relative path.</summary>
    public string AbsolutePath
    {
        get { return Path.Combine(Application.streamingAssetsPath, m_relativePath ?? ""); }
    }
}
