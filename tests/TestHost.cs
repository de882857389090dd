using System;
using System.IO;
using Xunit;

// The mod's patches and the game's singletons are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestHost
{
    // Loads the mod once for the run and gives each test a new facility at the start of a stage.
    public static Facility StartStage()
    {
        Host.LoadMod(Path.Combine(Path.GetTempPath(), "imagsky-tests-" + Guid.NewGuid().ToString("N")));
        Facility facility = Host.BuildFacility();
        Host.StartStage(facility);
        return facility;
    }
}
