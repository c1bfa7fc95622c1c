/*
 * Outcome of a save operation, plus callback shapes for finished loads, which receive the bytes
 * read, and for finished saves.
 */
namespace Storybook
{
    public enum SaveGameOperationState
    {
        SaveOperationSucceed,
        SaveOperationFailed
    }

    //!< The loading messses
    public delegate void LoadCompleted( byte[] data, SaveGameMessage saveGameMessage );
	
    //! The saving messages
    public delegate void SaveCompleted( SaveGameMessage saveGameMessage );
}
