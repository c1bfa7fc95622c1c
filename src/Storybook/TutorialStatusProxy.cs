/*
 * A tutorial counts as unlocked once the dialog with its id is finished.
 */
namespace Storybook
{
    public class TutorialStatusProxy
    {
        public static bool IsTutorialUnlocked(ObjectId tutorialId)
        {
            return DialogSystem.Instance.IsFinished(tutorialId);
        }
    }
}
