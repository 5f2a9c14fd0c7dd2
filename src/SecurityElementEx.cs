/*
 * Adds an attribute to a SecurityElement or overwrites it, and adds it directly when the element
 * has no attribute table yet.
 */
using System.Security;
using System.Collections;

public static class SecurityElementEx
{
	public static void SetAttribute(this SecurityElement se, string name, string value)
	{
		if(se.Attributes == null)
		{
			se.AddAttribute(name, value);
			return;
		}
		Hashtable hashtable = se.Attributes;
		hashtable[name] = value;
		se.Attributes = hashtable;
	}
}
