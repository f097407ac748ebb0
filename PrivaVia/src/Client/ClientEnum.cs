/*
 * Names the two client kinds the code distinguishes: Desktop and F2D2.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Client
{
	public enum ClientEnum
	{
		Desktop,
		F2D2
	}
}
