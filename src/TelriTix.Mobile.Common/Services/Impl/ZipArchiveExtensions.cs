/*
 * Adds an overwrite option to zip extraction. Without it the standard ExtractToDirectory runs;
 * with it, each entry is resolved against the destination, checked to stay inside it, and written
 * over any existing file.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace TelriTix.Mobile.Common.Services.Impl
{
    public static class ZipArchiveExtensions
    {
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            // The trailing separator makes the prefix check exact: root /docs/SyncData/ rejects
            // /docs/SyncDataOld/x, which a bare /docs/SyncData would accept.
            string destinationRoot = Path.GetFullPath(Path.Combine(destinationDirectoryName, "."));
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                destinationRoot += Path.DirectorySeparatorChar;

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                string completeFileName = Path.GetFullPath(Path.Combine(destinationDirectoryName, file.FullName));
                // An entry such as ../x resolves outside the root and throws, and entries
                // extracted before it stay in place.
                if (!completeFileName.StartsWith(destinationRoot, StringComparison.Ordinal))
                    throw new IOException("Zip entry '" + file.FullName + "' lies outside the destination directory.");

                string directory = Path.GetDirectoryName(completeFileName);

                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Entries with an empty Name are folder entries such as images/, so they only get
                // their directory created.
                if (file.Name != "")
                    file.ExtractToFile(completeFileName, true);
            }
        }
    }
}
