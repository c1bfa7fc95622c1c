namespace Storybook
{
    /*!
     * This interface is the base interface to have a function that will reset the
     * Object to its initial state
     */ 
    public interface IResettable
    {
        /// <summary>
        /// Takes no arguments, so the implementer must keep its own initial state.
        /// </summary>
        void ExecuteReset();
    }
}
