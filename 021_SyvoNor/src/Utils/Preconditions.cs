using System;

namespace SyvoNor.Utils
{
    /// <summary>
    /// Argument and state checks. A failed check throws: ArgumentException for arguments,
    /// ArgumentNullException for nulls and InvalidOperationException for state. The message is
    /// formatted with string.Format when arguments are given.
    /// </summary>
    public static class Preconditions
    {
        public static void CheckArgument(bool expression)
        {
            if (!expression)
            {
                throw new ArgumentException();
            }
        }

        public static void CheckArgument(bool expression, object errorMessage)
        {
            if (!expression)
            {
                throw new ArgumentException(Convert.ToString(errorMessage));
            }
        }

        public static void CheckArgument(bool expression, string errorMessageTemplate, params object[] errorMessageArgs)
        {
            if (!expression)
            {
                throw new ArgumentException(Format(errorMessageTemplate, errorMessageArgs));
            }
        }

        public static void CheckState(bool expression)
        {
            if (!expression)
            {
                throw new InvalidOperationException();
            }
        }

        public static void CheckState(bool expression, object errorMessage)
        {
            if (!expression)
            {
                throw new InvalidOperationException(Convert.ToString(errorMessage));
            }
        }

        public static void CheckState(bool expression, string errorMessageTemplate, params object[] errorMessageArgs)
        {
            if (!expression)
            {
                throw new InvalidOperationException(Format(errorMessageTemplate, errorMessageArgs));
            }
        }

        public static T CheckNotNull<T>(T reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException();
            }
            return reference;
        }

        public static T CheckNotNull<T>(T reference, object errorMessage)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(null, Convert.ToString(errorMessage));
            }
            return reference;
        }

        public static T CheckNotNull<T>(T reference, string errorMessageTemplate, params object[] errorMessageArgs)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(null, Format(errorMessageTemplate, errorMessageArgs));
            }
            return reference;
        }

        /// <summary>
        /// Reports a state the caller never expects to reach.
        /// </summary>
        public static void InvalidState(string errorMessage)
        {
            throw new InvalidOperationException(errorMessage);
        }

        private static string Format(string template, object[] args)
        {
            if (template == null || args == null || args.Length == 0)
            {
                return template;
            }
            try
            {
                return string.Format(template, args);
            }
            catch (FormatException)
            {
                return template + " [" + string.Join(", ", args) + "]";
            }
        }
    }
}
