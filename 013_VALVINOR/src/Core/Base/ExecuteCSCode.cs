/*
 * Runs user-written C# text through Coder, optionally bounded by a timeout in seconds. Execute
 * hands StartExecuting to StartAction, which either calls it directly or runs it on a task raced
 * against a delay. StartExecuting splits the code into imported namespaces and body, merges those
 * namespaces with Coder's defaults, and executes the body against the activity's Context.
 */
using System;
using System.Linq;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Properties;
using System.Text.RegularExpressions;
using VALVINOR.Engine;
using System.Threading.Tasks;
using System.Threading;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Execute cs code class
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteCSCode_ScreenName), typeof(LocalizedStrings))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_ExecuteCSCode_Representation), typeof(LocalizedStrings))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteCSCode_Description), typeof(LocalizedStrings))]
    [Attributes.LocalizablePath(nameof(LocalizedStrings.Activities_ExecuteScript_Path), type: typeof(LocalizedStrings))]
    [Image(typeof(ExecuteCSCode), "VALVINOR.BaseActivities.Icons.execute_cs_code.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    [PathIndex(10, 150)]
    public class ExecuteCSCode : Activity
    {
        /// <summary>
        /// Matches, at a line start or after a semicolon, optional whitespace, a '~', then the
        /// shortest run of non-whitespace characters up to the next ';', as in "~System.IO;".
        /// </summary>
        private static readonly Regex FindNamespaces = new Regex(@"(?<=;|^)\s*~[^\s]+?;", RegexOptions.Multiline);
        private static readonly char CharNamespace = '~';
        private static readonly char CharEndRow = ';';

        [LocalizableScreenName(nameof(LocalizedStrings.Activities_ExecuteCSCode_CSCode_ScreenName), typeof(LocalizedStrings)), LocalizableDescription(nameof(LocalizedStrings.Activities_ExecuteCSCode_CSCode_Description), typeof(LocalizedStrings))]
        [IsRequired, IsCodeEditor]
        public string CSCode { get; set; }

        /// <summary>
        /// Gets or sets timeout
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.ExecuteCSCode_Timeout_ScreenName), typeof(LocalizedStrings))]
        [LocalizableDescription(nameof(LocalizedStrings.ExecuteCSCode_Timeout_Description), typeof(LocalizedStrings))]
        public int Timeout { get; set; }

        /// <summary>
        /// Run Activity
        /// </summary>
        public override void Execute(int? optionID)
        {
            StartAction(StartExecuting, Timeout);
        }

        private void StartExecuting()
        {
            var parseResult = UserCSharpCodeParser.Parse(CSCode);

            var usings = Coder.DefaultNamespaces.Concat(parseResult.ImportedNamespaces);

            Coder.ExecuteExpression(parseResult.TrimmedCSharpCode, usings, Context, null);
        }

        private void StartAction(Action action, int timeout)
        {
            // A Timeout of 0 runs the code synchronously on the calling thread with no time limit.
            if (timeout != 0)
            {
                var task = Task.Factory.StartNew(action, CancellationToken);
                // Timeout is in seconds, so 5 becomes a 5000 ms delay, and if the delay finishes
                // first a TimeoutException is thrown. A negative Timeout makes Task.Delay throw
                // ArgumentOutOfRangeException after the task has already been started.
                if (Task.WhenAny(task, Task.Delay(timeout * 1000, CancellationToken)).Result.Id != task.Id)
                    throw new TimeoutException(LocalizedStrings.ExecuteCSCode_Operation_Timeout);
                // Waits on the finished task so that an exception from the user code is rethrown
                // directly rather than wrapped in AggregateException.
                task.GetAwaiter().GetResult();
            }
            else
            {
                action();
            }
        }
    }
}
