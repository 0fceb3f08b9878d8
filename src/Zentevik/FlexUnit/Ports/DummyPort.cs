/*
 * A port with no device behind it; while open, it echoes each sent command back as a received one.
 */
namespace Zentevik.FlexUnit.Ports
{
	public class DummyPort : Port
	{
		private bool isOpen = false;
		public DummyPort(string name) : base(name)
		{

		}

		#region Overrides
		public override void Open()
		{
			isOpen = true;
		}

		public override bool IsOpen()
		{
			return isOpen;
		}

		public override void Close()
		{
			isOpen = false;
		}

		public override void Send(Command command)
		{
			// emulate machine, by echoing commmand
			if (isOpen)
			{
				// Raises CommandSent and then CommandReceived; a closed port drops the command
				// silently.
				OnCommandSent(command);
				OnCommandReceived(command);
			}
		}
		#endregion
	}
}
