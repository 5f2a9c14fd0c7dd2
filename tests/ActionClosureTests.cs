/*
 * Checks that ActionClosure.Create captures either no arguments or four typed ones, that Invoke
 * passes them to the delegate, and that an Invoke after Reset adds nothing.
 */
using System.Collections.Generic;
using CalraBex;
using Xunit;

public class ActionClosureTests
{
    [Fact]
    public void InvokeCallsTheDelegateWithCapturedArgumentsUntilReset()
    {
        List<string> log = new List<string>();
        ActionClosure none = ActionClosure.Create(() => log.Add("none"));
        ActionClosure four = ActionClosure.Create((int a, string b, long c, bool d) => log.Add(a + b + c + d), 1, "x", 30000000000L, true);

        none.Invoke();
        four.Invoke();
        four.Reset();
        four.Invoke();
        // 30000000000 is beyond int range, so seeing every digit shows the long argument reached
        // the delegate unchanged.
        Assert.Equal(new[] { "none", "1x30000000000True" }, log);
    }
}
