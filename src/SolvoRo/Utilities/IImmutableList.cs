/*
 * Combines the non-generic IImmutableList with IList<T> and redeclares the typed indexer as
 * getter-only.
 */
using System.Collections.Generic;

namespace SolvoRo.Utilities
{
    public interface IImmutableList<T> : IImmutableList, IList<T>
    {
        new T this[int index] { get; }
    }
}
