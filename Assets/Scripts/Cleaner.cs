using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Cleaner
{
    const int maxFiles = 200; // 200 is plenty (i think)
    const int deleteFiles = 50;

    public static void Clean()
    {
        string directory = Path.Combine(Application.persistentDataPath, "backups");

        if (!Directory.Exists(directory))
            return;

        try
        {
            var oldFiles = new DirectoryInfo(directory);

            // Get the files that match our pattern
            List<FileInfo> filesFound = new List<FileInfo>();
            foreach (FileInfo file in oldFiles.GetFiles())
            {
                if (file.Extension != ".miremex")
                    continue;

                filesFound.Add(file);
                // Scanning stops after 501 matches, so beyond that only the scanned files are
                // sorted and pruned.
                if (filesFound.Count > 500)
                    break; // we don't care anymore, we'll know that the folder is filthy at this point
            }

            if (filesFound.Count < maxFiles) // not so many files yet
                return;

            // Sort them by oldest modified
            filesFound.Sort((a, b) => a.LastWriteTime.CompareTo(b.LastWriteTime));

            // Delete the n oldest files
            for (int i = 0; i < Mathf.Min(deleteFiles, filesFound.Count - maxFiles); i++)
            {
                // Deletes at most 50 per call and never goes below 200: 230 files deletes 30, 300
                // deletes 50.
                filesFound[i].Delete();
            }
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed rather than rethrown.
            Debug.LogError(e);
        }
    }
}
