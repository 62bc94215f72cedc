/*
 * Holds disposables in two lists by lifetime, one for a script and one for a project.
 * AddObjectToClose chooses the list from the AutoCloseMode. DisposeScriptsObjects disposes and
 * clears only the script list, so it can run after each script. DisposeAllObjects disposes both
 * lists but clears neither, so calling it twice disposes every object twice.
 */
using VALVINOR.Enums;
using System;
using System.Collections.Generic;

namespace VALVINOR.Engine.AutoClose
{
    internal class ObjectsToDisposeAfterWork
    {
        public ObjectsToDisposeAfterWork()
        {
            _objectsToReleasedWhenFinishScript = new List<IDisposable>();
            _objectsToReleasedWhenFinishProject = new List<IDisposable>();
        }

        private readonly List<IDisposable> _objectsToReleasedWhenFinishScript;
        private readonly List<IDisposable> _objectsToReleasedWhenFinishProject;

        /// <summary>
        /// Exposes the live list, so later additions show through it.
        /// </summary>
        public IEnumerable<IDisposable> CloseWhenFinishProject => _objectsToReleasedWhenFinishProject;
        public void AddRangeToCloseWhenFinishProject(IEnumerable<IDisposable> collectionToAdd)
        {
            _objectsToReleasedWhenFinishProject.AddRange(collectionToAdd);
        }

        /// <summary>
        /// Any mode other than AfterScript or AfterProject leaves the object untracked and it is
        /// never disposed here.
        /// </summary>
        public void AddObjectToClose(IDisposable objectToClose, AutoCloseMode autoCloseMode)
        {
            if (autoCloseMode == AutoCloseMode.AfterScript)
            {
                _objectsToReleasedWhenFinishScript.Add(objectToClose);
            }
            else if (autoCloseMode == AutoCloseMode.AfterProject)
            {
                _objectsToReleasedWhenFinishProject.Add(objectToClose);
            }
        }
        
        public void DisposeAllObjects()
        {
            DisposeElementsCollection(_objectsToReleasedWhenFinishScript);
            DisposeElementsCollection(_objectsToReleasedWhenFinishProject);
        }

        public void DisposeScriptsObjects()
        {
            DisposeElementsCollection(_objectsToReleasedWhenFinishScript);
            _objectsToReleasedWhenFinishScript.Clear();
        }

        /// <summary>
        /// Null entries are skipped. Any exception other than ObjectDisposedException propagates
        /// and leaves the rest of the collection undisposed.
        /// </summary>
        private void DisposeElementsCollection(IEnumerable<IDisposable> collection)
        {
            foreach (IDisposable objectToDispose in collection)
            {
                try
                {
                    objectToDispose?.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    //Disposing object finished earlier.                   
                }
            }
        }
    }
}
