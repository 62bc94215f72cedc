namespace VALVINOR.Logic.Steps.Events
{
    /// <summary>
    /// A step that an add or delete event covers.
    /// </summary>
    public class ManipulatedStep
    {
        public ManipulatedStep(AbstractStep step)
        {
            Step = step;
        }

        public AbstractStep Step { get; }
    }
}
