/*
 * Chooses the step class for an activity given as an instance, a type or a name. Comment gives a
 * CommentStep and anything else gives an ExecutableStep, which looks up and clones the activity.
 */
using System;
using VALVINOR.Core;
using VALVINOR.Core.Base;
namespace VALVINOR.Logic
{
    public static class StepFactory
    {
        public static AbstractStep Create(Activity activity)
        {
            if (activity is Comment)
                return new CommentStep();
            return new ExecutableStep(activity);
        }

        public static AbstractStep Create(Type activityType)
        {
            if (activityType == typeof(Comment))
                return new CommentStep();
            return new ExecutableStep(activityType);
        }

        public static AbstractStep Create(string activityName)
        {
            // The name is compared by exact ordinal equality with "Comment".
            if (activityName == "Comment")
                return new CommentStep();
            return new ExecutableStep(activityName);
        }
    }
}
