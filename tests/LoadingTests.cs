/*
 * Starts a stage and checks two things. First, the mod's loading has hooked exactly the listed
 * host methods, each entry giving a type and method, a number in brackets and the kind of patch.
 * Second, the host reports no error files.
 */
using Xunit;

public class LoadingTests
{
    [Fact]
    public void LoadingAppliesEveryPatchOnTheTranspilerPathWithoutErrorFiles()
    {
        TestHost.StartStage();

        // Assert.Equal compares the sequences item by item, so DescribePatches must give these
        // entries in this order with the same text. As listed, they run in ordinal order.
        Assert.Equal(new[]
        {
            "AgentModel.FinishManage(0): prefix",
            "BinahCoreScript.MakeOverload(0): transpiler",
            "BossEggBase.ActivateSkill(0): transpiler",
            "CommandWindow.WorkAllocateRegion.OnObserved(1): postfix",
            "CreatureInfo.CreatureInfoCodex.OnOeverlayEnter(1): postfix",
            "CreatureInfo.CreatureInfoCodexSlot.Init(1): postfix",
            "CreatureInfo.CreatureInfoStatRoot.Initialize(0): postfix",
            "CreatureInfo.CreatureInfoStatRoot.Initialize(1): postfix",
            "CreatureModel.ActivateOverload(3): prefix",
            "CreatureModel.AddCreatureSuccessCube(1): prefix",
            "CreatureOverloadManager.ActivateOverload(0): prefix",
            "CreatureOverloadManager.ActivateOverload(7): transpiler",
            "CreatureOverloadManager.AddOverloadGague(0): prefix",
            "FixerBlack.OnDeadSceneEffect(0): transpiler",
            "IsolateRoom.SetOverloadAlarmColor(1): prefix",
            "IsolateRoom.SetRiskLevel(0): prefix",
            "SefiraPanel.CreaturePortrait.UpdateCheck(0): postfix",
            "UseSkill.OnEnterRoom(0): prefix",
        }, Host.DescribePatches());
        Assert.Empty(Host.ErrorFiles());
    }
}
