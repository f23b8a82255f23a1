namespace TWS_Models.ViewModels.RelationsCalls
{
	/// <summary>
	/// How the relations tab is to be shown: IsDisplay shows it, IsActivate also selects it.
	/// </summary>
	public class CDisplayRelationsCalls
	{
		public bool IsActivate { get; set; }
		public bool IsDisplay { get; set; }
	}
}
