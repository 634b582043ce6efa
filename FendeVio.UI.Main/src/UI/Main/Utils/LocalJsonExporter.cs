/*
 * Debug helpers that serialize objects to indented JSON with Newtonsoft.Json. One method writes a
 * single object to the desktop. The other writes two objects to fixed temp files and opens them in
 * a VS Code diff.
 */
using Newtonsoft.Json;
using FendeVio.Core.Infrastructure.Diagnostics;
using System;
using System.Diagnostics;
using System.IO;

namespace FendeVio.UI.Main.Utils;
public static class LocalJsonExporter
{
    public static void ExportObjectToJsonFile(object obj, string fileName)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("File name cannot be null or whitespace.", nameof(fileName));
        }

        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string filePath = Path.Combine(desktopPath, fileName);

        // An extension is added only when the name has none, so "dump" becomes "dump.json" while
        // "dump.txt" keeps its own; an existing file is overwritten.
        if (!Path.HasExtension(filePath))
        {
            filePath += ".json";
        }

        // Reference loops are not ignored here, so a cyclic object graph makes Newtonsoft throw
        // instead of writing the file.
        string jsonString = JsonConvert.SerializeObject(obj, Formatting.Indented);
        File.WriteAllText(filePath, jsonString);
    }
    public static void CompareObjectsInVsCode(object obj1, object obj2)
    {
        try
        {
            if (obj1 == null)
            {
                throw new ArgumentNullException(nameof(obj1));
            }
            if (obj2 == null)
            {
                throw new ArgumentNullException(nameof(obj2));
            }

            // Serialize objects to JSON strings
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            // With loop handling set to Ignore, a property that refers back to an object already
            // being serialized is left out instead of throwing.
            string json1 = JsonConvert.SerializeObject(obj1, Formatting.Indented, settings);
            string json2 = JsonConvert.SerializeObject(obj2, Formatting.Indented, settings);

            // Write JSON strings to temporary files
            string tempPath = Path.GetTempPath();
            // Names are fixed, so each call overwrites the previous pair of temp files.
            string filePath1 = Path.Combine(tempPath, "Object1.json");
            string filePath2 = Path.Combine(tempPath, "Object2.json");
            File.WriteAllText(filePath1, json1);
            File.WriteAllText(filePath2, json2);

            // Start VS Code to compare the two files
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "code", // Assumes `code` is in your PATH
                Arguments = $"--diff \"{filePath1}\" \"{filePath2}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // The method returns as soon as the process starts and does not wait for the editor.
            Process? process = Process.Start(startInfo);
            if (process == null)
            {
                throw new InvalidOperationException("Failed to start VS Code. Ensure that VS Code is installed and that the 'code' command is available in your PATH.");
            }
        }
        catch (Exception ex)
        {
            // Every failure in the try block, including the null-argument checks, is wrapped in a
            // plain Exception; only an out-of-memory error gets its own message and a trace entry.
            if (ex is OutOfMemoryException memEx)
            {
                DebugTracer.Write(DebugCategory.FromVendor, $"Object was too large to export. Possibly because of reflection or large base class information.");
                throw new Exception($"Object was too large to export. Possibly because of reflection or large base class information.", ex);
            }
            throw new Exception("An error occurred while exporting the object to a JSON file.", ex);
        }
    }
}
