/*
 * Checks that a fresh phone opens on Login and that tapping Login with both fields empty shows
 * both required-field errors. Also turns off parallel test runs for the assembly, because tests
 * share App services and StandIn.Device.
 */
using StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Haulier.Tests;

public class StartTests
{
    [Fact]
    public void TheAppStartsAtLoginAndAsksForBothFields()
    {
        var phone = new Phone();
        var screen = phone.Screen();
        Assert.Contains("== Login ==", screen);
        Assert.Contains("entry eUsername (Username):", screen);

        screen = phone.Run("tap Login");
        Assert.Contains("error: Username is required", screen);
        Assert.Contains("error: Password is required", screen);
    }
}
