/*
 * Wraps one string, fixed when built, as read-only event data.
 */
using System;

namespace xClass
{
	public class TextIOEventArgs : EventArgs
	{
		readonly string text;

		public TextIOEventArgs(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text;}
		}
	}
}
