/*
 * Declares two empty internal marker attributes, both marked Obsolete, so every use raises an
 * obsolete warning.
 */
using System;

namespace VALVINOR.Core
{
    [Obsolete("Больше не служит меткой для сторонних инструментов.")]
    internal class MagicAttribute : Attribute
    {
    }

    [Obsolete("Больше не служит меткой для сторонних инструментов.")]
    internal class NoMagicAttribute : Attribute
    {
    }
}
