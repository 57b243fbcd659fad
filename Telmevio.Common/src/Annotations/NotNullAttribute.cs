using System;

namespace Telmevio.Common.Annotations
{
	/// <summary>	Marks a member, parameter or return value that must never be null.	</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
