namespace callerio.biOnyx.Shared.Models.RuleSets
{
    /// <summary>
    /// What triggers a rule.
    /// </summary>
    public enum InputType
    {
        None = 0,
        Finger = 10,
        DigitalInput = 50,
    }
}
