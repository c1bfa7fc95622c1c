/*
 * Implements the save-module interface with members that do no work: nothing is written or
 * deleted, LoadSection returns null for every request, and the passed SaveGameMessage is never
 * changed.
 */
namespace Storybook
{
    public class MacOSXSaveSystemModule : ISaveSystemModule
    {
        public void Init()
        {
        }
        public void ModuleUpdate()
        {
        }
        public void Terminate()
        {
        }

        public void SaveSection(string saveGameDir, string sectionDir, string filename, byte[] data, int dataLenght, SaveGameMessage saveGameMessage)
        {
        }

        public byte[] LoadSection(string saveGameDir, string sectionDir, string fileName, SaveGameMessage saveGameMessage)
        {
            return null;
        }

        public void DeleteSlot(string saveGameDir, string sectionDir, SaveGameMessage saveGameMessage)
        {
        }
        public void DeleteAll(string saveGameDir, SaveGameMessage saveGameMessage)
        {
        }
    }
}
