/*
 * Checks where the plug-in records that items came from: the death spot of a creature the local
 * player hit, rocks and trees the player hit, and smelters. Each test acts on placed components
 * and lets frames or time pass. It then asks VeioDeMonstro, VeioDeMina, VeioDeCorte or VeioDeForno
 * about a point; the last three also take an item name.
 */
using DropTriplo;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MarkTests : HostTest
{
    [Fact]
    public void ACreatureThePlayerHitAndThatDiedVanishedOrHitZeroHealthMarksItsSpotFor45Seconds()
    {
        Character boar = At<Character>("Boar", 0f);
        boar.Damage(Hit(me));
        // The boar is moved before the killing blow. The checks below find the mark around X(10),
        // where it died, not at X(0) where it was first hit.
        boar.transform.position = X(10f);
        boar.Damage(Hit(me, 500f));
        Character deer = At<Character>("Deer", 200f);
        deer.Damage(Hit(me));
        Object.Destroy(deer.gameObject);
        Character troll = At<Character>("Troll", 400f);
        troll.Damage(Hit(me));
        troll.m_health = 0f;
        // Two frames pass before any check, so the destroyed deer and the zero-health troll are
        // only asked about after a frame has run.
        Time.RunFrame(0.02f);
        Time.RunFrame(0.02f);

        // X(27) is 17 from the boar's spot and X(29) is 19 from it, so the mark's reach lies
        // between 17 and 19.
        Assert.True(Plugin.Inst.VeioDeMonstro(X(27f)));
        Assert.False(Plugin.Inst.VeioDeMonstro(X(29f)));
        Assert.True(Plugin.Inst.VeioDeMonstro(X(200f)));
        Assert.True(Plugin.Inst.VeioDeMonstro(X(400f)));
        Time.RunFrame(46f);
        Assert.False(Plugin.Inst.VeioDeMonstro(X(10f)));
    }

    [Fact]
    public void ACreatureOnlySomeoneElseHitOrOneForgottenLeavesNoMark()
    {
        Character wolf = At<Character>("Wolf", 0f);
        // This one is hit only by another player, so its death leaves no mark.
        wolf.Damage(Hit(At<Player>("Other", 0f), 500f));
        Character neck = At<Character>("Neck", 100f);
        neck.Damage(Hit(me));
        // The neck dies 181 seconds after the player's hit, to a hit with no attacker, and leaves
        // no mark. The player's hit is no longer remembered by then.
        Time.RunFrame(181f);
        neck.Damage(Hit(null, 500f));
        Time.RunFrame(0.02f);
        Time.RunFrame(0.02f);

        Assert.False(Plugin.Inst.VeioDeMonstro(X(0f)));
        Assert.False(Plugin.Inst.VeioDeMonstro(X(100f)));
    }

    [Fact]
    public void RocksAndTreesThePlayerHitMarkOreAndWoodFor180Seconds()
    {
        // These marks are in place at once, with no frame run before the checks.
        At<MineRock>("Rock", 0f).Damage(Hit(me));
        At<MineRock5>("CopperDeposit", 100f).Damage(Hit(me));
        At<MineRock>("Rock", 200f).Damage(Hit(At<Player>("Other", 0f)));
        At<TreeBase>("Beech", 300f).Damage(Hit(me));
        At<TreeLog>("BeechLog", 400f).Damage(Hit(me));
        At<Destructible>("Stump", 500f).Damage(Hit(me));

        // The rock's Stone mark reaches more than 13 but less than 15. It holds only stone, not
        // Wood.
        Assert.True(Plugin.Inst.VeioDeMina(X(13f), "Stone"));
        Assert.False(Plugin.Inst.VeioDeMina(X(15f), "Stone"));
        Assert.False(Plugin.Inst.VeioDeMina(X(0f), "Wood"));
        Assert.True(Plugin.Inst.VeioDeMina(X(100f), "CopperOre"));
        // The rock at 200 was hit by another player, so it leaves no mark.
        Assert.False(Plugin.Inst.VeioDeMina(X(200f), "Stone"));
        // The tree's mark reaches between 19 and 21 and covers wood but not stone.
        Assert.True(Plugin.Inst.VeioDeCorte(X(319f), "Wood"));
        Assert.False(Plugin.Inst.VeioDeCorte(X(321f), "Wood"));
        Assert.False(Plugin.Inst.VeioDeCorte(X(300f), "Stone"));
        // A log marks Resin and a stump marks FineWood.
        Assert.True(Plugin.Inst.VeioDeCorte(X(400f), "Resin"));
        Assert.True(Plugin.Inst.VeioDeCorte(X(500f), "FineWood"));
        Time.RunFrame(181f);
        Assert.False(Plugin.Inst.VeioDeMina(X(0f), "Stone"));
        Assert.False(Plugin.Inst.VeioDeCorte(X(300f), "Wood"));
    }

    [Fact]
    public void MetalNearASmelterOrWhereThePlayerEmptiedOneComesFromIt()
    {
        Smelter emptied = At<Smelter>("Smelter", 0f);
        emptied.OnEmpty(me);
        Smelter theirs = At<Smelter>("Smelter", 100f);
        theirs.OnEmpty(At<Player>("Other", 0f));
        // Both smelters are destroyed and a frame runs. The emptied one's mark outlives its
        // smelter, while the other smelter, once gone, no longer counts for being near.
        Object.Destroy(emptied.gameObject);
        Object.Destroy(theirs.gameObject);
        At<Smelter>("Smelter", 200f);
        Time.RunFrame(0.02f);

        Assert.True(Plugin.Inst.VeioDeForno(X(7f), "Iron"));
        Assert.False(Plugin.Inst.VeioDeForno(X(9f), "Iron"));
        Assert.False(Plugin.Inst.VeioDeForno(X(0f), "Wood"));
        Assert.False(Plugin.Inst.VeioDeForno(X(100f), "Iron"));
        Assert.True(Plugin.Inst.VeioDeForno(X(207f), "Copper"));
        // After 181 seconds the emptied smelter's mark has lapsed. The standing smelter at 200
        // still counts, because it is still there.
        Time.RunFrame(181f);
        Assert.False(Plugin.Inst.VeioDeForno(X(0f), "Iron"));
        Assert.True(Plugin.Inst.VeioDeForno(X(200f), "Copper"));
    }
}
