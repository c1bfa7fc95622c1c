// Stand-in for TextMesh Pro's TMP_FontAsset and TMP_SpriteAsset (TextMesh Pro is absent): assets that texts refer to; no glyph data.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
    }
}
