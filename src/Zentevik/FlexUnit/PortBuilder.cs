/*
 * Abstract factory that turns a URI and a name into a concrete Port.
 */
using System;

namespace Zentevik.FlexUnit
{
	public abstract class PortBuilder
	{
		public abstract Port CreatePort(Uri uri, string name);
	}
}
