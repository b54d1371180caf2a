/*
 * Creates, renames, deletes and pins Explorer shortcuts for mounted drives in the user's Desktop
 * and Links folders. Shortcuts are identified by their description rather than their file name.
 * Create skips the work when a link with the same target and description already exists, and
 * DeleteFromFolder reads every .lnk in a folder through the Shell.Application COM object and
 * deletes those whose description matches. Links are written through the IShellLink and
 * IPersistFile COM interfaces, and most failures are logged rather than thrown.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using File = System.IO.File;
using Shell32;
using System.Reflection;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using norvenor.DesktopApp.Common;

namespace norvenor.DesktopApp.ServiceWrapper
{
    class Shortcut
    {
        #region Private Properties

        private static string DESKTOP_FOLDER
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }

        private static string FAVORITES_FOLDER
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"Links");
            }
        }

        private static string MY_COMPUTER
        {
            get
            {
                // This PC is a virtual folder with no file system path: the shell names it by its
                // class id.
                return "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
            }
        }

        #endregion Private Properties

        #region Public Functions

        public static void CreateOnDesktop(string name, string targetPath, string description, string iconPath)
        {
            // The label becomes the file name, so when a device's label changes this file must be
            // renamed through RenameOnDesktop.
            string path = DESKTOP_FOLDER + @"\" + name + ".lnk";
            Create(path, targetPath, description, iconPath);
        }

        public static void CreateOnFavorites(string name, string targetPath, string description, string iconPath)
        {
            string path = FAVORITES_FOLDER + @"\" + name + ".lnk";
            Create(path, targetPath, description, iconPath);
        }

        public static void RenameOnDesktop(string oldName, string newName)
        {
            string oldPath = DESKTOP_FOLDER + @"\" + oldName + ".lnk";
            string newPath = DESKTOP_FOLDER + @"\" + newName + ".lnk";
            Rename(oldPath, newPath);
        }

        public static void RenameOnFavorites(string oldName, string newName)
        {
            string oldPath = FAVORITES_FOLDER + @"\" + oldName + ".lnk";
            string newPath = FAVORITES_FOLDER + @"\" + newName + ".lnk";
            Rename(oldPath, newPath);
        }

        /// <summary>
        /// File.Move fails when the new name already exists or the old file is missing. Either
        /// error is logged, and the old link stays as it was.
        /// </summary>
        private static void Rename(string oldFile, string newFile)
        {
            try
            {
                System.IO.File.Move(oldFile, newFile);
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error renaming shortcut.");
            }
        }

        public static void DeleteFromDesktop(string description, bool exactMatch)
        {
            DeleteFromFolder(DESKTOP_FOLDER, description, exactMatch);
        }

        public static void DeleteFromFavorites(string description, bool exactMatch)
        {
            DeleteFromFolder(FAVORITES_FOLDER, description, exactMatch);
        }

        /// <summary>
        /// Each link is opened through the shell to read its description, so the cost grows with
        /// the number of .lnk files. The shell is told the folder changed after the scan, even when
        /// nothing was deleted. With exactMatch false, a substring of the description is enough.
        /// </summary>
        private static void DeleteFromFolder(string folderPath, string description, bool exactMatch)
        {
            DirectoryInfo folder = new DirectoryInfo(folderPath);
            if(!folder.Exists)
            {
                return;
            }
            FileInfo[] files = folder.GetFiles("*.lnk");
            foreach (FileInfo file in files)
            {
                if (IsDriveShortcut(file.FullName, description, exactMatch))
                {
                    Delete(file.FullName);
                }
            }
            Common.Notifier.NotifyShellChange(folderPath);
        }

        /// <summary>
        /// Looks in This PC for an item whose display name contains "(Z:)" and invokes the verb
        /// whose name is exactly "Pin to Quick access". When nothing matches, nothing happens.
        /// </summary>
        public static void PinDriveToQuickAccess(string driveLetter)
        {
            try
            {
                var shell = GetShell32NameSpaceFolder(MY_COMPUTER);
                Shell32.FolderItems items = shell.Items();
                foreach (Shell32.FolderItem item in items)
                {
                    if (item.Name.Contains("(" + driveLetter + ")"))
                    {
                        foreach (Shell32.FolderItemVerb verb in item.Verbs())
                        {
                            if (verb.Name == "Pin to Quick access")
                            {
                                verb.DoIt();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error pinning drive to Quick Access");
            }
        }

        #endregion Public Functions

        #region Private Functions

        /// <summary>
        /// An existing link with the same target path and description is left untouched, so
        /// repeated mount scans do not rewrite files. Otherwise any old file of that name is
        /// deleted and a new link is saved. iconLocation has the form "file,index", e.g.
        /// "&lt;exe&gt;,5" sets icon 5 of that file, and an empty value sets no icon.
        /// </summary>
        private static void Create(string linkFile, string targetPath, string description, string iconLocation)
        {
            if (ShortcutExists(linkFile, targetPath, description))
            {
                return;
            }
            Delete(linkFile);
            try
            {
                IShellLink link = (IShellLink)new ShellLink();
                link.SetPath(targetPath);
                link.SetWorkingDirectory(Path.GetDirectoryName(targetPath));
                link.SetDescription(description);
                if (!string.IsNullOrEmpty(iconLocation))
                {
                    string[] icon = iconLocation.Split(',');
                    if (!string.IsNullOrEmpty(icon[0]) && !string.IsNullOrEmpty(icon[1]))
                    {
                        link.SetIconLocation(icon[0], Convert.ToInt32(icon[1]));
                    }
                }
                IPersistFile file = (IPersistFile)link;
                file.Save(linkFile, true);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Failed to create shortcut.");
            }
        }

        /// <summary>
        /// File.Delete does nothing for a missing file, which is why Create can call this without
        /// checking first. Only IOException is caught here.
        /// </summary>
        private static void Delete(string linkFile)
        {
            try
            {
                File.Delete(linkFile);
            }
            catch(IOException e)
            {
                Logger.GetLogger().Error(e, "Error deleting shortcut.");
            }
        }

        private static Boolean IsDriveShortcut(string linkFile, string description, bool exactMatch)
        {
            var shortcut = GetShortcutTarget(linkFile);
            if (shortcut == null)
            {
                return false;
            }
            if (!exactMatch)
            {
                return shortcut.Description.Contains(description);
            }
            return description == shortcut.Description;
        }

        private static Boolean ShortcutExists(string linkFile, string targetPath, string description)
        {
            var shortcut = GetShortcutTarget(linkFile);
            if (shortcut == null)
            {
                return false;
            }
            return shortcut.Target.Path == targetPath && description == shortcut.Description;
        }

        /// <summary>
        /// Returns null when the shell cannot parse the folder or file, or when the item is not a
        /// link (the failed cast is caught), so callers treat unreadable links as non-matches.
        /// </summary>
        private static ShellLinkObject GetShortcutTarget(string shortcutFilename)
        {
            string folder = Path.GetDirectoryName(shortcutFilename);
            string file = Path.GetFileName(shortcutFilename);
            try
            {
                new Shell32.ShellClass();
                var objFolder = GetShell32NameSpaceFolder(folder);
                Shell32.FolderItem item = objFolder.ParseName(file);
                if (item != null)
                {
                    return (Shell32.ShellLinkObject)item.GetLink;
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error getting shortcut target.");
            }
            return null;
        }

        /// <summary>
        /// Late-binds Shell.Application from its ProgID and calls NameSpace, which accepts either a
        /// folder path or a shell name such as MY_COMPUTER's class id.
        /// </summary>
        private static Shell32.Folder GetShell32NameSpaceFolder(Object folder)
        {
            Type shellAppType = Type.GetTypeFromProgID("Shell.Application");
            Object shell = Activator.CreateInstance(shellAppType);
            return (Shell32.Folder)shellAppType.InvokeMember("NameSpace",
                BindingFlags.InvokeMethod, null, shell, new object[] { folder });
        }

        #endregion Private Functions
    }
}
