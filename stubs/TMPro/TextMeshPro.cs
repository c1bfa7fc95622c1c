// Stand-in for TextMesh Pro's TextMeshProUGUI and TextMeshPro components (TextMesh Pro is absent): a UI text and a world-space text.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
