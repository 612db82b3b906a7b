/*
 * Runs the ClassEveryone method named by the first argument on the path in the second and prints
 * the bool it returns; other input prints usage and exits with 1.
 */
using System;
using DeleteEveryone;

namespace Example
{
    /// <summary>
    /// Calls one method of ClassEveryone on a path and prints what it returned.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: Example.exe &lt;DeleteAccessEveryone|DeleteEveryoneWrite|AddDirectoryUsersWrite&gt; &lt;path&gt;
        /// </summary>
        public static int Main(string[] args)
        {
            ClassEveryone everyone = new ClassEveryone();
            // With any count but two, method is null and falls to the default case, so args[1] is
            // never read.
            string method = args.Length == 2 ? args[0] : null;
            bool result;

            switch (method)
            {
                case "DeleteAccessEveryone":
                    result = everyone.DeleteAccessEveryone(args[1]);
                    break;
                case "DeleteEveryoneWrite":
                    result = everyone.DeleteEveryoneWrite(args[1]);
                    break;
                case "AddDirectoryUsersWrite":
                    result = everyone.AddDirectoryUsersWrite(args[1]);
                    break;
                default:
                    Console.Error.WriteLine("usage: Example.exe <DeleteAccessEveryone|DeleteEveryoneWrite|AddDirectoryUsersWrite> <path>");
                    return 1;
            }

            // Exit code 0 means only that a method ran; a false result still exits with 0.
            Console.WriteLine(result);
            return 0;
        }
    }
}
