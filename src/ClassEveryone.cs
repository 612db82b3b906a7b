/*
 * Edits Windows access-control lists on disk paths: it strips every rule for the world account
 * from a directory, removes that account's Allow Write from a file, and grants the built-in Users
 * group inheritable Write on a directory. Each method turns a well-known SID into the account name
 * the system reports. It then loops: read the ACL, change it and write it back, and re-read to
 * check the result, giving up after five counted failures. Any exception becomes a false return,
 * so callers see only success or failure. No state is kept between methods or calls.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DeleteEveryone
{
    public class ClassEveryone
    {
        /// <summary>
        /// Everyone 删除权限
        /// </summary>
        /// <param name="fullPath">文件夹路径</param>
        public bool DeleteAccessEveryone(string fullPath)
        {
            try
            {
                bool remains = false;
                // Names are compared as strings, so the SID is translated first; matching then
                // works with whatever localized name the system uses for the world account.
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                NTAccount ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;
                int deadlock = 0;
                DirectorySecurity dirSecurity = Directory.GetAccessControl(fullPath);

                do
                {
                    dirSecurity = Directory.GetAccessControl(fullPath);
                    remains = false;
                    // The loop walks a rule collection read before any writes, so later
                    // reassignments of dirSecurity do not change which rules it visits.
                    foreach (FileSystemAccessRule de in dirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                    {
                        if (de.IdentityReference.Value.CompareTo(ntAccount.ToString()) == 0)
                        {
                            // Inherited rules cannot be removed directly; turning on protection
                            // and keeping the inherited rules copies them as explicit rules that
                            // the removal below can reach.
                            dirSecurity.SetAccessRuleProtection(true, true);
                            Directory.SetAccessControl(fullPath, dirSecurity);

                            // The ACL is re-read after the protection write so that the copied
                            // rules are present in the object passed to RemoveAccessRuleAll.
                            dirSecurity = Directory.GetAccessControl(fullPath);
                            // Removes every rule for this identity that has the same access type
                            // (Allow or Deny) as the matched rule, so Allow and Deny entries are
                            // cleared by separate matches.
                            dirSecurity.RemoveAccessRuleAll(de);
                            Directory.SetAccessControl(fullPath, dirSecurity);
                        }
                    }

                    // A fresh read checks the result, since writing can leave rules behind;
                    // remains stays true while any matching rule is left.
                    dirSecurity = Directory.GetAccessControl(fullPath);
                    foreach (FileSystemAccessRule de in dirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                    {
                        if (de.IdentityReference.Value.CompareTo(ntAccount.ToString()) == 0)
                        {
                            remains = true;
                            // deadlock counts each leftover matching rule, not each pass, so
                            // several leftovers in one pass can reach 5 sooner.
                            if (++deadlock == 5)
                            {
                                return false;
                            }
                        }
                    }

                } while (remains == true);

                // Reached only once a full re-read finds no rule at all for the world account.
                return true;
            }
            catch
            {
                // Failures such as a missing path, a translation error or denied access all
                // surface as false.
                return false;
            }
        }

        /// <summary>
        /// Everyone删除写权限
        /// </summary>
        /// <param name="filePath">文件全名</param>
        public bool DeleteEveryoneWrite(string filePath)
        {
            try
            {
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                NTAccount ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;
                int deadlock = 0;
                FileInfo info = new FileInfo(filePath);
                FileSecurity fileSecurity;

                do
                {
                    fileSecurity = info.GetAccessControl(AccessControlSections.All);
                    foreach (FileSystemAccessRule de in fileSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                    {
                        if (de.IdentityReference.Value.CompareTo(ntAccount.ToString()) == 0)
                        {
                            // As in DeleteAccessEveryone, protection first turns inherited rules
                            // into explicit ones that can be edited.
                            fileSecurity.SetAccessRuleProtection(true, true);
                            info.SetAccessControl(fileSecurity);
                            fileSecurity = info.GetAccessControl(AccessControlSections.All);
                            // Strips only the Write bits from the account's Allow rules. For
                            // example, Allow ReadAndExecute|Write becomes ReadAndExecute, and
                            // other rights stay in place.
                            fileSecurity.RemoveAccessRule(new FileSystemAccessRule(ntAccount, FileSystemRights.Write, AccessControlType.Allow));
                            info.SetAccessControl(fileSecurity);
                        }
                    }

                    fileSecurity = info.GetAccessControl(AccessControlSections.All);
                    bool remains = false;
                    foreach (FileSystemAccessRule de in fileSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                    {
                        // Success needs no Allow rule for the account to hold any Write bit, so
                        // remains turns true while one still does.
                        if (de.IdentityReference.Value.CompareTo(ntAccount.ToString()) == 0
                            && de.AccessControlType == AccessControlType.Allow
                            && ((de.FileSystemRights & FileSystemRights.Write) != 0))
                        {
                            remains = true;
                        }
                    }

                    if (remains == false)
                    {
                        return true;
                    }

                    // Here the counter counts passes, so there are at most five attempts.
                    deadlock++;
                } while (deadlock != 5);

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 给BUILTIN\\Users添加文件夹写权限
        /// </summary>
        /// <param name="dirPath">文件夹路径</param>
        public bool AddDirectoryUsersWrite(string dirPath)
        {
            try
            {
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                NTAccount ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;
                int deadlock = 0;
                DirectoryInfo info = new DirectoryInfo(dirPath);
                DirectorySecurity dirSecurity;

                do
                {
                    dirSecurity = info.GetAccessControl(AccessControlSections.All);
                    foreach (FileSystemAccessRule de in dirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                    {
                        // Write is only granted when the group already has some rule on the
                        // folder. If it has none, nothing is added and the method returns false
                        // after five passes.
                        if (de.IdentityReference.Value.CompareTo(ntAccount.ToString()) == 0)
                        {
                            //授予 Users 写权限
                            InheritanceFlags inheritanceFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                            FileSystemAccessRule rule =
                                new FileSystemAccessRule(ntAccount, FileSystemRights.Write, inheritanceFlags, PropagationFlags.None, AccessControlType.Allow);
                            bool modified;
                            // Add merges Write into a matching rule for the group when one exists;
                            // otherwise it appends a new rule.
                            dirSecurity.ModifyAccessRule(AccessControlModification.Add, rule, out modified);
                            info.SetAccessControl(dirSecurity);
                        }
                    }
                    dirSecurity = info.GetAccessControl(AccessControlSections.All);
                    foreach (FileSystemAccessRule de in dirSecurity.GetAccessRules(true, true, typeof(NTAccount)))
                    {
                        if (de.IdentityReference.Value.CompareTo(ntAccount.ToString()) == 0
                            && ((de.FileSystemRights & FileSystemRights.Write) != 0))
                        {
                            // Success is declared as soon as any rule for the group carries a
                            // Write bit.
                            return true;
                        }
                    }

                    deadlock++;
                } while (deadlock != 5);

                // Five passes ended without any rule for the group holding Write.
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
