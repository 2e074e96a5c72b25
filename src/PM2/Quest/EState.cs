namespace PM2.Quest
{
	// State of a quest, stage or task. Inactive comes first, so a fresh state is not finished.
	public enum EState
	{
		Inactive,
		Active,
		Completed,
		Failed
	}
}
