/*
 * Checks that SetAttribute adds a new attribute and replaces the value of an existing one.
 */
using System.Security;
using Xunit;

public class SecurityElementExTests
{
    [Fact]
    public void SetAttributeAddsThenOverwrites()
    {
        SecurityElement se = new SecurityElement("unit");
        se.SetAttribute("hp", "10");
        se.SetAttribute("mp", "5");
        se.SetAttribute("hp", "20");

        // There are two attributes, not three: setting hp again replaced its value instead of
        // adding a second entry.
        Assert.Equal(2, se.Attributes.Count);
        Assert.Equal("20", se.Attribute("hp"));
        Assert.Equal("5", se.Attribute("mp"));
    }
}
