namespace RalsaTec
{
	// Handlers that Parser registers and that are not written yet; each answers that the command
	// is not implemented. A handler leaves this file when it is written.
	public partial class Dispatcher
	{
	}
}
