using System;

namespace Telmevio.Common
{
	/// <summary>	Event arguments that carry a single value.	</summary>
	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}
}
