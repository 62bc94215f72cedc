using Runner.Core.Contacts.Paths;

namespace Runner.Core.Contacts.Runner
{
    public class RunnerContact : ContactBase
    {
        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RunnerContact()
        {
            Paths = new RunnerContactPaths();

            HistoryLoadingInfo = new HistoryLoadingInfo();
        }

        /// <summary>
        /// Handling paths to Contact directory , project directory and project file 
        /// </summary>
        public void BuildPaths()
        {
            // If Paths has been replaced by any other type, building paths is refused with
            // NotSupportedException.
            if (Paths is not RunnerContactPaths runnerContactPaths)
            {
                throw new System.NotSupportedException();
            }
            runnerContactPaths.BuildPaths(ContactHelper.runnerName);
        }

        #endregion
    }
}
