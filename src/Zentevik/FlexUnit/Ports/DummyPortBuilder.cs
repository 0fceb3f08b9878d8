/*
 * Builds a DummyPort from the name alone, ignoring the URI.
 */
using System;

namespace Zentevik.FlexUnit.Ports
{
	public class DummyPortBuilder : PortBuilder
	{
		#region Overrides
		public override Port CreatePort(Uri uri, string name)
		{
			return new DummyPort(name);
		}
		#endregion
	}
}
