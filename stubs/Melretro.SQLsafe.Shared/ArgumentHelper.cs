// Stand-in for Melretro.SQLsafe.Shared, another product's shared assembly that can't be had here:
// only the members that Melretro.IO calls.
using System;

namespace Melretro.SQLsafe.Shared
{
    /// <summary>
    /// Argument checks that throw the framework's argument exceptions.
    /// </summary>
    public static class ArgumentHelper
    {
        public static void AssertNotNull(object argument, string argumentName)
        {
            if (argument == null)
                throw new ArgumentNullException(argumentName);
        }

        public static void AssertNotNullOrEmpty(string argument, string argumentName)
        {
            AssertNotNull(argument, argumentName);
            if (argument.Length == 0)
                throw new ArgumentException("The value must not be empty.", argumentName);
        }
    }
}
