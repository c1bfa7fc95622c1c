/*
 * Contract for a storage backend that saves, loads and deletes sections under a save-game
 * directory, passing a SaveGameMessage on each call. Init, ModuleUpdate and Terminate frame its
 * use.
 */
namespace Storybook
{
    public interface ISaveSystemModule
    {
        void Init();
        void ModuleUpdate();
        void Terminate();

        void    SaveSection     (string saveGameDir, string sectionDir, string filename, byte[] data, int dataLenght, SaveGameMessage saveGameMessage );
        byte[]  LoadSection     (string saveGameDir, string sectionDir, string fileName, SaveGameMessage saveGameMessage );
        void    DeleteSlot      (string saveGameDir, string sectionDir, SaveGameMessage saveGameMessage);
        void    DeleteAll       (string saveGameDir, SaveGameMessage saveGameMessage);
    }
}
