using System;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Represents the changes of an accessible element property changes events.
    /// </summary>
    /// <typeparam name="TProperties">The type of the event data.</typeparam>
    internal class PropertyChanges<TProperties>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChanges{TProperties}"/> class.
        /// </summary>
        /// <param name="properties">The data of the event.</param>
        /// <param name="invalidated">The invalidated properties of the event.</param>
        /// <param name="changed">The changed property of the event.</param>
        public PropertyChanges(TProperties properties, string[] invalidated, string[] changed)
        {
            // Both arrays are stored as passed. A null array makes HasChanged or IsInvalidated
            // throw, because Array.IndexOf rejects a null array.
            Properties = properties;
            Invalidated = invalidated;
            Changed = changed;
        }

        public TProperties Properties { get;}

        public string[] Invalidated { get; }

        public string[] Changed { get; }

        /// <summary>
        /// Determines if the specified property has changed.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>
        /// <c>true</c> if the specified property has changed; otherwise, <c>false</c>.
        /// </returns>
        public bool HasChanged(string property)
            => Array.IndexOf(Changed, property) != -1;

        /// <summary>
        /// Determines if the specified property has invalidated.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>
        /// <c>true</c> if the specified property has invalidated; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInvalidated(string property)
            => Array.IndexOf(Invalidated, property) != -1;
    }
}
