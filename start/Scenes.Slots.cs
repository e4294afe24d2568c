// The host's part of the "Slots" scene: the slot machine cabinet with its three reels (a strip of
// symbols each), the nine cells of its window, the paylines, the 3D buttons, the gold panel and the
// Spine coin falls and handle, as the scene file would hold them.
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Each reel's strip, top to bottom: the symbol ids of the combination table.</summary>
    private static readonly string[] SlotsStrip =
    {
        "symbol_seven", "symbol_bar1", "symbol_cherry", "symbol_bell", "symbol_bar2", "symbol_cherry", "symbol_bar3", "symbol_bell"
    };

    static partial void BuildSlots()
    {
        GameObject root = SceneKit.Root("SlotMachine");
        SlotMachine machine = SceneKit.Add<SlotMachine>(root);

        foreach (ButtonView button in root.GetComponentsInChildren<ButtonView>(true))
            button.gameObject.AddComponent<BoxCollider>();
        machine.goldPanel.AddComponent<SpriteRenderer>();
        machine.slotsHandle.gameObject.SetActive(false);

        machine.coinsFall = new List<SkeletonAnimation>();
        for (int i = 1; i <= 3; i++)
        {
            SkeletonAnimation coins = SceneKit.Child<SkeletonAnimation>(root, "CoinsFall" + i);
            coins.gameObject.SetActive(false);
            machine.coinsFall.Add(coins);
        }

        machine.lineManager.lines = new List<GameObject>();
        for (int i = 1; i <= 3; i++)
            machine.lineManager.lines.Add(SceneKit.Child(machine.lineManager.gameObject, "Line" + i));

        ReelBehaviour[] reels = { machine.reel01, machine.reel02, machine.reel03 };
        for (int y = 0; y < reels.Length; y++)
        {
            ReelBehaviour reel = reels[y];
            reel.spinTime = 1f + 0.5f * y;
            reel.symbols = new List<Transform>();
            foreach (string symbol in SlotsStrip)
                reel.symbols.Add(SceneKit.Child<Transform>(reel.gameObject, symbol));

            reel.cells = new List<CellData>();
            for (int x = 0; x < 3; x++)
            {
                CellData cell = SceneKit.Child<CellData>(root, "Cell" + x + y);
                cell.x = x;
                cell.y = y;
                reel.cells.Add(cell);
            }
        }
    }
}
