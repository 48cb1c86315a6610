/*
 * Declares marker attributes with no behavior of their own. Only RenameAttribute carries data, a
 * target string that GetTarget returns, and each AttributeUsage line limits where its attribute
 * may appear.
 */
using System;

namespace Beebyte.Obfuscator
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Delegate)]
	public class RenameAttribute : Attribute
	{
		/// <summary>
		/// Private, so applying this attribute always requires a target string.
		/// </summary>
		RenameAttribute() {}

		public RenameAttribute(string target)
		{
			this.target = target;
		}

		public string GetTarget()
		{
			return target;
		}

		private readonly string target;
	}

	/// <summary>
	/// Unlike RenameAttribute, this and SkipRenameAttribute may also be placed on events and
	/// parameters.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate)]
	public class SkipAttribute : Attribute{}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate)]
	public class SkipRenameAttribute : Attribute{}

	/// <summary>
	/// Applies to classes and methods only, not to other members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public class DoNotFakeAttribute : Attribute{}

	[AttributeUsage(AttributeTargets.Method)]
	public class ObfuscateLiteralsAttribute : Attribute{}

	/// <summary>
	/// Accepts events but, unlike the two skip attributes, not parameters.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
	public class ReplaceLiteralsWithNameAttribute : Attribute{}
}
