/*
 * Stores save sections as files under Application.persistentDataPath, in the layout root / save
 * game directory / section directory / file. Init must run first, because it caches that base path
 * for every other call. Failures are reported through the passed SaveGameMessage, not thrown.
 * Write failures are marked NO_SPACE, read failures CORRUPTED and delete failures GENERIC_ERROR.
 * On success the message is left as it was.
 */
using System;
using System.IO;
using UnityEngine;

namespace Storybook
{
    public class WinSaveSystemModule : ISaveSystemModule
    {
        string m_persistenDataPath;


        public void Init()
        {
            m_persistenDataPath = Application.persistentDataPath;
        }

        public void ModuleUpdate() { }

        public void Terminate()
        {

        }

        public void SaveSection(string saveGameDir, string sectionDir, string filename, byte[] data, int dataSize, SaveGameMessage saveGameMessage)
        {
            string saveGameDirPath = Path.Combine(m_persistenDataPath, saveGameDir);
            string sectionDirPath = Path.Combine(saveGameDirPath, sectionDir);

            try
            {
                // Creates any missing directories on the path; an existing directory is not an
                // error.
                Directory.CreateDirectory(sectionDirPath);
            }
            catch (Exception exception)
            {
                // Any exception from creating the directory, not only a full disk, is reported as
                // NO_SPACE, and no file is written.
                saveGameMessage.SetResultCode(SaveResultCode.NO_SPACE);
                saveGameMessage.Message = exception.Message;
                return;
            }

            string finalFilePath = Path.Combine(sectionDirPath, filename);

            try
            {
                // File.Create replaces an existing file, and only the first dataSize bytes of the
                // buffer are written.
                using (FileStream file = File.Create(finalFilePath))
                {
                    file.Write(data, 0, dataSize);
                }
            }
            catch (Exception e)
            {
                saveGameMessage.SetResultCode(SaveResultCode.NO_SPACE);
                saveGameMessage.Message = e.Message;
            }
        }

        public byte[] LoadSection(string saveGameDir, string sectionDir, string filename, SaveGameMessage saveGameMessage)
        {
            byte[] data = null;

            string saveGameDirPath = System.IO.Path.Combine(m_persistenDataPath, saveGameDir);
            string sectionDirLocation = Path.Combine(saveGameDirPath, sectionDir);
            string finalFilePath = Path.Combine(sectionDirLocation, filename);

            // A missing file returns null with the message unchanged; only a failed read marks the
            // result CORRUPTED.
            if (File.Exists(finalFilePath))
            {
                try
                {
                    data = File.ReadAllBytes(finalFilePath);
                }
                catch (Exception e)
                {
                    saveGameMessage.SetResultCode(SaveResultCode.CORRUPTED);
                    saveGameMessage.Message = e.Message;
                }
            }
            return data;
        }

        public void DeleteSlot(string saveGameDir, string sectionDir, SaveGameMessage saveGameMessage)
        {
            string saveGameDirPath = Path.Combine(m_persistenDataPath, saveGameDir);
            string sectionDirLocation = Path.Combine(saveGameDirPath, sectionDir);

            try
            {
                if (Directory.Exists(sectionDirLocation))
                {
                    // The slot's directory and everything inside it are deleted recursively; a
                    // directory that does not exist is not an error.
                    Directory.Delete(sectionDirLocation, true);
                }
            }
            catch (Exception e)
            {
                saveGameMessage.SetResultCode(SaveResultCode.GENERIC_ERROR);
                saveGameMessage.Message = e.Message;
            }
        }

        public void DeleteAll(string saveGameDir, SaveGameMessage saveGameMessage)
        {

            string saveGameDirPath = Path.Combine(m_persistenDataPath, saveGameDir);

            try
            {
                if (Directory.Exists(saveGameDirPath))
                {
                    // Removes the whole save game root, every slot with it.
                    Directory.Delete(saveGameDirPath, true);
                }
            }
            catch (Exception e)
            {
                saveGameMessage.SetResultCode(SaveResultCode.GENERIC_ERROR);
                saveGameMessage.Message = e.Message;
            }
        }
    }
}
