using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Valvavel.Utils.Tools
{
    public static class Files
    {
        public static void AllowAllUsersAccess(FileInfo file)
        {
            try
            {
                // Lets refresh the FileInfo object, ensure we've got the latest
                // file attributes.
                file.Refresh();
                // Does the file exist ?
                if (file.Exists)
                {
                    // Get the current file attributes for the file
                    // (or folder)
                    FileSecurity acl = File.GetAccessControl(file.FullName);
                    // Setup a new access control rule for the built-in Users group, full
                    // control
                    FileSystemAccessRule everyone = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                      FileSystemRights.FullControl, AccessControlType.Allow);
                    // Modify the existing FileSecurity object
                    acl.SetAccessRule(everyone);
                    // Finally, update the file on the file system.
                    File.SetAccessControl(file.FullName, acl);
                }
            }
            catch
            {

            }
        }

        public static void AllowAllUsersAccess(DirectoryInfo fsi)
        {
            fsi.Refresh();
            if (fsi.Exists)
            {
                try
                {
                    string folderName = fsi.FullName;

                    SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                    FileSystemAccessRule everyone = new FileSystemAccessRule(sid,
                          FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);

                    DirectoryInfo infos = new DirectoryInfo(folderName);
                    DirectorySecurity sec = infos.GetAccessControl(AccessControlSections.Access);

                    bool flag;
                    sec.ModifyAccessRule(AccessControlModification.Set, everyone, out flag);

                    if (!flag)
                    {
                        throw new InvalidOperationException("Failed to give full-control permission to all users for path " + folderName);
                    }
                    FileSystemAccessRule inher = new FileSystemAccessRule(sid,
                          FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);

                    bool flagInherit;
                    sec.ModifyAccessRule(AccessControlModification.Add, inher, out flagInherit);

                    if (!flagInherit)
                    {
                        throw new InvalidOperationException("Failed to give full-control permission inheritance to all users for " + folderName);
                    }
                    infos.SetAccessControl(sec);
                }
                catch (PlatformNotSupportedException)
                {
                    // Mono has no access control lists; the folder keeps its permissions.
                }

            }
        }

        public static bool IsSubfolder(string parentPath, string childPath)
        {
            var parentUri = new Uri(parentPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar);
            var child = new DirectoryInfo(childPath);

            for (var dir = child; dir != null; dir = dir.Parent)
            {
                if (new Uri(dir.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar) == parentUri)
                {
                    return true;
                }
            }

            return false;
        }

        public static void ForceDeleteDirectory(FileSystemInfo fsi)
        {
            if (fsi.Exists)
            {
                // Turn off the Read-only, hidden or other attributes that may have been set
                fsi.Attributes = FileAttributes.Normal;

                // If this is a directory, determine if we have to care about this item being a directory 
                if (fsi is DirectoryInfo di)
                {
                    // Enumerate the entire structure onlt dynamic collections can take advantage of 
                    foreach (var fsinfo in di.GetFileSystemInfos())
                        ForceDeleteDirectory(fsinfo);

                }
                // Finally once done deal with wiping the top level items out
                fsi.Delete();
            }
        }


        public static void DeleteFileSystemInfo(FileSystemInfo fsi, bool keepRootFolder = false)
        {
            // Turn off the Read-only, hidden or other attributes that may have been set
            fsi.Attributes = FileAttributes.Normal;

            // If this is a directory, determine if we have to care about this item being a directory 
            var di = fsi as DirectoryInfo;
            if (di != null)
            {
                // Enumerate the entire structure onlt dynamic collections can take advantage of 
                foreach (var fsinfo in di.GetFileSystemInfos())
                {
                    try
                    {
                        DeleteFileSystemInfo(fsinfo);
                    }
                    catch
                    {
                    } // .. try catch eat it or take other action .. 
                }
            }

            //In the case we do not want to delete the root directory
            if (keepRootFolder)
                return;

            // Once done deal with wiping the top level items out
            try
            {
                fsi.Delete();
            }
            catch (Exception ex)
            {
            }
        }


        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }
    }
}
