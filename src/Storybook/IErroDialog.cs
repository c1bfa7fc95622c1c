namespace Storybook
{
    public interface IErroDialog
    {
        void CorruptedOnSaveErrorDialog();
        void CorruptedOnLoadErrorDialog();
        void CorruptedOnDeleteErrorDialog();
        /// <summary>
        /// Only the no-space dialog carries data: the space required, as an int.
        /// </summary>
        void NoSpaceErrorDialog(int spaceRequired);
    }
}
