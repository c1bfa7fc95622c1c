// Stand-in for SolvoRo.Utilities' non-generic IImmutableList (the game's serializer is absent): the base interface src/SolvoRo/Utilities/IImmutableList.cs extends.
using System.Collections;

namespace SolvoRo.Utilities
{
    /// <summary>Non-generic base of IImmutableList&lt;T&gt;.</summary>
    public interface IImmutableList : IList
    {
    }
}
