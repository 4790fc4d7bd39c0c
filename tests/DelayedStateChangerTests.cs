/*
 * Checks a delayed state changer with a 200 ms delay: a new state counts as a change only when it
 * is reported again after the delay.
 */
using System.Threading;
using Xunit;

namespace WindowsLegacyApi.Tests;

public class DelayedStateChangerTests
{
    [Fact]
    public void AnnouncesAChangeOnlyOnceItHasHeldForTheDelay()
    {
        var changer = new DelayedStateChanger(200);

        Assert.False(changer.SetState(true));
        Thread.Sleep(250);
        Assert.True(changer.SetState(true));
        // Reporting the state that was just announced again is not a change.
        Assert.False(changer.SetState(true));

        // A report of the announced state in between starts the delay again.
        Assert.False(changer.SetState(false));
        Thread.Sleep(250);
        Assert.False(changer.SetState(true));
        // The delay for false starts over here.
        Assert.False(changer.SetState(false));
        Thread.Sleep(250);
        Assert.True(changer.SetState(false));
        Assert.Equal(false, changer.CurrentState);
    }
}
