// Stand-in for Windows file security, compiled in only off Windows, where Mono cannot read or
// write a path's security descriptor and leaves FileSecurity.RemoveAccessRule unimplemented.
// It keeps two accounts' rules in the path's Unix mode, as Linux holds what Windows keeps in
// an ACL: Everyone in the "other" bits, BUILTIN\Users in the "group" bits; r is Read, w Write,
// x ExecuteFile; the owner bits stay. In namespace DeleteEveryone these types come before
// those of System.IO and System.Security.AccessControl, so ClassEveryone compiles unchanged.

using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Mono.Unix;

namespace DeleteEveryone
{
    /// <summary>
    /// Maps the rules of Everyone and BUILTIN\Users to and from a path's Unix mode.
    /// </summary>
    internal static class UnixAcl
    {
        private static readonly SecurityIdentifier[] Accounts =
        {
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)
        };

        // Where each account's three bits stand in the mode: "other", then "group".
        private static readonly int[] Shifts = { 0, 3 };

        /// <summary>
        /// Adds one explicit Allow rule for each account whose bits are not all clear on path;
        /// throws where path does not exist.
        /// </summary>
        public static T Read<T>(string path, T security) where T : FileSystemSecurity
        {
            int mode = (int)UnixFileSystemInfo.GetFileSystemEntry(path).FileAccessPermissions;
            for (int i = 0; i < Accounts.Length; i++)
            {
                int bits = mode >> Shifts[i];
                FileSystemRights rights = ((bits & 4) != 0 ? FileSystemRights.Read : 0)
                    | ((bits & 2) != 0 ? FileSystemRights.Write : 0)
                    | ((bits & 1) != 0 ? FileSystemRights.ExecuteFile : 0);
                if (rights != 0)
                {
                    security.AddAccessRule(new FileSystemAccessRule(Accounts[i], rights, AccessControlType.Allow));
                }
            }
            return security;
        }

        /// <summary>
        /// Writes the rights of each account's Allow rules to path's mode.
        /// </summary>
        public static void Write(string path, FileSystemSecurity security)
        {
            UnixFileSystemInfo entry = UnixFileSystemInfo.GetFileSystemEntry(path);
            int mode = (int)entry.FileAccessPermissions;
            for (int i = 0; i < Accounts.Length; i++)
            {
                FileSystemRights rights = 0;
                foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    if (rule.AccessControlType == AccessControlType.Allow && rule.IdentityReference.Equals(Accounts[i]))
                    {
                        rights |= rule.FileSystemRights;
                    }
                }
                int bits = ((rights & FileSystemRights.ReadData) != 0 ? 4 : 0)
                    | ((rights & FileSystemRights.WriteData) != 0 ? 2 : 0)
                    | ((rights & FileSystemRights.ExecuteFile) != 0 ? 1 : 0);
                mode = (mode & ~(7 << Shifts[i])) | (bits << Shifts[i]);
            }
            entry.FileAccessPermissions = (FileAccessPermissions)mode;
        }
    }

    /// <summary>
    /// Stands in for System.IO.Directory's access control.
    /// </summary>
    internal static class Directory
    {
        /// <summary>
        /// Reads the folder's rules from its mode.
        /// </summary>
        public static DirectorySecurity GetAccessControl(string path)
        {
            return UnixAcl.Read(path, new DirectorySecurity());
        }

        /// <summary>
        /// Writes the folder's rules to its mode.
        /// </summary>
        public static void SetAccessControl(string path, DirectorySecurity directorySecurity)
        {
            UnixAcl.Write(path, directorySecurity);
        }
    }

    /// <summary>
    /// Stands in for System.IO.DirectoryInfo's access control; the mode holds no other section.
    /// </summary>
    internal class DirectoryInfo
    {
        private readonly string path;

        /// <summary>
        /// Names the folder.
        /// </summary>
        public DirectoryInfo(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads the folder's rules from its mode.
        /// </summary>
        public DirectorySecurity GetAccessControl(AccessControlSections includeSections)
        {
            return Directory.GetAccessControl(path);
        }

        /// <summary>
        /// Writes the folder's rules to its mode.
        /// </summary>
        public void SetAccessControl(DirectorySecurity directorySecurity)
        {
            Directory.SetAccessControl(path, directorySecurity);
        }
    }

    /// <summary>
    /// Stands in for System.IO.FileInfo's access control; the mode holds no other section.
    /// </summary>
    internal class FileInfo
    {
        private readonly string path;

        /// <summary>
        /// Names the file.
        /// </summary>
        public FileInfo(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads the file's rules from its mode.
        /// </summary>
        public FileSecurity GetAccessControl(AccessControlSections includeSections)
        {
            return new FileSecurity(UnixAcl.Read(path, new System.Security.AccessControl.FileSecurity()));
        }

        /// <summary>
        /// Writes the file's rules to its mode.
        /// </summary>
        public void SetAccessControl(FileSecurity fileSecurity)
        {
            UnixAcl.Write(path, fileSecurity.MonoSecurity);
        }
    }

    /// <summary>
    /// Holds Mono's FileSecurity, whose RemoveAccessRule throws NotImplementedException.
    /// </summary>
    internal class FileSecurity
    {
        /// <summary>
        /// Mono's descriptor, which holds the rules.
        /// </summary>
        public readonly System.Security.AccessControl.FileSecurity MonoSecurity;

        /// <summary>
        /// Wraps Mono's descriptor.
        /// </summary>
        public FileSecurity(System.Security.AccessControl.FileSecurity monoSecurity)
        {
            MonoSecurity = monoSecurity;
        }

        /// <summary>
        /// Hands on to Mono's descriptor.
        /// </summary>
        public AuthorizationRuleCollection GetAccessRules(bool includeExplicit, bool includeInherited, Type targetType)
        {
            return MonoSecurity.GetAccessRules(includeExplicit, includeInherited, targetType);
        }

        /// <summary>
        /// Hands on to Mono's descriptor.
        /// </summary>
        public void SetAccessRuleProtection(bool isProtected, bool preserveInheritance)
        {
            MonoSecurity.SetAccessRuleProtection(isProtected, preserveInheritance);
        }

        /// <summary>
        /// Takes the rule's rights out of the account's explicit rules of the same type and
        /// keeps their other rights, as Windows does; a rule left with no rights goes.
        /// </summary>
        public void RemoveAccessRule(FileSystemAccessRule rule)
        {
            SecurityIdentifier account = (SecurityIdentifier)rule.IdentityReference.Translate(typeof(SecurityIdentifier));
            AuthorizationRuleCollection held = MonoSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier));

            // Mono can drop all of an account's rules but not part of one, so all go and what
            // is left of each comes back.
            MonoSecurity.PurgeAccessRules(account);
            foreach (FileSystemAccessRule old in held)
            {
                FileSystemRights rights = old.FileSystemRights;
                if (old.AccessControlType == rule.AccessControlType)
                {
                    rights &= ~rule.FileSystemRights;
                }
                if (old.IdentityReference.Equals(account) && rights != 0)
                {
                    MonoSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, old.InheritanceFlags, old.PropagationFlags, old.AccessControlType));
                }
            }
        }
    }
}
