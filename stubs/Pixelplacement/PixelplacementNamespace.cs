// Stand-in for the Pixelplacement namespace (the Pixelplacement plug-in is absent): src only names the namespace in a using line.
namespace Pixelplacement
{
    /// <summary>Placeholder so the namespace exists for `using Pixelplacement;`; nothing in src uses a Pixelplacement type.</summary>
    internal static class PixelplacementNamespacePlaceholder
    {
    }
}
