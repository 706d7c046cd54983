namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
	/// <summary>
	/// The state of the agent.
	/// </summary>
	public enum AgentState
	{
		/// <summary>
		/// Values are set explicitly, so reordering the members does not change them.
		/// </summary>
		[DisplayName("OK")]
		OK = 0,

		[DisplayName("Uninstalled")]
		Uninstalled = 1,

		[DisplayName("Requires Attention")]
		RequiresAttention = 2,
	}
}
