/*
 * Joins the messages of an exception and its inner exceptions, outermost first, with " --> "; for
 * example, A wrapping B gives "A --> B".
 */
using System;

namespace VALVINOR.Engine.Helper
{
    public static class ExceptionExtensions
    {
        public static string GetFullMessage(this Exception ex)
        {
            if (ex.InnerException != null)
            {
                return ex.Message + " --> " + GetFullMessage(ex.InnerException);
            }
            return ex.Message;
        }
    }
}
