/*
 * Lists gameplay and settings save slots by index, each with an ObjectId and a directory, and
 * creates SaveGameData.
 */
namespace Storybook
{
    public interface ISaveGameDataConfig
    {
        SaveGameData CreateSaveGameData();

        int         GetGameplaySlotCount();
        ObjectId    GetGameplaySlotIdByIndex(int index);
        string      GetGameplaySlotDirByIndex(int index);

        int         GetSettingsSlotCount();
        ObjectId    GetSettingsSlotIdByIndex(int index);
        string      GetSettingsSlotDirByIndex(int index);
    }
}
