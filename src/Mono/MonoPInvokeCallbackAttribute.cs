#if UNITY_EDITOR || UNITY_IPHONE
using System;

namespace Mono
{
	[AttributeUsage(AttributeTargets.Method)]
		public class MonoPInvokeCallbackAttribute : Attribute
	{
		private Type type;
	//------------------------------------------------------------------------------
	// Constructors
	//------------------------------------------------------------------------------
		public MonoPInvokeCallbackAttribute( Type t ) {type = t;}
	}
}
#endif
