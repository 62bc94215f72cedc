/*
 * Adds no members to Exception, so a catch tells it apart only by its type.
 */
using System;

namespace VALVINOR.Engine.Exceptions
{
    internal class RobotCanceledException : Exception
    {
    }
}
