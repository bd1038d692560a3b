// Stands in for the COM interop attribute of the repo's embedded interop files (004 TCQuoteWrapperAPILib/*.cs, 007 TCTradeWrapperAPILib.cs):
// here those types are this assembly's own, so [TypeIdentifier] binds to this plain attribute instead of marking them as embedded (NoPIA) types.
using System;

namespace TCQuoteWrapperAPILib
{
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class TypeIdentifierAttribute : Attribute
	{
		public TypeIdentifierAttribute() { }
		public TypeIdentifierAttribute(string scope, string identifier) { }
	}
}

namespace TCTradeWrapperAPILib
{
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class TypeIdentifierAttribute : Attribute
	{
		public TypeIdentifierAttribute(string scope, string identifier) { }
	}
}
