/*
 * A callback type that takes a save game message and is used to report a completed slot deletion.
 */
namespace Storybook
{
   public delegate void DeleteSlotCompleted(SaveGameMessage saveGameMessage);
}
