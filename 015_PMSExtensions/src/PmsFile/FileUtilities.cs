/*
 * Sets or clears the read-only attribute on one file, or on all files of a directory and
 * optionally of every subdirectory. It also grants the Everyone group modify-level rights on a
 * directory. A missing file or directory makes each method return quietly, while failures when
 * changing attributes or permissions propagate.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PMSExtensions.PmsFile;

public static class FileUtilities
{
    private static void RemoveReadOnly(string filePath)
    {
        // Only the read-only bit is masked and other attributes are kept, so ReadOnly|Archive
        // becomes Archive.
        File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.ReadOnly);
    }

    public static void RemoveReadOnlyFile(string filePath)
    {
        if (!File.Exists(filePath)) return;
        RemoveReadOnly(filePath);
    }

    public static void RemoveReadOnlyAllFileInDirectory(string directory, bool isNested)
    {
        if (!Directory.Exists(directory)) return;
        foreach (var file in Directory.GetFiles(directory)) RemoveReadOnly(file);
        if (!isNested) return;
        // Only files change, not the directories themselves. Each subdirectory is handled
        // depth-first, with recursion left on.
        foreach (var dir in Directory.GetDirectories(directory)) RemoveReadOnlyAllFileInDirectory(dir, true);
    }

    private static void AddReadOnly(string filePath)
    {
        File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.ReadOnly);
    }

    public static void AddReadOnlyFile(string filePath)
    {
        if (!File.Exists(filePath)) return;
        AddReadOnly(filePath);
    }

    public static void AddReadOnlyAllFileInDirectory(string directory, bool isNested)
    {
        if (!Directory.Exists(directory)) return;
        foreach (var file in Directory.GetFiles(directory)) AddReadOnly(file);
        if (!isNested) return;
        foreach (var dir in Directory.GetDirectories(directory)) AddReadOnlyAllFileInDirectory(dir, true);
    }

    public static void AddEveryOneModifyToDirectory(string directory)
    {
        if (!Directory.Exists(directory)) return;
        var dirAcl = Directory.GetAccessControl(directory);

        var account = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        // The container and object inheritance flags make subfolders and files below the directory
        // inherit the rule.
        dirAcl.AddAccessRule(new FileSystemAccessRule(account,
            FileSystemRights.Traverse |
            FileSystemRights.ReadAndExecute |
            FileSystemRights.Write |
            FileSystemRights.Read |
            FileSystemRights.Modify |
            FileSystemRights.Synchronize,
            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
            PropagationFlags.None,
            AccessControlType.Allow));
        // The rule takes effect only when the changed ACL is written back here.
        Directory.SetAccessControl(directory, dirAcl);
    }
}
