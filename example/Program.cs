/*
 * Starts the host's part and prints what each of the mod's jobs did.
 */
using System;
using System.IO;

public static class Program
{
    public static void Main()
    {
        string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        Host.LoadMod(dataPath);
        Console.WriteLine("[Loading] new Harmony_Patch() patched these methods:");
        foreach (string line in Host.DescribePatches())
            Console.WriteLine("  " + line);

        Facility facility = Host.BuildFacility();
        Host.StartStage(facility);

        string[] errorFiles = Host.ErrorFiles();
        Console.WriteLine("[Loading] error files under BaseMods: " + (errorFiles.Length == 0 ? "none" : string.Join(", ", errorFiles)));
    }
}
