namespace FTM.Research
{
	/// <summary>
	/// Interface that models a score
	/// </summary>
	public interface IScore
	{
		/// <summary>
		/// Gets or sets the score.
		/// </summary>
		/// <value>The score.</value>
		int Score { get; set; }
	}
}
