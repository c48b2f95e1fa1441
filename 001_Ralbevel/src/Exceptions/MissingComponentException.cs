using System;

namespace Ralbevel.Exceptions
{
    /// <summary>
    /// A file or component the program needs is not there. The message names the component and,
    /// where one is given, the action offered.
    /// </summary>
    public class MissingComponentException : Exception
    {
        public MissingComponentException(string component)
            : base(string.Format("Missing component: {0}", component))
        {
        }

        public MissingComponentException(string component, ActionType action)
            : base(string.Format("Missing component: {0} ({1})", component, action))
        {
        }
    }
}
