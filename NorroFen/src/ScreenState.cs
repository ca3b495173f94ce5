namespace NorroFen
{
	/// <summary>
	/// Transition state of a screen; TransitionOn is the default, so a new screen fades in.
	/// </summary>
	public enum ScreenState
	{
		TransitionOn,
		Active,
		TransitionOff,
		Hidden
	};
}
