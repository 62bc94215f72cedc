using System;
using System.Collections.Generic;
using System.Linq;

namespace VALVINOR.Logic
{
    /// <summary>Walks the steps of a script (depth first, in script order) to find steps by a criterion.</summary>
    public class ScriptWalker
    {
        private readonly Script _script;

        public ScriptWalker(Script script)
        {
            _script = script;
        }

        /// <summary>
        /// The steps under <paramref name="start"/> (the script's root when null) that meet <paramref name="criteria"/>;
        /// with <paramref name="recursive"/> the children's children too.
        /// </summary>
        public List<AbstractStep> FindAllStepsByCriteria(AbstractStep? start, Func<AbstractStep, bool> criteria, bool recursive)
        {
            return Walk(start ?? _script.RootStep, recursive).Where(criteria).ToList();
        }

        private static IEnumerable<AbstractStep> Walk(AbstractStep step, bool recursive)
        {
            foreach (var child in step.Childs)
            {
                yield return child;
                if (recursive)
                {
                    foreach (var nested in Walk(child, true))
                    {
                        yield return nested;
                    }
                }
            }
        }
    }
}
