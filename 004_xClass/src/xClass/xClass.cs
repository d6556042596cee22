/*
 * Defines the two handler signatures that the interface's progress and text events use.
 */
namespace xClass
{
	public class XClass
	{
		public delegate void ProgressIOEventHandler(object sender, ProgressIOEventArgs e);

		public delegate void TextIOEventHandler(object sender, TextIOEventArgs e);
	}
}
