// Stand-in for SolvoRo's IDataReader / IDataWriter (the game's serializer is absent): the reader and writer types src/SolvoRo's formatter interfaces name.
namespace SolvoRo
{
    /// <summary>Source a formatter reads from; src names it only as a parameter type.</summary>
    public interface IDataReader
    {
    }

    /// <summary>Target a formatter writes to; src names it only as a parameter type.</summary>
    public interface IDataWriter
    {
    }
}
