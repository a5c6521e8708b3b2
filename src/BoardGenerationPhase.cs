/// <summary>
/// Board generation phase: final result or a mid-outcome step.
/// </summary>
public enum BoardGenerationPhase
{
    Final,
    MidOutcome
}
