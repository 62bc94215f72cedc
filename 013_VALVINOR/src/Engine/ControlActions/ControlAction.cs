/*
 * Describes how the engine should continue after an activity. Each static member creates a fresh
 * instance holding a ControlActionType. The Branch members also carry one or two Activity types
 * and optional caller data, and StepByID carries a step id, candidate branch roots and an optional
 * context. Instances can be built only through these members because both constructors are private
 * and the setters are private.
 */
using VALVINOR.Core;
using VALVINOR.Engine.Enums;
using System;
using System.Collections.Generic;

namespace VALVINOR.Engine.ControlActions
{
    public class ControlAction
    {
        private ControlAction()
        { }

        private ControlAction(ControlActionType actionType)
        {
            ControlActionType = actionType;
        }

        /// <summary>
        /// A new object is built on every read, so two reads are never reference-equal; compare
        /// ControlActionType instead.
        /// </summary>
        public static ControlAction Default => new ControlAction(ControlActionType.Default);
        public static ControlAction Parent => new ControlAction(ControlActionType.Parent);
        public static ControlAction ReturnFromContainer => new ControlAction(ControlActionType.ReturnFromContainer);
        public static ControlAction Next => new ControlAction(ControlActionType.Next);
        public static ControlAction BreakOtherBranch => new ControlAction(ControlActionType.BreakOtherBranch);
        public static ControlAction SmoothStop => new ControlAction(ControlActionType.SmoothStop);
        /// <summary>
        /// BranchData is passed through unchanged and may stay null.
        /// </summary>
        public static ControlAction Branch<T>(object branchData=null) where T : Activity =>
            new ControlAction(ControlActionType.Branch) { BranchTypes = new[] { typeof(T) }, BranchData = branchData };

        public static ControlAction Branch<T1, T2>(object branchData=null) where T1 : Activity where T2 : Activity =>
            new ControlAction(ControlActionType.Branch) { BranchTypes = new[] { typeof(T1), typeof(T2) }, BranchData = branchData};

        /// <summary>
        /// Carries the same payload as the two-type Branch, but under the NextBranch kind.
        /// </summary>
        public static ControlAction NextBranch<T1, T2>(object branchData=null) where T1 : Activity where T2 : Activity =>
            new ControlAction(ControlActionType.NextBranch) { BranchTypes = new[] { typeof(T1), typeof(T2) }, BranchData = branchData };

        /// <summary>
        /// The context defaults to null.
        /// </summary>
        internal static ControlAction StepByID(string stepID, IEnumerable<Logic.ExecutableStep> branchRoots, Context repairContext = null) =>
            new ControlAction(ControlActionType.StepByID) { StepID = stepID, Context = repairContext, BranchRoots = branchRoots };
        internal static ControlAction ContinueLoop => new ControlAction(ControlActionType.ContinueLoop);

        internal static ControlAction BreakLoop => new ControlAction(ControlActionType.BreakLoop);

        internal static ControlAction Return => new ControlAction(ControlActionType.Return);

        internal static ControlAction Exception => new ControlAction(ControlActionType.Exception);

        /// <summary>
        /// StepID, Context and BranchRoots are set only by StepByID and stay null for every other
        /// kind.
        /// </summary>
        internal string StepID { get; private set; }
        internal Context Context { get; private set; }
        internal IEnumerable<Logic.ExecutableStep> BranchRoots { get; private set; }
        internal ControlActionType ControlActionType { get; private set; }
        /// <summary>
        /// Set only by the Branch and NextBranch members and null otherwise.
        /// </summary>
        internal Type[] BranchTypes { get; private set; }
        public object BranchData { get; private set; }
    }
}
