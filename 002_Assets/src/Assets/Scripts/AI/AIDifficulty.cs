public enum AIDifficulty
{
	Easy = 0,
	Medium,
	Hard,
	Optimal
}
