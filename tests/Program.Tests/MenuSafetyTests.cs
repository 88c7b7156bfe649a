/*
 * Checks how the menu safety helper routes keys and paints once a menu opens. In RouteKey, only
 * the key, whether it is down and the third and fourth arguments change from call to call. Opened
 * resets both the key routing and the paint fallback.
 */
using System;
using UnityEngine;
using Xunit;

public class MenuSafetyTests : Sandbox
{
    [Fact]
    public void HeldKeyNeitherReopensNorClosesAndItsReleaseStaysWithTheMenu()
    {
        PcMenuSafety safety = new PcMenuSafety();
        int closed = 0;
        Action close = () => closed++;
        // Before Opened, even a fresh X press is not taken, so RouteKey returns false and close
        // stays unused.
        Assert.False(safety.RouteKey(KeyCode.X, true, false, false, close));
        safety.Opened();
        // The X that opened the menu is still down, and it is consumed without calling close.
        Assert.True(safety.RouteKey(KeyCode.X, true, true, false, close));
        Assert.Equal(0, closed);
        Assert.True(safety.RouteKey(KeyCode.X, false, true, false, close));
        // With the fourth argument true, Escape is handed back unconsumed on both press and
        // release.
        Assert.False(safety.RouteKey(KeyCode.Escape, true, true, true, close));
        Assert.False(safety.RouteKey(KeyCode.Escape, false, true, true, close));
        Assert.True(safety.RouteKey(KeyCode.Escape, true, true, false, close));
        Assert.Equal(1, closed);
        // The release of the Escape that closed the menu is still consumed, even with the third
        // argument now false.
        Assert.True(safety.RouteKey(KeyCode.Escape, false, false, false, close));
        Assert.False(safety.RouteKey(KeyCode.A, true, true, false, close));
    }

    [Fact]
    public void PaintFaultFallsBackToPlainThenCloses()
    {
        PcMenuSafety safety = new PcMenuSafety();
        int rich = 0, plain = 0, closed = 0;
        // The rich painter throws, so plain runs in the same call, and the next call goes straight
        // to plain: rich ends at 1 and plain at 2.
        safety.Paint(() => { rich++; throw new InvalidOperationException(); }, () => plain++, () => closed++);
        safety.Paint(() => rich++, () => plain++, () => closed++);
        Assert.Equal(1, rich);
        Assert.Equal(2, plain);
        // Once plain also throws, close is the last resort and runs exactly once.
        safety.Paint(() => rich++, () => throw new InvalidOperationException(), () => closed++);
        Assert.Equal(1, closed);
        safety.Opened();
        safety.Paint(() => rich++, () => plain++, () => closed++);
        Assert.Equal(2, rich);
    }
}
