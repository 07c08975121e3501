namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// Read-only view of a question; SYS_AskAI is the only member that changes state through this
	/// interface.
	/// </summary>
	public interface ICommand
	{
		// Command version used for identification
		int CommandVersion { get; }

		// The player answering the question
		// -1 means the game controlling the babysitter is the one to answer (the real answer)
		int PlayerId { get; }

		// Timelimit to answer the question (normally used with AI)
		int TimeLimit { get; }

		// When timelimit is already consumed, this function returns true so no more answers can be submitted
		bool IsAnswered { get; }

		// True when, after timelimit been consumed, IsLocked. If so, all answers have been submitted or discarded
		// The command has a "banana" that makes the player answer (unless IsAnswered)
		bool IsLocked { get; }

		// True when a question does not have an answer ready. The game should allow a random answer to integrate
		// the results of that question.
		bool AskAI { get; }

		// If game has been asked before
		bool SYS_HasBeenAskedBefore { get; }

		// Forces AI. Only works the first time.
		// SYS_HasBeenAskedBefore || SYS_ = true
		void SYS_AskAI();
	}
}
