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

        Console.WriteLine("[Risk] 106236 while its first region is not observed:");
        Console.WriteLine(new RiskDisplays(facility.sky));
        facility.sky.observeInfo.OnObserveRegion(CreatureModel.regionName[0]);
        Console.WriteLine("[Risk] 106236 once its first region is observed:");
        Console.WriteLine(new RiskDisplays(facility.sky));
        facility.ordinary.observeInfo.OnObserveRegion(CreatureModel.regionName[0]);
        Console.WriteLine("[Risk] 100001, observed, keeps its own risk:");
        Console.WriteLine(new RiskDisplays(facility.ordinary));

        string[] errorFiles = Host.ErrorFiles();
        Console.WriteLine("[Loading] error files under BaseMods: " + (errorFiles.Length == 0 ? "none" : string.Join(", ", errorFiles)));
    }
}
